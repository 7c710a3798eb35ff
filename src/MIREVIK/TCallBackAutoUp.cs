/*
 * Stdcall callback type for native code; the marshaller delivers Data as exactly 500 bytes.
 */
using System.Runtime.InteropServices;

namespace MIREVIK
{
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  public delegate void TCallBackAutoUp(
    int iDir,
    int DataLen,
    [MarshalAs(UnmanagedType.LPArray, SizeConst = 500)] byte[] Data);
}
