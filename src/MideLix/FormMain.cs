using System;
using System.Drawing;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static MIREVIK.RFIDModule;
using MIREVIK;

namespace MideLix
{
    /// <summary>
    /// Main window: port, language, model, the reader's jobs and the traffic log, built in code
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// captions and messages of the chosen language
        /// </summary>
        internal TLangRes LangRes;
        /// <summary>
        /// kept in a field so the garbage collector leaves it while the reader may call back
        /// </summary>
        private readonly TCallBackAutoUp CallBackAutoUp;
        /// <summary>
        /// true between a successful Open Port and Close Port
        /// </summary>
        internal bool PortOpened;
        /// <summary>
        /// UID of the ISO15693 tag found by the last Request, for its block calls
        /// </summary>
        private byte[] TagUid = new byte[8];

        internal ComboBox cmbLanguage, cmbModel, cmbPort, cmbBaud;
        internal CheckBox chkClear;
        internal Button btnOpenPort, btnClosePort;
        internal TextBox txtLog;
        internal TextBox txtMemAddr, txtMemCount, txtMemData, txtIICAddr, txtSysKeyIndex, txtSysKey;
        internal RadioButton rdoCommandMode;
        internal ComboBox cmbSearchMode, cmbRequestMode, cmbKeyAB;
        internal RadioButton rdoCommandKey;
        internal TextBox txtCardKey, txtCardKeyIndex, txtBlock, txtCardData, txtValue, txtCos;
        internal Button btnReset, btnSend, btnRequest, btnBlockRead, btnBlockWrite, btnInitValue, btnIncValue, btnDecValue, btnReadValue;
        internal Button btnMemRead, btnMemWrite, btnKeyDown, btnWorkMode, btnSleep;

