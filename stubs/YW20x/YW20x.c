/*
 * Stand-in for the reader's native library YW20x (a Windows DLL driving the HF RFID reader over a
 * serial port), built where that cannot run. It talks to no device: it keeps a simulated module
 * and its cards in memory. It exports only the calls that the main window makes, with the
 * parameters RFIDModule declares (a C# bool is a 4-byte int). A negative status is a failure.
 * Each call reports its traffic through the registered callback: the bytes sent with iDir 0, the
 * bytes received with iDir 1; the command byte leading each frame sent, and the status byte
 * leading each reply (0 done, 1 failed), are this stand-in's own.
 */
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef unsigned char BYTE;
typedef void (*TCallBackAutoUp)(int iDir, int DataLen, BYTE *Data);

/** The callback that the program registered, or none */
static TCallBackAutoUp callBack;

/** Hands DataLen bytes to the callback in the 500-byte buffer that it expects */
static void report(int iDir, const BYTE *data, int len)
{
    BYTE buf[500] = {0};
    if (!callBack) return;
    if (len > 500) len = 500;
    memcpy(buf, data, len);
    callBack(iDir, len, buf);
}

/** One exchange with the module: the command byte and its parameters go out, the status byte and,
 *  on success, the reply come back. Gives the status back. */
static int exchange(BYTE cmd, const void *param, int paramLen, int status, const void *reply, int replyLen)
{
    BYTE frame[500];
    if (paramLen > 499) paramLen = 499;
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
static BYTE readerMemory[256];
static BYTE iicAddr = 0x50;
static int baud = 9600;
static BYTE systemKeys[16][6];
static int antennaOn = 1, autoRequest;

/** The serial number of the Mifare card in the reader's field */
static const BYTE mifareUid[4] = {0x3A, 0x5C, 0x91, 0x07};

/** The Mifare 1K card: 64 blocks of 16 bytes, every fourth a sector trailer with key A, the access
 *  bits and key B */
static BYTE mifare[64][16];
/** The ISO15693 tag and the SR512 tag: an 8-byte UID and 4-byte blocks each */
static const BYTE iso15693Uid[8] = {0xE0, 0x04, 0x01, 0x08, 0x6B, 0x21, 0x5E, 0x93};
static BYTE iso15693[28][4];
static const BYTE sr512Uid[8] = {0xD0, 0x02, 0x1B, 0x4C, 0x77, 0x10, 0x2A, 0x05};
static BYTE sr512[16][4];
/** The CPU cards of type A and B: their answers to a reset, whether each was reset since the search
 *  mode was set, and the type B card's PUPI, which it answers YW_RequestCard with */
static const BYTE cpuAnswer[2][8] = {{0x08, 0x78, 0x80, 0x71, 0x02, 0x86, 0x43, 0x12},
                                     {0x50, 0x1F, 0x6E, 0x20, 0xC4, 0x00, 0x81, 0x71}};
static int cpuReset[2];
static const BYTE *cpuBPupi = cpuAnswer[1] + 1;
/** The search mode that YW_SearchCardMode set: only the cards of that mode answer */
static BYTE searchMode = 'A';

/** True when a card of this search mode can answer: the antenna is on and the mode was set */
static int answers(BYTE mode)
{
    return antennaOn && searchMode == mode;
}

/** True when DataLen bytes from AddrBegin lie inside the reader's memory */
static int inMemory(int AddrBegin, int DataLen)
{
    return AddrBegin >= 0 && DataLen > 0 && AddrBegin + DataLen <= (int)sizeof readerMemory;
}

/** The card as delivered: its serial number in block 0, FF FF FF FF FF FF for both keys */
static void __attribute__((constructor)) setup(void)
{
    static const BYTE trailer[16] = {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0x80, 0x69,
                                     0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
    for (int block = 3; block < 64; block += 4) memcpy(mifare[block], trailer, 16);
    memcpy(mifare[0], mifareUid, sizeof mifareUid);
    srand(time(0));
}

/** The block of a tag call when the tag of the search mode ('1' with its UID, or 'S') answers and
 *  has the block, else NULL */
static BYTE *tagBlock(BYTE mode, const BYTE *PUID, int BlockID)
{
    if (!answers(mode) || BlockID < 0) return 0;
    if (mode == 'S') return BlockID < 16 ? sr512[BlockID] : 0;
    return BlockID < 28 && !memcmp(PUID, iso15693Uid, 8) ? iso15693[BlockID] : 0;
}

/** Resets the CPU card of a type (0 A, 1 B) and gives its answer */
static int cpuResetCard(BYTE cmd, int type, int *rtLen, BYTE *pData)
{
    int ok = answers("AB"[type]);
    cpuReset[type] = ok;
    *rtLen = ok ? 8 : 0;
    memcpy(pData, cpuAnswer[type], 8);
    return exchange(cmd, 0, 0, ok ? 0 : -1, pData, 8);
}

/** A command to the CPU card of a type, once reset: GET CHALLENGE (INS 84) gives Le random bytes and
 *  90 00, any other instruction 6D 00 */
static int cpuCommand(BYTE cmd, int type, int LenCOS, const BYTE *Com_COS, int *rtLen, BYTE *pData)
{
    int ok = antennaOn && cpuReset[type], challenge = LenCOS > 1 && Com_COS[1] == 0x84, n = 0;
    if (challenge)
        for (; n < (LenCOS > 4 ? Com_COS[4] : 0); n++) pData[n] = rand();
    pData[n] = challenge ? 0x90 : 0x6D;
    pData[n + 1] = 0x00;
    *rtLen = ok ? n + 2 : 0;
    return exchange(cmd, Com_COS, LenCOS, ok ? 0 : -1, pData, n + 2);
}

/** Fills the 10 parameter bytes of a Mifare call, and gives the block when the card answers and the
 *  key (Key with KEYMODE_NOW, the downloaded key at KeyIndx with KEYMODE_DOWN) opens its sector */
static BYTE *mifareBlock(BYTE *param, BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr)
{
    const BYTE *key = KeyMode ? systemKeys[KeyIndx % 16] : Key;
    param[0] = KeyAB;
    param[1] = KeyMode;
    param[2] = KeyIndx;
    memcpy(param + 3, key, 6);
    param[9] = BlockAddr;
    if (!answers('A') || BlockAddr < 0 || BlockAddr > 63 || (KeyMode && KeyIndx > 15)) return 0;
    return memcmp(mifare[BlockAddr | 3] + (KeyAB ? 10 : 0), key, 6) ? 0 : mifare[BlockAddr];
}

/** The purse calls, by their command byte: 0x22 sets the value, 0x23 adds Money, 0x24 takes it off,
 *  0x25 reads it into Money. A purse block holds the value, its inverse and the value again, then
 *  its address, inverted, the address and inverted again; the value never goes below zero. */
static int purse(BYTE cmd, BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, int *Money)
{
    BYTE param[14], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    int old[3] = {0, -1, 0};
    long long value;
    if (block) memcpy(old, block, 12);
    value = cmd == 0x22 ? *Money : cmd == 0x23 ? old[0] + (long long)*Money : cmd == 0x24 ? old[0] - (long long)*Money : old[0];
    int ok = block && (cmd == 0x22 || (old[1] == ~old[0] && old[2] == old[0])) && value >= 0 && value <= 0x7FFFFFFF;
    memcpy(param + 10, Money, 4);
    if (ok && cmd != 0x25) {
        old[0] = old[2] = value;
        old[1] = ~old[0];
        memcpy(block, old, 12);
        block[12] = block[14] = BlockAddr;
        block[13] = block[15] = ~BlockAddr;
    }
    if (ok) *Money = value;
    return exchange(cmd, param, 14, ok ? 0 : -1, Money, cmd == 0x25 ? 4 : 0);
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

int YW_ReadReaderMemory(int AddrBegin, int DataLen, BYTE *DataRead)
{
    BYTE param[] = {AddrBegin, DataLen};
    int ok = inMemory(AddrBegin, DataLen);
    if (ok) memcpy(DataRead, readerMemory + AddrBegin, DataLen);
    return exchange(0x10, param, 2, ok ? 0 : -1, DataRead, DataLen);
}

int YW_WriteReaderMemory(int AddrBegin, int DataLen, const BYTE *DataToWrite)
{
    BYTE param[2 + sizeof readerMemory] = {AddrBegin, DataLen};
    int ok = inMemory(AddrBegin, DataLen);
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

int YW_SetIICAddr(BYTE IICAddr)
{
    iicAddr = IICAddr;
    return exchange(0x13, &IICAddr, 1, 0, 0, 0);
}

/** Stores a key at KeyIndex for the card calls with KEYMODE_DOWN */
int YW_DownKey(int KeyIndex, const BYTE *Key)
{
    BYTE param[7] = {KeyIndex};
    int ok = KeyIndex >= 0 && KeyIndex < 16;
    if (ok) memcpy(systemKeys[KeyIndex], Key, 6);
    memcpy(param + 1, Key, 6);
    return exchange(0x14, param, 7, ok ? 0 : -1, 0, 0);
}

int YW_ComNewBaud(int NewBaud)
{
    BYTE param[] = {NewBaud >> 16, NewBaud >> 8, NewBaud};
    int ok = NewBaud == 9600 || NewBaud == 19200 || NewBaud == 38400 || NewBaud == 57600 || NewBaud == 115200;
    if (ok) baud = NewBaud;
    return exchange(0x15, param, 3, ok ? 0 : -1, 0, 0);
}

/** With the antenna off no card answers */
int YW_AntennaStatus(int AntOpen, int AutoRequest)
{
    BYTE param[] = {AntOpen != 0, AutoRequest != 0};
    antennaOn = param[0];
    autoRequest = param[1];
    return exchange(0x16, param, 2, 0, 0, 0);
}

/** In active mode the module uploads the serial number of the card in its field by itself */
int YW_SetAutoRequestMode(int bAutoMode)
{
    BYTE param = bAutoMode != 0;
    int status = exchange(0x17, &param, 1, 0, 0, 0);
    if (bAutoMode && antennaOn) report(1, mifareUid, sizeof mifareUid);
    return status;
}

int YW_ModuleSleep(void)
{
    return exchange(0x18, 0, 0, 0, 0, 0);
}

/** Mode is 'A' (14443A), 'B' (14443B), '1' (15693) or 'S' (ST) */
int YW_SearchCardMode(BYTE Mode)
{
    int ok = Mode == 'A' || Mode == 'B' || Mode == '1' || Mode == 'S';
    if (ok) searchMode = Mode;
    cpuReset[0] = cpuReset[1] = 0;
    return exchange(0x19, &Mode, 1, ok ? 0 : -1, 0, 0);
}

/** The status is the length of the card number that CardNo receives */
int YW_RequestCard(BYTE CardMode, BYTE *CardNo, BYTE *OtherInfo)
{
    int ok = answers('A') || answers('B');
    if (ok) memcpy(CardNo, searchMode == 'A' ? mifareUid : cpuBPupi, sizeof mifareUid);
    return exchange(0x1A, &CardMode, 1, ok ? sizeof mifareUid : -1, CardNo, sizeof mifareUid);
}

int YW_ReadaBlock(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, BYTE *pData)
{
    BYTE param[10], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    if (block) memcpy(pData, block, 16);
    return exchange(0x20, param, 10, block ? 0 : -1, pData, 16);
}

int YW_WriteaBlock(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, const BYTE *pData)
{
    BYTE param[26], *block = mifareBlock(param, KeyAB, KeyMode, KeyIndx, Key, BlockAddr);
    memcpy(param + 10, pData, 16);
    if (block) memcpy(block, pData, 16);
    return exchange(0x21, param, 26, block ? 0 : -1, 0, 0);
}

int YW_InitiaPurse(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, int IniMoney)
{
    return purse(0x22, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &IniMoney);
}

int YW_IncPurse(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, int Money)
{
    return purse(0x23, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &Money);
}

int YW_DecPurse(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, int Money)
{
    return purse(0x24, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, &Money);
}

int YW_ReadPurse(BYTE KeyAB, BYTE KeyMode, BYTE KeyIndx, const BYTE *Key, int BlockAddr, int *Money)
{
    return purse(0x25, KeyAB, KeyMode, KeyIndx, Key, BlockAddr, Money);
}

int YW_ISO15693_Inventory(BYTE *PData, BYTE *DSFID, BYTE *PLen)
{
    int ok = answers('1');
    *DSFID = 0;
    *PLen = ok ? 8 : 0;
    memcpy(PData, iso15693Uid, 8);
    return exchange(0x30, 0, 0, ok ? 0 : -1, PData, 8);
}

int YW_ISO15693_Read(BYTE Model, const BYTE *PUID, BYTE StartBlockID, BYTE BlockNums, BYTE *PData, BYTE *PLen)
{
    BYTE param[11] = {Model, StartBlockID, BlockNums};
    BYTE *first = tagBlock('1', PUID, StartBlockID);
    int ok = first && BlockNums && tagBlock('1', PUID, StartBlockID + BlockNums - 1);
    memcpy(param + 3, PUID, 8);
    *PLen = ok ? 4 * BlockNums : 0;
    if (ok) memcpy(PData, first, *PLen);
    return exchange(0x31, param, 11, ok ? 0 : -1, PData, *PLen);
}

int YW_ISO15693_Write(BYTE Model, const BYTE *PUID, BYTE BlockID, BYTE DataLen, const BYTE *PData)
{
    BYTE param[15] = {Model, BlockID, DataLen}, *block = tagBlock('1', PUID, BlockID);
    int ok = block && DataLen == 4;
    memcpy(param + 3, PUID, 8);
    memcpy(param + 11, PData, 4);
    if (ok) memcpy(block, PData, 4);
    return exchange(0x32, param, 15, ok ? 0 : -1, 0, 0);
}

/** CHIPID receives the chip ID of the SR512 tag in the field */
int YW_SR512_Active(BYTE *CHIPID)
{
    int ok = answers('S');
    CHIPID[0] = sr512Uid[7];
    return exchange(0x33, 0, 0, ok ? 0 : -1, CHIPID, 1);
}

int YW_SR512_GetUID(BYTE *UID)
{
    int ok = answers('S');
    memcpy(UID, sr512Uid, 8);
    return exchange(0x34, 0, 0, ok ? 0 : -1, UID, 8);
}

int YW_SR512_Read(int BlockID, BYTE *pData)
{
    BYTE param = BlockID, *block = tagBlock('S', 0, BlockID);
    if (block) memcpy(pData, block, 4);
    return exchange(0x35, &param, 1, block ? 0 : -1, pData, 4);
}

int YW_SR512_Write(int BlockID, const BYTE *pData)
{
    BYTE param[5] = {BlockID}, *block = tagBlock('S', 0, BlockID);
    memcpy(param + 1, pData, 4);
    if (block) memcpy(block, pData, 4);
    return exchange(0x36, param, 5, block ? 0 : -1, 0, 0);
}

int YW_ACPU_Reset(int *rtLen, BYTE *pData)
{
    return cpuResetCard(0x40, 0, rtLen, pData);
}

int YW_M401ACPU_Reset(int *rtLen, BYTE *pData)
{
    return cpuResetCard(0x41, 0, rtLen, pData);
}

int YW_BCPU_Reset(BYTE Mode, int *rtLen, BYTE *pData)
{
    return cpuResetCard(0x42, 1, rtLen, pData);
}

int YW_ACPU_COS(int LenCOS, const BYTE *Com_COS, int *rtLen, BYTE *pData)
{
    return cpuCommand(0x43, 0, LenCOS, Com_COS, rtLen, pData);
}

int YW_M401ACPU_COS(int LenCOS, const BYTE *Com_COS, int *rtLen, BYTE *pData)
{
    return cpuCommand(0x44, 0, LenCOS, Com_COS, rtLen, pData);
}

int YW_BCPU_COS(int LenCOS, const BYTE *Com_COS, int *rtLen, BYTE *pData)
{
    return cpuCommand(0x45, 1, LenCOS, Com_COS, rtLen, pData);
}
