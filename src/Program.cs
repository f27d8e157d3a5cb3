using System;
using System.Windows.Forms;

namespace CydaRen
{
    /// <summary>
    /// Program start
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point of the program.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Must run before any form is created, or controls skip visual styles.
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