        /// <summary>
        /// the bauds of the port and of the module
        /// </summary>
        private static readonly object[] Bauds = { 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// the search modes in the order of their list
        /// </summary>
        private static readonly byte[] SearchModes = { SEARCHMODE_14443A, SEARCHMODE_14443B, SEARCHMODE_15693, SEARCHMODE_ST };

        /// <summary>
        /// Build the window, register the traffic callback and show the welcome line
        /// </summary>
        public FormMain()
        {
            LangRes.Lang = new string[95];
            ClientSize = new Size(940, 640);

            cmbLanguage = List(this, 90, 10, 100, "English", "中文");
            cmbLanguage.SelectedIndexChanged += (s, e) => SetLanguage(cmbLanguage.SelectedIndex);
            Put<Label>(this, 41, 10, 13, 80);
            cmbModel = List(this, 200, 10, 420);
            chkClear = Put<CheckBox>(this, 85, 640, 10, 250);

            GroupBox grpPort = Put<GroupBox>(this, 40, 10, 40, 920, 55);
            Put<Label>(grpPort, 36, 10, 23, 60);
            cmbPort = Put<ComboBox>(grpPort, 0, 70, 20, 120);
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            cmbPort.Text = cmbPort.Items.Count > 0 ? (string)cmbPort.Items[0] : "COM1";
            Put<Label>(grpPort, 37, 200, 23, 60);
            cmbBaud = List(grpPort, 260, 20, 100, Bauds);
            btnOpenPort = Btn(grpPort, 38, 380, 19, OpenPort, false);
            btnClosePort = Btn(grpPort, 39, 480, 19, ClosePort, false);

            GroupBox grpModule = Put<GroupBox>(this, 1, 10, 100, 920, 180);
            GroupBox grpMemory = Put<GroupBox>(grpModule, 2, 10, 20, 420, 80);
            txtMemAddr = Field(grpMemory, 9, 10, 20, 80, 50, "0");
            txtMemCount = Field(grpMemory, 10, 150, 20, 80, 50, "16");
            btnMemRead = Btn(grpMemory, 16, 300, 18, ReadMemory);
            txtMemData = Field(grpMemory, 11, 10, 50, 80, 200, "");
            btnMemWrite = Btn(grpMemory, 17, 300, 48, WriteMemory);
            GroupBox grpIIC = Put<GroupBox>(grpModule, 3, 440, 20, 200, 80);
            txtIICAddr = Field(grpIIC, 12, 10, 20, 80, 40, "");
            Btn(grpIIC, 16, 10, 48, ReadIICAddr);
            Btn(grpIIC, 15, 105, 48, SetIICAddr);
            GroupBox grpKey = Put<GroupBox>(grpModule, 4, 650, 20, 220, 80);
            txtSysKeyIndex = Field(grpKey, 13, 10, 20, 80, 30, "0");
            btnKeyDown = Btn(grpKey, 19, 130, 18, DownKey);
            txtSysKey = Field(grpKey, 14, 10, 50, 80, 120, "FF FF FF FF FF FF");
            GroupBox grpNewBaud = Put<GroupBox>(grpModule, 5, 10, 105, 180, 65);
            ComboBox cmbNewBaud = List(grpNewBaud, 10, 25, 75, Bauds);
            Btn(grpNewBaud, 15, 90, 23, () => Report(YW_ComNewBaud((int)cmbNewBaud.SelectedItem), 45, 46));
            GroupBox grpAntenna = Put<GroupBox>(grpModule, 6, 200, 105, 365, 65);
            RadioButton rdoAntennaOn = Pair(grpAntenna, 20, 21, 10, 15);
            RadioButton rdoAutoRequestOff = Pair(grpAntenna, 22, 23, 140, 15);
            Btn(grpAntenna, 15, 275, 23, () => Report(YW_AntennaStatus(rdoAntennaOn.Checked, !rdoAutoRequestOff.Checked), 47, 48));
            GroupBox grpWorkMode = Put<GroupBox>(grpModule, 7, 575, 105, 230, 65);
            rdoCommandMode = Pair(grpWorkMode, 24, 25, 10, 15);
            btnWorkMode = Btn(grpWorkMode, 15, 140, 23, () => Report(YW_SetAutoRequestMode(!rdoCommandMode.Checked), 49, 50));
            btnSleep = Btn(grpModule, 8, 820, 128, () => Report(YW_ModuleSleep(), 51, 52));

            GroupBox grpCard = Put<GroupBox>(this, 0, 10, 285, 920, 170);
            cmbSearchMode = List(grpCard, 10, 20, 80, "14443A", "14443B", "15693", "ST");
            cmbRequestMode = List(grpCard, 95, 20, 80, "ALL", "ACTIVE");
            btnRequest = Btn(grpCard, 26, 180, 18, RequestCard);
            btnReset = Btn(grpCard, 33, 275, 18, ResetCard);
            txtCos = Field(grpCard, 34, 370, 20, 50, 290, "0084000008");
            btnSend = Btn(grpCard, 35, 720, 18, SendCos);
            cmbKeyAB = List(grpCard, 10, 60, 60, "Key A", "Key B");
            rdoCommandKey = Pair(grpCard, 27, 13, 80, 55);
            txtCardKey = Put<TextBox>(grpCard, 0, 215, 55, 130);
            txtCardKey.Text = "FF FF FF FF FF FF";
            txtCardKeyIndex = Put<TextBox>(grpCard, 0, 215, 78, 40);
            txtCardKeyIndex.Text = "0";
            txtBlock = Field(grpCard, 28, 360, 55, 60, 40, "4");
            btnBlockRead = Btn(grpCard, 16, 470, 53, ReadBlock);
            btnBlockWrite = Btn(grpCard, 17, 555, 53, WriteBlock);
            txtCardData = Field(grpCard, 11, 360, 85, 60, 350, "");
            txtValue = Field(grpCard, 18, 10, 125, 60, 80, "100");
            btnInitValue = Btn(grpCard, 29, 160, 123, () => Purse(YW_InitiaPurse, 71, 70));
            btnIncValue = Btn(grpCard, 30, 245, 123, () => Purse(YW_IncPurse, 73, 72));
            btnDecValue = Btn(grpCard, 31, 330, 123, () => Purse(YW_DecPurse, 75, 74));
            btnReadValue = Btn(grpCard, 32, 415, 123, ReadPurse);

            txtLog = Put<TextBox>(this, 0, 10, 460, 920, 170);
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;

            SetLanguage(0);
            CallBackAutoUp = new TCallBackAutoUp(OnCallBackAutoUp);
            YW_SetCMDCALLBack(CallBackAutoUp);
            Say(87);
        }

        /// <summary>
        /// Create a control on parent; a word index above 0 is kept in Tag and gives its caption
        /// </summary>
        private T Put<T>(Control parent, int WordIndex, int x, int y, int width, int height = 0) where T : Control, new()
        {
            T control = new T();
            control.Location = new Point(x, y);
            control.Width = width;
            if (height > 0) control.Height = height;
            if (WordIndex > 0) control.Tag = WordIndex;
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Create a list to choose from, with the first item chosen
        /// </summary>
        private ComboBox List(Control parent, int x, int y, int width, params object[] items)
        {
            ComboBox list = Put<ComboBox>(parent, 0, x, y, width);
            list.DropDownStyle = ComboBoxStyle.DropDownList;
            list.Items.AddRange(items);
            if (items.Length > 0) list.SelectedIndex = 0;
            return list;
        }

        /// <summary>
        /// Create a button that clears the log when asked and, for a reader job, checks the port first
        /// </summary>
        private Button Btn(Control parent, int WordIndex, int x, int y, Action job, bool NeedPort = true)
        {
            Button button = Put<Button>(parent, WordIndex, x, y, 80);
            button.Click += (s, e) =>
            {
                if (chkClear.Checked) txtLog.Clear();
                if (NeedPort && !PortOpened) Say(44);
                else job();
            };
            return button;
        }

        /// <summary>
        /// Create a label with its word and a text box after it
        /// </summary>
        private TextBox Field(Control parent, int WordIndex, int x, int y, int LabelWidth, int BoxWidth, string text)
        {
            Put<Label>(parent, WordIndex, x, y + 3, LabelWidth);
            TextBox box = Put<TextBox>(parent, 0, x + LabelWidth, y, BoxWidth);
            box.Text = text;
            return box;
        }

        /// <summary>
        /// Create a pair of radio buttons on a panel of their own; the first is checked and given back
        /// </summary>
        private RadioButton Pair(Control parent, int FirstWord, int SecondWord, int x, int y)
        {
            Panel panel = Put<Panel>(parent, 0, x, y, 130, 46);
            Put<RadioButton>(panel, SecondWord, 0, 23, 130);
            RadioButton first = Put<RadioButton>(panel, FirstWord, 0, 0, 130);
            first.Checked = true;
            return first;
        }

        /// <summary>
        /// Set the language (0: English, other: Chinese) and every caption again from its word
        /// </summary>
        private void SetLanguage(int LangIndex)
        {
            LangRes.iLangIndex = LangIndex;
            LangRes.InitialWord();
            Text = LangRes.GetWord(86);
            SetCaptions(this);
            int model = Math.Max(cmbModel.SelectedIndex, 0);
            cmbModel.Items.Clear();
            for (int i = 88; i <= 93; i++) cmbModel.Items.Add(LangRes.GetWord(i));
            cmbModel.SelectedIndex = model;
        }

        /// <summary>
        /// Caption every control below parent whose Tag holds a word index
        /// </summary>
        private void SetCaptions(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.Tag is int) control.Text = LangRes.GetWord((int)control.Tag);
                SetCaptions(control);
            }
        }

