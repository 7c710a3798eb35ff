/*
 * These tests drive the main window through its own buttons and check what it logs and shows, with
 * a new window for each test. Click is the shared step: it clears the log, clicks, and returns
 * only the lines from that click. Most tests first open a port through OpenPort or Request,
 * because any button that talks to the reader logs "Open Port First" and does nothing while the
 * port is closed.
 */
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
            // Showing the form makes the buttons visible, so PerformClick can run their Click
            // handlers.
            Form.Show();
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        /// <summary>
        /// Clear the log before the click, click, and give the lines logged
        /// </summary>
        private string[] Click(Button button)
        {
            // With this box checked, the button's own handler clears the log before its job runs,
            // so earlier lines never leak into the result.
            Form.chkClear.Checked = true;
            button.PerformClick();
            // AppendText ends every line with a newline, which leaves an empty last element in
            // Lines; dropping empty lines makes Last() the final message.
            return Form.txtLog.Lines.Where(line => line.Length > 0).ToArray();
        }

        private string OpenPort(string name)
        {
            Form.cmbPort.Text = name;
            return Click(Form.btnOpenPort).Last();
        }

        /// <summary>
        /// Open the port and request the card of a search mode; give the last line logged
        /// </summary>
        private string Request(int SearchModeIndex)
        {
            // Without an open port, the Request button would only log "Open Port First".
            OpenPort("COM1");
            Form.cmbSearchMode.SelectedIndex = SearchModeIndex;
            return Click(Form.btnRequest).Last();
        }

        [Fact]
        public void StartShowsTitleAndWelcome()
        {
            TLangRes lang = Form.LangRes;
            Assert.Equal(lang.GetWord(86), Form.Text);
            Assert.Equal(lang.GetWord(87), Form.txtLog.Lines[0]);
        }

        [Fact]
        public void PortOpensAndCloses()
        {
            // The regex takes the digits, so "COM3" opens port 3.
            Assert.Equal("Port Opened", OpenPort("COM3"));
            Assert.Equal("Port Closed", Click(Form.btnClosePort).Last());
        }

        [Fact]
        public void PortNameWithoutNumberFails()
        {
            // "COM" has no digit, so the open call is never made and PortOpened stays false.
            Assert.Equal("Open Port Fail", OpenPort("COM"));
            Assert.False(Form.PortOpened);
        }

        [Fact]
        public void LanguageSwitchCaptionsAgain()
        {
            // Choosing index 1 runs SetLanguage(1), which re-captions every control whose Tag
            // holds a word index.
            Form.cmbLanguage.SelectedIndex = 1;
            Assert.Equal("开端口", Form.btnOpenPort.Text);
            Assert.Equal("示例科技RFID模块PC演示程序", Form.Text);
        }

        [Fact]
        public void ReaderButtonWithPortClosedCallsNothing()
        {
            // The sleep button needs the port, so its job is skipped and only this one line is
            // logged.
            Assert.Equal(new[] { "Open Port First" }, Click(Form.btnSleep));
        }

        [Fact]
        public void ReaderMemoryWrittenReadsBack()
        {
            OpenPort("COM1");
            Form.txtMemAddr.Text = "32";
            // Spaces are stripped, giving 3 bytes written from address 32; reading 3 bytes back
            // from 32 must give them again.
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
            // HexOf needs exactly 6 bytes, so 5 logs the key-length message and YW_DownKey is
            // never called.
            Form.txtSysKey.Text = "FF FF FF FF FF";
            Assert.Equal(new[] { "The Key Must Be 6 Bytes Hex Code" }, Click(Form.btnKeyDown));
        }

        [Fact]
        public void ActiveModeLogsUploadedSerialNumber()
        {
            OpenPort("COM1");
            // Unchecking command mode passes true to YW_SetAutoRequestMode, and the reader's
            // upload reaches the log through the traffic callback as an " In:" line.
            Form.rdoCommandMode.Checked = false;
            string[] lines = Click(Form.btnWorkMode);
            Assert.Contains(" In:3A 5C 91 07", lines);
            Assert.Equal("Active Mode OK, only for YW-411", lines.Last());
        }

        [Fact]
        public void RequestShowsCardNumber()
        {
            // Index 0 is 14443A with request mode ALL, and the card number is the last line
            // logged.
            Assert.Equal("3A 5C 91 07", Request(0));
        }

        [Fact]
        public void MifareBlockWrittenReadsBack()
        {
            Request(0);
            Form.txtBlock.Text = "5";
            // 32 hex digits make the 16 bytes a card block needs, sent with the default command
            // key FF FF FF FF FF FF.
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
            // 100 + 5 − 3 gives 102, and taking 103 from 102 is expected to fail.
            Assert.Equal("102", Form.txtValue.Text);
            Form.txtValue.Text = "103";
            Assert.Equal("DEC Value Fail", Click(Form.btnDecValue).Last());
        }

        [Fact]
        public void WrongKeyOrDataLengthFails()
        {
            Request(0);
            // A different key makes the read fail, and the 2-byte data below is rejected before
            // any reader call.
            Form.txtCardKey.Text = "00 11 22 33 44 55";
            Assert.Equal("Read Data Fail", Click(Form.btnBlockRead).Last());
            Form.txtCardData.Text = "00 11";
            Assert.Equal(new[] { "The Data Must Be 16 Bytes Hex Code" }, Click(Form.btnBlockWrite));
        }

        [Fact]
        public void TagBlocksWrittenReadBack()
        {
            foreach (int mode in new[] { 2, 3 })
            {
                // Index 2 is ISO15693 and index 3 is ST; both log an 8-byte UID, and ISO15693
                // keeps it in TagUid for its block calls.
                Assert.Matches("^([0-9A-F]{2} ){7}[0-9A-F]{2}$", Request(mode));
                Form.txtBlock.Text = "2";
                // In tag modes a block holds 4 bytes, so "DE AD BE E2" and "DE AD BE E3" are exact
                // fits.
                Form.txtCardData.Text = "DE AD BE E" + mode;
                Assert.Equal("Write Data OK", Click(Form.btnBlockWrite).Last());
                Form.txtCardData.Text = "";
                Click(Form.btnBlockRead);
                Assert.Equal("DE AD BE E" + mode, Form.txtCardData.Text);
            }
            // The loop ends in ST mode, where 3 bytes fail the 4-byte check.
            Form.txtCardData.Text = "DE AD BE";
            Assert.Equal(new[] { "The Data Must Be 4 Bytes Hex Code" }, Click(Form.btnBlockWrite));
        }

        [Fact]
        public void CpuCardAnswersGetChallengeAfterReset()
        {
            Request(0);
            // Before the reset, the default COS command is expected to fail.
            Assert.Equal("COS Execute Fail", Click(Form.btnSend).Last());
            Assert.Matches("^[0-9A-F]{2}( [0-9A-F]{2})+$", Click(Form.btnReset).Last());
            Form.txtCos.Text = "00 84 00 00 08";
            // A GET CHALLENGE of 8 bytes should answer 8 bytes followed by status 90 00.
            Assert.Matches("^([0-9A-F]{2} ){8}90 00$", Click(Form.btnSend).Last());
        }

        [Fact]
        public void Yw401WithTypeBCallsNothing()
        {
            Request(1);
            // Index 4 is YW-401, so with 14443B both CPU buttons log word 94 and make no reader
            // call.
            Form.cmbModel.SelectedIndex = 4;
            Assert.Equal(new[] { "Not Supported with your selected Model" }, Click(Form.btnReset));
            Assert.Equal(new[] { "Not Supported with your selected Model" }, Click(Form.btnSend));
        }
    }
}
