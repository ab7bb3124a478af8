/*
 * Enables visual styles, starts the log file beside the executable, runs the main form with the
 * arguments as logs to open, and closes the log once the form exits.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace FensaTo.net
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。引数はログファイル（起動時に開く）。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Log.prepare(Path.Combine(Application.StartupPath, "FensaTo.net.log"));
            Application.Run(new MainForm(args));
            Log.close();
        }
    }
}