        /// <summary>
        /// Add a line to the log
        /// </summary>
        private void Log(string line)
        {
            txtLog.AppendText(line + Environment.NewLine);
        }

        /// <summary>
        /// Add the message of a word index to the log
        /// </summary>
        private void Say(int WordIndex)
        {
            Log(LangRes.GetWord(WordIndex));
        }

        /// <summary>
        /// Log FailWord for a negative status, else OkWord where there is one; true on success
        /// </summary>
        private bool Report(int status, int OkWord, int FailWord)
        {
            if (status < 0) Say(FailWord);
            else if (OkWord > 0) Say(OkWord);
            return status >= 0;
        }

        /// <summary>
        /// Whole number in a text box, -1 when it holds none
        /// </summary>
        private static int Num(TextBox box)
        {
            int value;
            return int.TryParse(box.Text, out value) ? value : -1;
        }

        /// <summary>
        /// Bytes of hex text, spaces allowed; null when the text is not hex
        /// </summary>
        private static byte[] FromHex(string text)
        {
            string hex = text.Replace(" ", "");
            if (hex.Length % 2 != 0 || !Regex.IsMatch(hex, "^[0-9A-Fa-f]*$")) return null;
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return data;
        }

        /// <summary>
        /// Bytes of a hex box that must hold count bytes; otherwise logs WordIndex and gives null
        /// </summary>
        private byte[] HexOf(TextBox box, int count, int WordIndex)
        {
            byte[] data = FromHex(box.Text);
            if (data != null && data.Length == count) return data;
            Say(WordIndex);
            return null;
        }

        /// <summary>
        /// Bytes as hex separated by spaces
        /// </summary>
        private static string ToHex(byte[] data, int count)
        {
            return BitConverter.ToString(data, 0, count).Replace('-', ' ');
        }

