/*
 * Stand-in for the reader module's native library YW20x, built only where the real one (a Windows
 * DLL that drives the HF RFID reader over a serial port) cannot run. It is not the maker's library
 * and talks to no device: it keeps a simulated module and its cards in memory, so that the PC
 * program runs without the reader. It exports only the functions that the main window calls,
 * with the parameters RFIDModule declares (a C# bool is a 4-byte int). A negative status is a
 * failure, 0 or more a success. Each call that talks to the module reports its traffic through
 * the registered callback: the bytes sent with iDir 0, the bytes received with iDir 1.
 */
#include <string.h>

typedef void (*TCallBackAutoUp)(int iDir, int DataLen, unsigned char *Data);

/** The callback that the program registered, or none */
static TCallBackAutoUp callBack;

/** Hands DataLen bytes to the callback in the 500-byte buffer that it expects */
static void report(int iDir, const unsigned char *data, int len)
{
    unsigned char buf[500] = {0};
    if (!callBack) return;
    if (len > 500) len = 500;
    memcpy(buf, data, len);
    callBack(iDir, len, buf);
}

int YW_SetCMDCALLBack(TCallBackAutoUp aCallBackAutoUp)
{
    callBack = aCallBackAutoUp;
    return 0;
}

/** The serial port of the module is simulated: any port index from 1 up opens */
int YW_ComInitial(int PortIndex, int Baud)
{
    return PortIndex < 1 ? -1 : 0;
}

int YW_ComFree(void)
{
    return 0;
}
