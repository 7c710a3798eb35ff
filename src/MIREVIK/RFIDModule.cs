/*
 * Exposes the native YW20x.dll reader API to managed code as static P/Invoke declarations plus
 * named byte constants. The class holds no state and contains no logic. Each method forwards its
 * arguments to the DLL export of the same name and returns the native int status unchanged, so
 * callers must check it. The DLL is loaded on the first call, and a missing DLL or export shows up
 * then as DllNotFoundException or EntryPointNotFoundException. Output buffers are passed as bare
 * pointers with no length, so callers must size them before each call.
 */
using System.Runtime.InteropServices;

namespace MIREVIK
{
  internal class RFIDModule
  {
    /// <summary>
    /// Nothing in this class refers to these constants; they are plain byte values kept here for
    /// callers to hand to the native calls.
    /// </summary>
    public const byte SEARCHMODE_14443A = 65;
    public const byte SEARCHMODE_14443B = 66;
    public const byte SEARCHMODE_15693 = 49;
    public const byte SEARCHMODE_ST = 83;
    public const byte REQUESTMODE_ALL = 0;
    public const byte REQUESTMODE_ACTIVE = 1;
    public const byte KEY_A = 0;
    public const byte KEY_B = 1;
    public const byte KEYMODE_NOW = 0;
    public const byte KEYMODE_DOWN = 1;

    /// <summary>
    /// The delegate is marshalled to a raw function pointer, so the caller must keep a reference to
    /// the delegate object for as long as native code may call it; otherwise the garbage collector
    /// can reclaim it while the DLL still holds the pointer.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_SetCMDCALLBack(TCallBackAutoUp aCallBackAutoUp);

    [DllImport("YW20x.dll")]
    public static extern int YW_GetDLLVersion();

    /// <summary>
    /// Byte arrays are pinned and passed as pointers to their first element, so the DLL writes
    /// results straight into pOutData; no length crosses over, so every array must already be as
    /// large as the native routine expects.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int DES(byte cModel, byte[] pkey, byte[] pInData, byte[] pOutData);

    [DllImport("YW20x.dll")]
    public static extern int DES3(byte cModel, byte[] pKey, byte[] pInData, byte[] pOutData);

    [DllImport("YW20x.dll")]
    public static extern int DES3_CBC(byte cModel, byte[] pKey, byte[] pInData, byte[] pOutData, byte[] pIV);

    /// <summary>
    /// No member here records whether a port is open, so the order of opening, using and freeing
    /// the port is left to callers.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_ComInitial(int PortIndex, int Baud);

    [DllImport("YW20x.dll")]
    public static extern int YW_ComFree();

    [DllImport("YW20x.dll")]
    public static extern int YW_ComNewBaud(int NewBaud);

    /// <summary>
    /// Each bool uses the default four-byte Win32 BOOL marshalling, so true arrives as a nonzero
    /// int.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_AntennaStatus(bool AntOpen, bool AutoRequest);

    [DllImport("YW20x.dll")]
    public static extern int YW_SearchCardMode(byte Mode);

    [DllImport("YW20x.dll")]
    public static extern int YW_WriteReaderMemory(int AddrBegin, int DataLen, byte[] DataToWrite);

    /// <summary>
    /// DataRead must hold at least DataLen bytes, because the length travels separately from the
    /// array and native code cannot see the array's real size.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_ReadReaderMemory(int AddrBegin, int DataLen, byte[] DataRead);

    [DllImport("YW20x.dll")]
    public static extern int YW_ModuleSleep();

    [DllImport("YW20x.dll")]
    public static extern int YW_GetIICAddr();

    [DllImport("YW20x.dll")]
    public static extern int YW_SetIICAddr(byte IICAddr);

    [DllImport("YW20x.dll")]
    public static extern int YW_SetIOValue(byte IOindex, byte IOValue);

    [DllImport("YW20x.dll")]
    public static extern int YW_SetAutoRequestMode(bool bAutoMode);

    [DllImport("YW20x.dll")]
    public static extern int YW_RequestCard(byte CardMode, byte[] CardNo, byte[] OtherInfo);

    /// <summary>
    /// Key is passed as a pointer alongside the KeyAB, KeyMode and KeyIndx bytes; the same pattern
    /// repeats through the block, sector and purse calls below.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_ReadaBlock(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_WriteaBlock(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_ReadSector(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int SectorAddr,
      byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_InitiaPurse(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      int IniMoney);

    /// <summary>
    /// ref int passes the address of the caller's variable, so the value the DLL writes to Money is
    /// visible after the call returns.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_ReadPurse(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      ref int Money);

    [DllImport("YW20x.dll")]
    public static extern int YW_IncPurse(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      int Money);

    [DllImport("YW20x.dll")]
    public static extern int YW_DecPurse(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int BlockAddr,
      int Money);

    [DllImport("YW20x.dll")]
    public static extern int YW_BakPurse(
      byte KeyAB,
      byte KeyMode,
      byte KeyIndx,
      byte[] Key,
      int SrcBlockAddr,
      int DesBlockAddr);

    [DllImport("YW20x.dll")]
    public static extern int YW_Halt_();

    [DllImport("YW20x.dll")]
    public static extern int YW_DownKey(int KeyIndex, byte[] Key);

    [DllImport("YW20x.dll")]
    public static extern int YW_M401UL_Read(byte Block, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_M401UL_Write(byte Block, byte[] pData);

    /// <summary>
    /// rtLen is passed by reference so the native side can write a length back into the caller's
    /// variable; pData must already be allocated.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_M401ACPU_Reset(ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_M401ACPU_COS(int LenCOS, byte[] Com_COS, ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_ACPU_Reset(ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_ACPU_COS(int LenCOS, byte[] Com_COS, ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_BCPU_Reset(byte Mode, ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_BCPU_COS(int LenCOS, byte[] Com_COS, ref int rtLen, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_BCPU_Halt(byte[] PUPI);

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_Active(byte[] CHIPID);

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_GetUID(byte[] UID);

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_ResetToInventory();

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_Read(int BlockID, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_Write(int BlockID, byte[] pData);

    [DllImport("YW20x.dll")]
    public static extern int YW_SR512_Completion();

    /// <summary>
    /// DSFID and PLen are single-byte ref parameters, so each gets one byte written back, and PLen
    /// cannot report more than 255.
    /// </summary>
    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Inventory(byte[] PData, ref byte DSFID, ref byte PLen);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Stay_Quiet(byte[] PUID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Select(byte[] PUID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Reset_To_Ready(byte Model, byte[] PUID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Read(
      byte Model,
      byte[] PUID,
      byte StartBlockID,
      byte BlockNums,
      byte[] PData,
      ref byte PLen);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Write(
      byte Model,
      byte[] PUID,
      byte BlockID,
      byte DataLen,
      byte[] PData);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Lock_Block(byte Model, byte[] PUID, byte BlockID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Write_AFI(byte Model, byte[] PUID, byte AFI);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Lock_AFI(byte Model, byte[] PUID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Write_DSFID(byte Model, byte[] PUID, byte DSFID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Lock_DSFID(byte Model, byte[] PUID);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Get_System_Information(
      byte Model,
      byte[] PUID,
      byte[] PData,
      ref byte PLen);

    [DllImport("YW20x.dll")]
    public static extern int YW_ISO15693_Get_Block_Security(
      byte Model,
      byte[] PUID,
      byte StartBlockID,
      byte BlockNums,
      byte[] PData,
      ref byte PLen);

    /// <summary>
    /// Every member is static, so an instance carries nothing and the constructor does no work.
    /// </summary>
    public RFIDModule()
    {
    }
  }
}
