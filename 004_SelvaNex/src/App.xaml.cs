using System;
using System.Windows;

namespace SelvaNex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public enum Mode { NOOP, LOAD, INIT }
        public enum Protect { LOCK, UNLOCK }

        /// <summary>
        /// "load" or "init" on the command line starts that operation at once.
        /// </summary>
        public static Mode mode = Mode.NOOP;
        /// <summary>
        /// The licence check is always on.
        /// </summary>
        public static Protect protect = Protect.LOCK;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            foreach (var arg in e.Args)
            {
                switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "load":
                        mode = Mode.LOAD;
                        break;
                    case "init":
                        mode = Mode.INIT;
                        break;
                }
            }
            new MainWindow().Show();
        }
    }
}
