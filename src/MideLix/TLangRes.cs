/*
 * Holds the program's display text as an array of strings that is filled in one of two languages
 * and then read by index. InitialWord writes slots 1 through 94 from the English or the Chinese
 * table, depending on iLangIndex, and GetWord then turns an index into text, giving an empty
 * string for out-of-range indexes. Lang must already point to an array of at least 95 elements
 * before InitialWord runs, or the first out-of-range write throws. Because the struct holds only a
 * reference to the array, copies of it share the same strings, while iLangIndex is copied
 * separately.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO.Ports;

namespace MideLix
{
    //****************** language resource *******************************


    /// <summary>
    /// Language resource
    /// </summary>
    public struct TLangRes
    {
        /// <summary>
        /// language index 0:English, other:Chinese
        /// </summary>
        public int iLangIndex;
        /// <summary>
        /// string list
        /// </summary>
        public string[] Lang;


        /// <summary>
        /// Return string list according index, empty string when index is out of range
        /// </summary>
        /// <param name="WordIndex"> index in string list</param>
        /// <returns> string </returns>
        public string GetWord(int WordIndex)
        {
            // Lang.Count() is the array length, so the valid range is 0 to length minus 1. With a
            // 95-element array, index 94 returns its string, and both 95 and -1 return an empty
            // string. A null Lang throws from the Count call instead. Index 0 is never assigned by
            // InitialWord, so it returns whatever the array already held there, which is null for
            // a freshly created string array.
            if (WordIndex > Lang.Count() - 1 || WordIndex < 0) return("");
            else return (Lang[WordIndex]);
        }

        /// <summary>
        /// Initial language resource, here have chinese and english two kinds of element
        /// </summary>
        public void InitialWord()
        {
            // Only the exact value 0 selects English, and every other value, negative ones
            // included, falls to the Chinese branch. Both branches write the same slots, so
            // calling this again after changing iLangIndex overwrites every entry and switches the
            // language in place.
            if (iLangIndex == 0)                //language index define here
            {
                // Slot numbers are the lookup keys used with GetWord. The same number must carry
                // the same meaning in both branches, so an entry added or moved here needs a
                // matching change in the Chinese table.
                Lang[1] = "Module";
                Lang[2] = "Reader Memery";
                Lang[3] = "IIC Addr";
                Lang[4] = "System Key Down";
                Lang[5] = "New Baud";
                Lang[6] = "Antenna";
                Lang[7] = "Work Mode";
                Lang[8] = "Sleep";
                Lang[9] = "Begin Addr";
                Lang[10] = "Bytes Nums";
                Lang[11] = "Data";

                // Slot 12 holds the same text as slot 3, but it is a separate key. Changing one
                // does not change the other.
                Lang[12] = "IIC Addr";
                Lang[13] = "KeyIndex";
                Lang[14] = "System Key";
                Lang[15] = "Set";
                Lang[16] = "Read";
                Lang[17] = "Write";
                Lang[18] = "Value";
                Lang[19] = "Down";
                Lang[20] = "Antenna ON";
                Lang[21] = "Antenna OFF";
                Lang[22] = "AuotRequest OFF";
                Lang[23] = "AuotRequest ON";
                Lang[24] = "Command Mode";
                Lang[25] = "Active Mode";
                Lang[26] = "Request";
                Lang[27] = "Command Key";
                Lang[28] = "Block";
                Lang[29] = "Initial Value";
                Lang[30] = "Inc Value";
                Lang[31] = "Dec Value";
                Lang[32] = "Read Value";
                Lang[33] = "Reset";
                Lang[34] = "COS";
                Lang[35] = "Send";
                Lang[36] = "Port";
                Lang[37] = "Baud";
                Lang[38] = "Open Port";
                Lang[39] = "Close Port";
                Lang[40] = "RFID Module";
                Lang[41] = "Language";

                // From here on the entries are success and failure messages rather than short
                // labels. Most come in pairs of a failure and a success for the same operation,
                // though the order within a pair is not the same throughout.
                Lang[42] = "Connect RFID Module Fail";
                Lang[43] = "Open Port Fail";
                Lang[44] = "Open Port First";
                Lang[45] = "Baud Change OK, Please Open Port with new baud";
                Lang[46] = "Baud Change Fail";
                Lang[47] = "Antenna On OK";
                Lang[48] = "Antenna On Fail";
                Lang[49] = "Active Mode OK, only for YW-411";
                Lang[50] = "Active Mode Fail";
                Lang[51] = "Module Sleep Mode OK, any command can active it";
                Lang[52] = "Module Sleep Mode Fail";
                Lang[53] = "Flash Read OK";
                Lang[54] = "Flash Read Fail";
                Lang[55] = "Flash Write OK";
                Lang[56] = "Flash Write Fail";
                Lang[57] = "Get IIC Address OK";
                Lang[58] = "Get IIC Address Fail";
                Lang[59] = "Set IIC Address OK";
                Lang[60] = "Set IIC Address Fail";
                // The required length stated in this text (6 bytes of hex) appears only as a
                // message here. This struct does not check any input against it, and slots 67 and
                // 77 work the same way for 16 and 4 bytes.
                Lang[61] = "The Key Must Be 6 Bytes Hex Code";
                Lang[62] = "SystemKey Down OK";
                Lang[63] = "SystemKey Down Fail";
                Lang[64] = "Switch Request Mode  Fail";
                Lang[65] = "Request Card Fail";
                Lang[66] = "Read Data Fail";
                Lang[67] = "The Data Must Be 16 Bytes Hex Code";
                Lang[68] = "Write Data Fail";
                Lang[69] = "Write Data OK";
                Lang[70] = "Initial Value Fail";
                Lang[71] = "Initial Value OK";
                Lang[72] = "INC Value Fail";
                Lang[73] = "INC Value OK";
                Lang[74] = "DEC Value Fail";
                Lang[75] = "DEC Value OK";
                Lang[76] = "Read Value Fail";
                Lang[77] = "The Data Must Be 4 Bytes Hex Code";
                Lang[78] = "Reset Fail";
                Lang[79] = "COS Execute Fail";
                Lang[80] = "Inventory SR512 Fail";
                Lang[81] = "Port Opened";
                Lang[82] = "Port Closed";
                // Slots 83 and 84 are short prefixes rather than sentences. The English " In:"
                // carries a leading space that its Chinese counterpart in slot 84 does not.
                Lang[83] = "Out:";
                Lang[84] = " In:";
                Lang[85] = "Clear Before Button Click";
                Lang[86] = "ZENLETEC RFID Module (HF) PC Demo";
                Lang[87] = "Welcome ZENLETEC RFID, you can visit English Web: http://www.rfidmaker.example";
                Lang[88] = "YW-201(C3) RFID Module Include YW-201,YW-201C,YW-201C3";
                Lang[89] = "YW-202(C) RFID Module Include YW-202,YW-202C";
                Lang[90] = "YW-203(C) RFID Module Include YW-203,YW-203C";
                Lang[91] = "YW-204(C) RFID Module Include YW-204,YW-204C";
                Lang[92] = "YW-401 RFID Module Include YW-401";
                Lang[93] = "YW-411 RFID Module Include YW-411";
                // Slot 94 is the highest index written, which is why the array needs at least 95
                // elements. Adding a slot 95 means enlarging the array wherever it is created as
                // well.
                Lang[94] = "Not Supported with your selected Model";

            }
           else
            {
                // The Chinese table mirrors the English one slot for slot. Its label group runs
                // from 1 to 41, in the same order as the English labels.
                Lang[1] = "模块";
                Lang[2] = "内存区";
                Lang[3] = "IIC地址";
                Lang[4] = "系统密钥下载";
                Lang[5] = "新波特率";
                Lang[6] = "天线";
                Lang[7] = "工作模式";
                Lang[8] = "休眠";
                Lang[9] = "开始地址";
                Lang[10] = "字节数";
                Lang[11] = "数据";
                // Like the English table, slot 12 repeats the text of slot 3 under its own key.
                Lang[12] = "IIC地址";
                Lang[13] = "密钥序号";
                Lang[14] = "系统密钥";
                Lang[15] = "设置";
                Lang[16] = "读";
                Lang[17] = "写";
                Lang[18] = "值";
                Lang[19] = "下载";
                Lang[20] = "开天线";
                Lang[21] = "关天线";
                Lang[22] = "关自动寻卡";
                Lang[23] = "开自动寻卡";
                Lang[24] = "命令模式";
                Lang[25] = "主动模式";
                Lang[26] = "寻卡";
                Lang[27] = "指令密钥";
                Lang[28] = "块";
                Lang[29] = "初始化值";
                Lang[30] = "增加值";
                Lang[31] = "减少值";
                Lang[32] = "读余额值";
                Lang[33] = "复位";
                Lang[34] = "COS";
                Lang[35] = "发送";
                Lang[36] = "端口";
                Lang[37] = "波特率";
                Lang[38] = "开端口";
                Lang[39] = "关端口";
                Lang[40] = "RFID模块";
                Lang[41] = "语言";

                // The Chinese message group starts at the same slot, 42, as the English one, so a
                // GetWord call returns the matching message whichever language is loaded.
                Lang[42] = "连接模块失败";
                Lang[43] = "开端口失败";
                Lang[44] = "请先打开端口";
                Lang[45] = "波特率更改成功，请重新以新的波特率打开端口";
                Lang[46] = "波特率更改失败";
                Lang[47] = "开天线成功";
                Lang[48] = "开天线失败";
                Lang[49] = "主动模式开启，此指令尽YW-411有效";
                Lang[50] = "主动模式开启失败";
                Lang[51] = "模块休眠模式开启，任何指令可以激活";
                Lang[52] = "模块休眠模式失败";
                Lang[53] = "读模块内存成功";
                Lang[54] = "读模块内存失败";
                Lang[55] = "写内存成功";
                Lang[56] = "写内存失败";
                Lang[57] = "获取IIC地址成功";
                Lang[58] = "获取IIC地址失败";
                Lang[59] = "设置IIC地址成功";
                Lang[60] = "设置IIC地址失败";
                Lang[61] = "密钥必须是6字节16进制码";
                Lang[62] = "系统密钥下载成功";
                Lang[63] = "系统密钥下载失败";
                Lang[64] = "切换寻卡模式失败";
                Lang[65] = "寻卡失败";
                Lang[66] = "读数据失败";
                Lang[67] = "数据必须是16字节16进制码";
                Lang[68] = "写数据失败";
                Lang[69] = "写数据成功";
                Lang[70] = "初始化值失败";
                Lang[71] = "初始化值成功";
                Lang[72] = "增加值失败";
                Lang[73] = "增加值成功";
                Lang[74] = "减值失败";
                Lang[75] = "减值成功";
                Lang[76] = "读余额失败";
                Lang[77] = "数据必须是4字节16进制码";
                Lang[78] = "复位失败";
                Lang[79] = "COS执行失败";
                Lang[80] = "SR512寻卡失败";
                Lang[81] = "端口打开了";
                Lang[82] = "端口关闭了";
                // Here slot 83 and slot 84 translate the output and input prefixes, and slot 84
                // has no leading space.
                Lang[83] = "发送:";
                Lang[84] = "接收:";
                Lang[85] = "点击按钮前清屏";
                Lang[86] = "示例科技RFID模块PC演示程序";
                Lang[87] = "欢迎使用示例科技产品, 更多信息访问网站: http://cn.rfidmaker.example";
                Lang[88] = "YW-201(C3)包括 YW-201,YW-201C,YW-201C3";
                Lang[89] = "YW-202(C) 包括 YW-202,YW-202C";
                Lang[90] = "YW-203(C) 包括YW-203,YW-203C";
                Lang[91] = "YW-204(C) 包括 YW-204,YW-204C";
                Lang[92] = "YW-401 包括 YW-401";
                Lang[93] = "YW-411 包括 YW-411";
                // This is the last Chinese entry and matches English slot 94. Any slot written in
                // only one branch keeps its previous text after a language switch.
                Lang[94] = "你所选择的型号不支持此指令";
            }
        }

    }
    //****************** end of language resource *************************


}
