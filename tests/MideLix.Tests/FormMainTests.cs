using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MideLix.Tests
{
    /// <summary>
    /// The main window as Program creates it, talking to the reader's stand-in
    /// </summary>
    public class FormMainTests : IDisposable
    {
        private readonly FormMain Form = new FormMain();

        public FormMainTests()
        {
            Form.Show();
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        /// <summary>
        /// The last line of the log
        /// </summary>
        private string LastLine()
        {
            return Form.txtLog.Lines.Last(line => line.Length > 0);
        }

        /// <summary>
        /// Clear the log before the click, click, and give the lines logged
        /// </summary>
        private string[] Click(Button button)
        {
            Form.chkClear.Checked = true;
            button.PerformClick();
            return Form.txtLog.Lines.Where(line => line.Length > 0).ToArray();
        }

        private void OpenPort(string name)
        {
            Form.cmbPort.Text = name;
            Form.btnOpenPort.PerformClick();
        }

        /// <summary>
        /// Open the port and request the card of a search mode; give the last line logged
        /// </summary>
        private string Request(int SearchModeIndex)
        {
            OpenPort("COM1");
            Form.cmbSearchMode.SelectedIndex = SearchModeIndex;
            return Click(Form.btnRequest).Last();
        }

        [Fact]
        public void StartShowsTitleAndWelcome()
        {
            TLangRes lang = Form.LangRes;
            Assert.Equal(lang.GetWord(86), Form.Text);
            Assert.Equal(lang.GetWord(87), LastLine());
        }

        [Fact]
        public void PortOpensAndCloses()
        {
            OpenPort("COM3");
            Assert.Equal("Port Opened", LastLine());
            Form.btnClosePort.PerformClick();
            Assert.Equal("Port Closed", LastLine());
        }

        [Fact]
        public void PortNameWithoutNumberFails()
        {
            OpenPort("COM");
            Assert.Equal("Open Port Fail", LastLine());
            Assert.False(Form.PortOpened);
        }

        [Fact]
        public void LanguageSwitchCaptionsAgain()
        {
            Form.cmbLanguage.SelectedIndex = 1;
            Assert.Equal("开端口", Form.btnOpenPort.Text);
            Assert.Equal("示例科技RFID模块PC演示程序", Form.Text);
        }

        [Fact]
        public void ReaderButtonWithPortClosedCallsNothing()
        {
            Assert.Equal(new[] { "Open Port First" }, Click(Form.btnSleep));
        }

        [Fact]
        public void ReaderMemoryWrittenReadsBack()
        {
            OpenPort("COM1");
            Form.txtMemAddr.Text = "32";
            Form.txtMemData.Text = "01 02 A3";
            Assert.Equal("Flash Write OK", Click(Form.btnMemWrite).Last());
            Form.txtMemData.Text = "";
            Form.txtMemCount.Text = "3";
            Assert.Equal("Flash Read OK", Click(Form.btnMemRead).Last());
            Assert.Equal("01 02 A3", Form.txtMemData.Text);
        }

        [Fact]
        public void SystemKeyOfFiveBytesCallsNothing()
        {
            OpenPort("COM1");
            Form.txtSysKey.Text = "FF FF FF FF FF";
            Assert.Equal(new[] { "The Key Must Be 6 Bytes Hex Code" }, Click(Form.btnKeyDown));
        }

        [Fact]
        public void ActiveModeLogsUploadedSerialNumber()
        {
            OpenPort("COM1");
            Form.rdoCommandMode.Checked = false;
            string[] lines = Click(Form.btnWorkMode);
            Assert.Contains(" In:3A 5C 91 07", lines);
            Assert.Equal("Active Mode OK, only for YW-411", lines.Last());
        }

        [Fact]
        public void RequestShowsCardNumber()
        {
            Assert.Equal("3A 5C 91 07", Request(0));
        }

        [Fact]
        public void MifareBlockWrittenReadsBack()
        {
            Request(0);
            Form.txtBlock.Text = "5";
            Form.txtCardData.Text = "00112233445566778899AABBCCDDEEFF";
            Assert.Equal("Write Data OK", Click(Form.btnBlockWrite).Last());
            Form.txtCardData.Text = "";
            Click(Form.btnBlockRead);
            Assert.Equal("00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF", Form.txtCardData.Text);
        }

        [Fact]
        public void PurseCounts()
        {
            Request(0);
            Form.txtBlock.Text = "8";
            Form.txtValue.Text = "100";
            Click(Form.btnInitValue);
            Form.txtValue.Text = "5";
            Click(Form.btnIncValue);
            Form.txtValue.Text = "3";
            Click(Form.btnDecValue);
            Click(Form.btnReadValue);
            Assert.Equal("102", Form.txtValue.Text);
            Form.txtValue.Text = "103";
            Assert.Equal("DEC Value Fail", Click(Form.btnDecValue).Last());
        }

        [Fact]
        public void WrongKeyOrDataLengthFails()
        {
            Request(0);
            Form.txtCardKey.Text = "00 11 22 33 44 55";
            Assert.Equal("Read Data Fail", Click(Form.btnBlockRead).Last());
            Form.txtCardData.Text = "00 11";
            Assert.Equal(new[] { "The Data Must Be 16 Bytes Hex Code" }, Click(Form.btnBlockWrite));
        }
    }
}
