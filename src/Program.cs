using System;
using System.Windows.Forms;

namespace KDF_LM
{
    static class Program
    {
        /// <summary>
        /// This is the main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // This must run before any window is created so that controls pick up visual styles.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmKDF_LM());
        }
    }
}
