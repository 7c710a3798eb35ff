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

        /// <summary>
        /// Build the window, register the traffic callback and show the welcome line
        /// </summary>
        public FormMain()
        {
            LangRes.Lang = new string[95];
            LangRes.iLangIndex = 0;
            LangRes.InitialWord();
            ClientSize = new Size(900, 640);

            cmbLanguage = Put<ComboBox>(this, 0, 90, 10, 100);
            cmbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLanguage.Items.AddRange(new object[] { "English", "中文" });
            cmbLanguage.SelectedIndex = 0;
            cmbLanguage.SelectedIndexChanged += (s, e) => SetLanguage(cmbLanguage.SelectedIndex);
            Put<Label>(this, 41, 10, 13, 80);
            cmbModel = Put<ComboBox>(this, 0, 200, 10, 420);
            cmbModel.DropDownStyle = ComboBoxStyle.DropDownList;
            chkClear = Put<CheckBox>(this, 85, 640, 10, 250);

            GroupBox grpPort = Put<GroupBox>(this, 40, 10, 40, 880, 55);
            Put<Label>(grpPort, 36, 10, 23, 60);
            cmbPort = Put<ComboBox>(grpPort, 0, 70, 20, 120);
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            cmbPort.Text = cmbPort.Items.Count > 0 ? (string)cmbPort.Items[0] : "COM1";
            Put<Label>(grpPort, 37, 200, 23, 60);
            cmbBaud = Put<ComboBox>(grpPort, 0, 260, 20, 100);
            cmbBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbBaud.Items.AddRange(new object[] { 9600, 19200, 38400, 57600, 115200 });
            cmbBaud.SelectedIndex = 0;
            btnOpenPort = Btn(grpPort, 38, 380, 19, OpenPort, false);
            btnClosePort = Btn(grpPort, 39, 480, 19, ClosePort, false);

            txtLog = Put<TextBox>(this, 0, 10, 460, 880, 170);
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
            Button button = Put<Button>(parent, WordIndex, x, y, 90);
            button.Click += (s, e) =>
            {
                if (chkClear.Checked) txtLog.Clear();
                if (NeedPort && !PortOpened) Say(44);
                else job();
            };
            return button;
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
    }
}
