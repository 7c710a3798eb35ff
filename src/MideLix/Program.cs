using System;
using System.Windows.Forms;

namespace MideLix
{
    /// <summary>
    /// Start of the program
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Run the main window
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }
    }
}