        /// <summary>
        /// Traffic from the reader: word 83 for data sent (iDir 0), word 84 for data received
        /// </summary>
        private void OnCallBackAutoUp(int iDir, int DataLen, byte[] Data)
        {
            string line = LangRes.GetWord(iDir == 0 ? 83 : 84) + ToHex(Data, DataLen);
            if (InvokeRequired) BeginInvoke(new Action<string>(Log), line);
            else Log(line);
        }

        /// <summary>
        /// Open the port whose index is the number in its name, at the chosen baud
        /// </summary>
        private void OpenPort()
        {
            Match number = Regex.Match(cmbPort.Text, @"\d+");
            PortOpened = number.Success && YW_ComInitial(int.Parse(number.Value), (int)cmbBaud.SelectedItem) >= 0;
            Say(PortOpened ? 81 : 43);
        }

        /// <summary>
        /// Close the port
        /// </summary>
        private void ClosePort()
        {
            YW_ComFree();
            PortOpened = false;
            Say(82);
        }

        /// <summary>
        /// Read Bytes Nums bytes of the reader's memory from Begin Addr into Data
        /// </summary>
        private void ReadMemory()
        {
            int count = Num(txtMemCount);
            byte[] data = new byte[Math.Max(count, 0)];
            if (Report(YW_ReadReaderMemory(Num(txtMemAddr), count, data), 53, 54)) txtMemData.Text = ToHex(data, count);
        }

        /// <summary>
        /// Write the bytes of Data into the reader's memory from Begin Addr
        /// </summary>
        private void WriteMemory()
        {
            byte[] data = FromHex(txtMemData.Text);
            if (data == null) Say(56);
            else Report(YW_WriteReaderMemory(Num(txtMemAddr), data.Length, data), 55, 56);
        }

        /// <summary>
        /// Show the module's IIC address
        /// </summary>
        private void ReadIICAddr()
        {
            int addr = YW_GetIICAddr();
            if (Report(addr, 57, 58)) txtIICAddr.Text = addr.ToString("X2");
        }

        /// <summary>
        /// Set the module's IIC address, one hex byte
        /// </summary>
        private void SetIICAddr()
        {
            byte[] addr = FromHex(txtIICAddr.Text);
            if (addr == null || addr.Length != 1) Say(60);
            else Report(YW_SetIICAddr(addr[0]), 59, 60);
        }

        /// <summary>
        /// Store the system key in the module at KeyIndex
        /// </summary>
        private void DownKey()
        {
            byte[] key = HexOf(txtSysKey, 6, 61);
            if (key != null) Report(YW_DownKey(Num(txtSysKeyIndex), key), 62, 63);
        }

        /// <summary>
        /// Search the cards of the chosen mode and log the number of the card found
        /// </summary>
        private void RequestCard()
        {
            byte[] cardNo = new byte[16];
            byte count15693 = 0, dsfid = 0;
            if (YW_SearchCardMode(SearchMode) < 0) Say(64);
            else if (SearchMode == SEARCHMODE_15693)
            {
                if (Report(YW_ISO15693_Inventory(cardNo, ref dsfid, ref count15693), 0, 65)) Log(ToHex(TagUid = cardNo, count15693));
            }
            else if (SearchMode == SEARCHMODE_ST)
            {
                if (Report(YW_SR512_Active(new byte[16]) < 0 ? -1 : YW_SR512_GetUID(cardNo), 0, 80)) Log(ToHex(cardNo, 8));
            }
            else
            {
                int count = YW_RequestCard(cmbRequestMode.SelectedIndex == 0 ? REQUESTMODE_ALL : REQUESTMODE_ACTIVE, cardNo, new byte[16]);
                if (Report(count, 0, 65)) Log(ToHex(cardNo, count));
            }
        }

        /// <summary>
        /// The chosen search mode
        /// </summary>
        private byte SearchMode => SearchModes[cmbSearchMode.SelectedIndex];

        /// <summary>
        /// true in the search modes of the tags with 4-byte blocks, ISO15693 and ST
        /// </summary>
        private bool TagMode => SearchMode == SEARCHMODE_15693 || SearchMode == SEARCHMODE_ST;

        /// <summary>
        /// Key A or Key B of the card calls
        /// </summary>
        private byte KeyAB => cmbKeyAB.SelectedIndex == 0 ? KEY_A : KEY_B;

        /// <summary>
        /// KEYMODE_NOW with Command Key, KEYMODE_DOWN with the key stored at KeyIndex
        /// </summary>
        private byte KeyMode => rdoCommandKey.Checked ? KEYMODE_NOW : KEYMODE_DOWN;

