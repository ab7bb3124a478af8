/*
 * Starts the Windows Forms application with visual styles and compatible text rendering off,
 * running Form1 until its window closes.
 */
using System;
using System.Windows.Forms;

namespace LAP_ZallaLix {
    static class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
