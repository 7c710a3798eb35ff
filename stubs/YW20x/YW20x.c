/*
 * Stand-in for the reader module's native library YW20x, built only where the real one (a Windows
 * DLL that drives the HF RFID reader over a serial port) cannot run. It is not the maker's library
 * and talks to no device: it keeps a simulated module and its cards in memory, so that the PC
 * program runs without the reader. It exports only the functions that the main window calls,
 * with the parameters RFIDModule declares (a C# bool is a 4-byte int). A negative status is a
 * failure, 0 or more a success. Each call that talks to the module reports its traffic through
 * the registered callback: the bytes sent with iDir 0, the bytes received with iDir 1. The
 * command byte that leads each frame sent, and the status byte that leads each reply (0 done,
 * 1 failed), are this stand-in's own.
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

/** One exchange with the module: the command byte and its parameters go out, the status byte and,
 *  on success, the reply come back. Gives the status back. */
static int exchange(unsigned char cmd, const void *param, int paramLen, int status, const void *reply, int replyLen)
{
    unsigned char frame[500];
    frame[0] = cmd;
    memcpy(frame + 1, param, paramLen);
    report(0, frame, paramLen + 1);
    frame[0] = status < 0;
    if (status < 0) replyLen = 0;
    memcpy(frame + 1, reply, replyLen);
    report(1, frame, replyLen + 1);
    return status;
}

/** The module: its memory, IIC address, baud, downloaded keys, antenna and auto request */
static unsigned char readerMemory[256];
static unsigned char iicAddr = 0x50;
static int baud = 9600;
static unsigned char systemKeys[16][6];
static int antennaOn = 1, autoRequest;

/** The serial number of the Mifare card in the reader's field */
static const unsigned char mifareUid[4] = {0x3A, 0x5C, 0x91, 0x07};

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

int YW_ReadReaderMemory(int AddrBegin, int DataLen, unsigned char *DataRead)
{
    unsigned char param[] = {AddrBegin, DataLen};
    int ok = AddrBegin >= 0 && DataLen > 0 && AddrBegin + DataLen <= (int)sizeof readerMemory;
    if (ok) memcpy(DataRead, readerMemory + AddrBegin, DataLen);
    return exchange(0x10, param, 2, ok ? 0 : -1, DataRead, DataLen);
}

int YW_WriteReaderMemory(int AddrBegin, int DataLen, const unsigned char *DataToWrite)
{
    unsigned char param[2 + sizeof readerMemory] = {AddrBegin, DataLen};
    int ok = AddrBegin >= 0 && DataLen > 0 && AddrBegin + DataLen <= (int)sizeof readerMemory;
    if (!ok) return exchange(0x11, param, 2, -1, 0, 0);
    memcpy(readerMemory + AddrBegin, DataToWrite, DataLen);
    memcpy(param + 2, DataToWrite, DataLen);
    return exchange(0x11, param, DataLen + 2, 0, 0, 0);
}

/** The status is the address */
int YW_GetIICAddr(void)
{
    return exchange(0x12, 0, 0, iicAddr, &iicAddr, 1);
}

int YW_SetIICAddr(unsigned char IICAddr)
{
    iicAddr = IICAddr;
    return exchange(0x13, &IICAddr, 1, 0, 0, 0);
}

/** Stores a key at KeyIndex for the card calls with KEYMODE_DOWN */
int YW_DownKey(int KeyIndex, const unsigned char *Key)
{
    unsigned char param[7] = {KeyIndex};
    int ok = KeyIndex >= 0 && KeyIndex < 16;
    if (ok) memcpy(systemKeys[KeyIndex], Key, 6);
    memcpy(param + 1, Key, 6);
    return exchange(0x14, param, 7, ok ? 0 : -1, 0, 0);
}

int YW_ComNewBaud(int NewBaud)
{
    unsigned char param[] = {NewBaud >> 16, NewBaud >> 8, NewBaud};
    int ok = NewBaud == 9600 || NewBaud == 19200 || NewBaud == 38400 || NewBaud == 57600 || NewBaud == 115200;
    if (ok) baud = NewBaud;
    return exchange(0x15, param, 3, ok ? 0 : -1, 0, 0);
}

/** With the antenna off no card answers */
int YW_AntennaStatus(int AntOpen, int AutoRequest)
{
    unsigned char param[] = {AntOpen != 0, AutoRequest != 0};
    antennaOn = param[0];
    autoRequest = param[1];
    return exchange(0x16, param, 2, 0, 0, 0);
}

/** In active mode the module uploads the serial number of the card in its field by itself */
int YW_SetAutoRequestMode(int bAutoMode)
{
    unsigned char param = bAutoMode != 0;
    int status = exchange(0x17, &param, 1, 0, 0, 0);
    if (bAutoMode && antennaOn) report(1, mifareUid, sizeof mifareUid);
    return status;
}

int YW_ModuleSleep(void)
{
    return exchange(0x18, 0, 0, 0, 0, 0);
}