        /// <summary>
        /// Command Key for KEYMODE_NOW, else an unused key; null after logging 61 when it is not 6 bytes
        /// </summary>
        private byte[] CardKey()
        {
            return rdoCommandKey.Checked && !TagMode ? HexOf(txtCardKey, 6, 61) : new byte[6];
        }

        /// <summary>
        /// Read the block of the card or tag into Data
        /// </summary>
        private void ReadBlock()
        {
            byte[] key = CardKey(), data = new byte[16];
            byte count = 0;
            if (key != null && Report(SearchMode == SEARCHMODE_15693 ? YW_ISO15693_Read(0, TagUid, (byte)Num(txtBlock), 1, data, ref count)
                : SearchMode == SEARCHMODE_ST ? YW_SR512_Read(Num(txtBlock), data)
                : YW_ReadaBlock(KeyAB, KeyMode, (byte)Num(txtCardKeyIndex), key, Num(txtBlock), data), 0, 66)) txtCardData.Text = ToHex(data, TagMode ? 4 : 16);
        }

        /// <summary>
        /// Write Data to the block of the card (16 bytes) or tag (4 bytes)
        /// </summary>
        private void WriteBlock()
        {
            byte[] key = CardKey(), data = key == null ? null : TagMode ? HexOf(txtCardData, 4, 77) : HexOf(txtCardData, 16, 67);
            if (data != null) Report(SearchMode == SEARCHMODE_15693 ? YW_ISO15693_Write(0, TagUid, (byte)Num(txtBlock), 4, data)
                : SearchMode == SEARCHMODE_ST ? YW_SR512_Write(Num(txtBlock), data)
                : YW_WriteaBlock(KeyAB, KeyMode, (byte)Num(txtCardKeyIndex), key, Num(txtBlock), data), 69, 68);
        }

        /// <summary>
        /// true when the model chosen is YW-401 (word 92)
        /// </summary>
        private bool ModelYW401 => cmbModel.SelectedIndex == 4;

        /// <summary>
        /// true, after logging 94, for YW-401 in 14443B: its CPU calls cover type A alone
        /// </summary>
        private bool CpuUnsupported()
        {
            if (!ModelYW401 || SearchMode != SEARCHMODE_14443B) return false;
            Say(94);
            return true;
        }

        /// <summary>
        /// Reset the CPU card of the search mode and log its answer
        /// </summary>
        private void ResetCard()
        {
            byte[] answer = new byte[256];
            int count = 0;
            if (!CpuUnsupported() && Report(SearchMode == SEARCHMODE_14443B ? YW_BCPU_Reset(0, ref count, answer)
                : SearchMode != SEARCHMODE_14443A ? -1
                : ModelYW401 ? YW_M401ACPU_Reset(ref count, answer) : YW_ACPU_Reset(ref count, answer), 0, 78)) Log(ToHex(answer, count));
        }

        /// <summary>
        /// Send the COS command to the CPU card of the search mode and log its reply
        /// </summary>
        private void SendCos()
        {
            byte[] cos = FromHex(txtCos.Text), reply = new byte[512];
            int count = 0;
            if (!CpuUnsupported() && Report(cos == null ? -1
                : SearchMode == SEARCHMODE_14443B ? YW_BCPU_COS(cos.Length, cos, ref count, reply)
                : SearchMode != SEARCHMODE_14443A ? -1
                : ModelYW401 ? YW_M401ACPU_COS(cos.Length, cos, ref count, reply) : YW_ACPU_COS(cos.Length, cos, ref count, reply), 0, 79)) Log(ToHex(reply, count));
        }

        /// <summary>
        /// Initial, increase or decrease the purse in the card's block by Value
        /// </summary>
        private void Purse(Func<byte, byte, byte, byte[], int, int, int> call, int OkWord, int FailWord)
        {
            byte[] key = CardKey();
            int money;
            if (key == null) return;
            if (!int.TryParse(txtValue.Text, out money)) Say(FailWord);
            else Report(call(KeyAB, KeyMode, (byte)Num(txtCardKeyIndex), key, Num(txtBlock), money), OkWord, FailWord);
        }

        /// <summary>
        /// Read the purse in the card's block into Value
        /// </summary>
        private void ReadPurse()
        {
            byte[] key = CardKey();
            int money = 0;
            if (key != null && Report(YW_ReadPurse(KeyAB, KeyMode, (byte)Num(txtCardKeyIndex), key, Num(txtBlock), ref money), 0, 76)) txtValue.Text = money.ToString();
        }
    }
}
