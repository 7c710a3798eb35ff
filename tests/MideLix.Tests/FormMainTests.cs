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

        private void OpenPort(string name)
        {
            Form.cmbPort.Text = name;
            Form.btnOpenPort.PerformClick();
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
    }
}
