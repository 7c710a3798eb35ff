using System;
using System.Drawing;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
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

        internal ComboBox cmbLanguage, cmbModel, cmbPort, cmbBaud;
        internal CheckBox chkClear;
        internal Button btnOpenPort, btnClosePort;
        internal TextBox txtLog;
        internal TextBox txtMemAddr, txtMemCount, txtMemData, txtIICAddr, txtSysKeyIndex, txtSysKey;
        internal ComboBox cmbNewBaud;
        internal RadioButton rdoAntennaOn, rdoAutoRequestOff, rdoCommandMode;
        internal Button btnMemRead, btnMemWrite, btnIICRead, btnIICSet, btnKeyDown, btnNewBaud, btnAntenna, btnWorkMode, btnSleep;

        /// <summary>
        /// the bauds of the port and of the module
        /// </summary>
        private static readonly object[] Bauds = { 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// Build the window, register the traffic callback and show the welcome line
        /// </summary>
        public FormMain()
        {
            LangRes.Lang = new string[95];
            LangRes.iLangIndex = 0;
            LangRes.InitialWord();
            ClientSize = new Size(940, 640);

            cmbLanguage = Put<ComboBox>(this, 0, 90, 10, 100);
            cmbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLanguage.Items.AddRange(new object[] { "English", "中文" });
            cmbLanguage.SelectedIndex = 0;
            cmbLanguage.SelectedIndexChanged += (s, e) => SetLanguage(cmbLanguage.SelectedIndex);
            Put<Label>(this, 41, 10, 13, 80);
            cmbModel = Put<ComboBox>(this, 0, 200, 10, 420);
            cmbModel.DropDownStyle = ComboBoxStyle.DropDownList;
            chkClear = Put<CheckBox>(this, 85, 640, 10, 250);

            GroupBox grpPort = Put<GroupBox>(this, 40, 10, 40, 920, 55);
            Put<Label>(grpPort, 36, 10, 23, 60);
            cmbPort = Put<ComboBox>(grpPort, 0, 70, 20, 120);
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            cmbPort.Text = cmbPort.Items.Count > 0 ? (string)cmbPort.Items[0] : "COM1";
            Put<Label>(grpPort, 37, 200, 23, 60);
            cmbBaud = Put<ComboBox>(grpPort, 0, 260, 20, 100);
            cmbBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbBaud.Items.AddRange(Bauds);
            cmbBaud.SelectedIndex = 0;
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
            btnIICRead = Btn(grpIIC, 16, 10, 48, ReadIICAddr);
            btnIICSet = Btn(grpIIC, 15, 105, 48, SetIICAddr);
            GroupBox grpKey = Put<GroupBox>(grpModule, 4, 650, 20, 220, 80);
            txtSysKeyIndex = Field(grpKey, 13, 10, 20, 80, 30, "0");
            btnKeyDown = Btn(grpKey, 19, 130, 18, DownKey);
            txtSysKey = Field(grpKey, 14, 10, 50, 80, 120, "FF FF FF FF FF FF");
            GroupBox grpNewBaud = Put<GroupBox>(grpModule, 5, 10, 105, 180, 65);
            cmbNewBaud = Put<ComboBox>(grpNewBaud, 0, 10, 25, 75);
            cmbNewBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbNewBaud.Items.AddRange(Bauds);
            cmbNewBaud.SelectedIndex = 0;
            btnNewBaud = Btn(grpNewBaud, 15, 90, 23, () => Report(RFIDModule.YW_ComNewBaud((int)cmbNewBaud.SelectedItem), 45, 46));
            GroupBox grpAntenna = Put<GroupBox>(grpModule, 6, 200, 105, 365, 65);
            rdoAntennaOn = Pair(grpAntenna, 20, 21, 10, 15);
            rdoAutoRequestOff = Pair(grpAntenna, 22, 23, 140, 15);
            btnAntenna = Btn(grpAntenna, 15, 275, 23, () => Report(RFIDModule.YW_AntennaStatus(rdoAntennaOn.Checked, !rdoAutoRequestOff.Checked), 47, 48));
            GroupBox grpWorkMode = Put<GroupBox>(grpModule, 7, 575, 105, 230, 65);
            rdoCommandMode = Pair(grpWorkMode, 24, 25, 10, 15);
            btnWorkMode = Btn(grpWorkMode, 15, 140, 23, () => Report(RFIDModule.YW_SetAutoRequestMode(!rdoCommandMode.Checked), 49, 50));
            btnSleep = Btn(grpModule, 8, 820, 128, () => Report(RFIDModule.YW_ModuleSleep(), 51, 52));

            txtLog = Put<TextBox>(this, 0, 10, 460, 920, 170);
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;

            SetLanguage(0);
            CallBackAutoUp = new TCallBackAutoUp(OnCallBackAutoUp);
            RFIDModule.YW_SetCMDCALLBack(CallBackAutoUp);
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
        /// Log OkWord for a status of 0 or more, FailWord for a negative one; true on success
        /// </summary>
        private bool Report(int status, int OkWord, int FailWord)
        {
            Say(status >= 0 ? OkWord : FailWord);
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
        internal static byte[] FromHex(string text)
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
        internal static string ToHex(byte[] data, int count)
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
            PortOpened = number.Success && RFIDModule.YW_ComInitial(int.Parse(number.Value), (int)cmbBaud.SelectedItem) >= 0;
            Say(PortOpened ? 81 : 43);
        }

        /// <summary>
        /// Close the port
        /// </summary>
        private void ClosePort()
        {
            RFIDModule.YW_ComFree();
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
            if (Report(RFIDModule.YW_ReadReaderMemory(Num(txtMemAddr), count, data), 53, 54)) txtMemData.Text = ToHex(data, count);
        }

        /// <summary>
        /// Write the bytes of Data into the reader's memory from Begin Addr
        /// </summary>
        private void WriteMemory()
        {
            byte[] data = FromHex(txtMemData.Text);
            if (data == null) Say(56);
            else Report(RFIDModule.YW_WriteReaderMemory(Num(txtMemAddr), data.Length, data), 55, 56);
        }

        /// <summary>
        /// Show the module's IIC address
        /// </summary>
        private void ReadIICAddr()
        {
            int addr = RFIDModule.YW_GetIICAddr();
            if (Report(addr, 57, 58)) txtIICAddr.Text = addr.ToString("X2");
        }

        /// <summary>
        /// Set the module's IIC address, one hex byte
        /// </summary>
        private void SetIICAddr()
        {
            byte[] addr = FromHex(txtIICAddr.Text);
            if (addr == null || addr.Length != 1) Say(60);
            else Report(RFIDModule.YW_SetIICAddr(addr[0]), 59, 60);
        }

        /// <summary>
        /// Store the system key in the module at KeyIndex
        /// </summary>
        private void DownKey()
        {
            byte[] key = HexOf(txtSysKey, 6, 61);
            if (key != null) Report(RFIDModule.YW_DownKey(Num(txtSysKeyIndex), key), 62, 63);
        }
    }
}
