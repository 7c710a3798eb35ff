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

/** The Mifare 1K card: 64 blocks of 16 bytes, every fourth a sector trailer with key A, the access
 *  bits and key B */
static unsigned char mifare[64][16];
/** The search mode that YW_SearchCardMode set: only the cards of that mode answer */
static unsigned char searchMode = 'A';

/** The card as delivered: its serial number in block 0, FF FF FF FF FF FF for both keys */
static void __attribute__((constructor)) setup(void)
{
    static const unsigned char trailer[16] = {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0x80, 0x69,
                                              0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
    for (int block = 3; block < 64; block += 4) memcpy(mifare[block], trailer, 16);
    memcpy(mifare[0], mifareUid, sizeof mifareUid);
}

/** Fills the 10 parameter bytes of a Mifare call, and gives the block when the card answers and the
 *  key (Key with KEYMODE_NOW, the downloaded key at KeyIndx with KEYMODE_DOWN) opens its sector */
static unsigned char *mifareBlock(unsigned char *param, unsigned char KeyAB, unsigned char KeyMode,
                                  unsigned char KeyIndx, const unsigned char *Key, int BlockAddr)
{
    const unsigned char *key = KeyMode ? systemKeys[KeyIndx % 16] : Key;
    param[0] = KeyAB;
    param[1] = KeyMode;
    param[2] = KeyIndx;
    memcpy(param + 3, key, 6);
    param[9] = BlockAddr;
    if (!antennaOn || searchMode != 'A' || BlockAddr < 0 || BlockAddr > 63 || (KeyMode && KeyIndx > 15)) return 0;
    return memcmp(mifare[BlockAddr | 3] + (KeyAB ? 10 : 0), key, 6) ? 0 : mifare[BlockAddr];
}

/** The purse calls, by their command byte: 0x22 sets the value, 0x23 adds Money, 0x24 takes it off,
 *  0x25 reads it into Money. A purse block holds the value, its inverse and the value again, then
 *  its address, inverted, the address and inverted again; the value never goes below zero. */
static int purse(unsigned char cmd, unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx,
                 const unsigned char *Key, int BlockAddr, int *Money)
{
    unsigned char param[14], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    int old[3] = {0, -1, 0};
    long long value;
    if (block) memcpy(old, block, 12);
    value = cmd == 0x22 ? *Money : cmd == 0x23 ? old[0] + (long long)*Money : cmd == 0x24 ? old[0] - (long long)*Money : old[0];
    int ok = block && (cmd == 0x22 || (old[1] == ~old[0] && old[2] == old[0])) && value >= 0 && value <= 0x7FFFFFFF;
    memcpy(param + 10, Money, 4);
    if (!ok) return exchange(cmd, param, cmd == 0x25 ? 10 : 14, -1, 0, 0);
    if (cmd == 0x25) {
        *Money = value;
        return exchange(cmd, param, 10, 0, Money, 4);
    }
    old[0] = old[2] = value;
    old[1] = ~old[0];
    memcpy(block, old, 12);
    block[12] = block[14] = BlockAddr;
    block[13] = block[15] = ~BlockAddr;
    return exchange(cmd, param, 14, 0, 0, 0);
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

/** Mode is 'A' (14443A), 'B' (14443B), '1' (15693) or 'S' (ST) */
int YW_SearchCardMode(unsigned char Mode)
{
    int ok = Mode == 'A' || Mode == 'B' || Mode == '1' || Mode == 'S';
    if (ok) searchMode = Mode;
    return exchange(0x19, &Mode, 1, ok ? 0 : -1, 0, 0);
}

/** The status is the length of the card number that CardNo receives */
int YW_RequestCard(unsigned char CardMode, unsigned char *CardNo, unsigned char *OtherInfo)
{
    int ok = antennaOn && searchMode == 'A';
    if (ok) memcpy(CardNo, mifareUid, sizeof mifareUid);
    return exchange(0x1A, &CardMode, 1, ok ? sizeof mifareUid : -1, CardNo, sizeof mifareUid);
}

int YW_ReadaBlock(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                  int BlockAddr, unsigned char *pData)
{
    unsigned char param[10], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    if (block) memcpy(pData, block, 16);
    return exchange(0x20, param, 10, block ? 0 : -1, pData, 16);
}

int YW_WriteaBlock(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                   int BlockAddr, const unsigned char *pData)
{
    unsigned char param[26], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    memcpy(param + 10, pData, 16);
    if (block) memcpy(block, pData, 16);
    return exchange(0x21, param, 26, block ? 0 : -1, 0, 0);
}

int YW_InitiaPurse(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                   int BlockAddr, int IniMoney)
{
    return purse(0x22, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &IniMoney);
}

int YW_IncPurse(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                int BlockAddr, int Money)
{
    return purse(0x23, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &Money);
}

int YW_DecPurse(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                int BlockAddr, int Money)
{
    return purse(0x24, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &Money);
}

int YW_ReadPurse(unsigned char KeyAB, unsigned char KeyMode, unsigned char KeyIndx, const unsigned char *Key,
                 int BlockAddr, int *Money)
{
    return purse(0x25, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, Money);
}
