/*
 * Checks an activation count once, then converts and corrects one input file. doOperation points
 * the process's current directory at the newest numbered data folder from getLatestVerDirName and
 * passes matching paths to doConvert. doConvert copies the input into a fresh .dp3x file and runs
 * the analyzer's stop-and-go split on it. Failures go to the file log and are rethrown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using jp.mivalia.qualator.gpsutils;
using jp.mivalia.dp3x;
using java.io;
using File = java.io.File;

namespace LAP_Correct
{
    class Form1Controller
    {
        bool isSpecS = false;

        /// <summary>
        /// Anchored and case-insensitive; the greedy group keeps everything before the trailing
        /// extension, so the path minus that extension becomes the base name.
        /// </summary>
        Regex ptnFileNoExt = new Regex(@"^(.*)\.mivalia$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public Form1Controller()
        {
            // Checked only here, so isSpecS stays fixed for the life of this instance.
            if (LicenseSingleton.getInstance().getActivatedNumber() >= 100)
            {
                isSpecS = true;
                Log.u("LAP+Correctがご利用可能です。");
            }
            else
            {
                Log.u("LAP+Correctがご利用いただけません。");
                Log.u("有料版LAP+ユーザの方はLAP+View.netを起動し認証情報を更新して下さい。");
            }
        }

        public void doOperation(string filepath)
        {
            if (!isSpecS)
            {
                Log.u("LAP+Correctがご利用いただけません。");
                Log.u("有料版LAP+ユーザの方はLAP+View.netを起動し認証情報を更新して下さい。");
                return;
            }

            double dirVer = 0;

            // Process-wide and still in effect after this call, so relative paths opened later
            // resolve against the chosen data folder.
            Environment.CurrentDirectory = getLatestVerDirName("dat", ref dirVer);

            // Case-sensitive substring test anywhere in the path, unlike the anchored
            // case-insensitive regex; other paths are skipped silently.
            if (filepath.Contains(".mivalia"))
            {
                var file = new File(filepath);
                Log.u("変換中:" + file.getName());
                doConvert(file);
                Log.u(" 完了\n");
            }
        }

        public void doConvert(File file)
        {
            try
            {
                var m1 = ptnFileNoExt.Match(file.getAbsolutePath());
                // Without a match, no copy is made and the analyzer opens the given file as it is.
                if (m1.Success)
                {
                    String baseName = m1.Groups[1].Value;

                    //拡張子をdp3xに変更して保存
                    Log.u("作業用フォーマットへ変換しています。");
                    int counter = 0;
                    var newpath = baseName + ".dp3x";
                    // Takes the first free name so no existing file is overwritten: with run.dp3x
                    // and run(1).dp3x present, the copy becomes run(2).dp3x.
                    while (new FileInfo(newpath).Exists)
                    {
                        counter++;
                        newpath = baseName + "(" + counter + ").dp3x";
                    }
                    File saveFile = new File(newpath);
                    Dp3xManager.convertDp3ToDp3x(file.getAbsolutePath(), saveFile.getAbsolutePath());
                    file = saveFile;
                }

                Log.u("ファイルを展開しています。");

                LaplaceAnalyzer la = new LaplaceAnalyzer(file.getAbsolutePath());
                la.setIsColor(true);

                Log.u("補正処理を行っています。");
                la.splitDp3ByStopAndGo(20, 20);

                Log.u("補正処理が完了しました。");
            }
            catch (Exception ex)
            {
                Log.d(ex.ToString());
                // Bare throw keeps the original stack trace.
                throw;
            }
        }

        public string getLatestVerDirName(string name, ref double ver)
        {
            string dataPath = getDownloadContentsBaseDir() + name;

            dataPath = dataPath.TrimEnd('\\') + "\\";

            // Starting at 1 means only folder names that parse above 1 qualify: among 1, 1.5 and
            // 2.0 the result is the 2.0 folder, with ver 2.
            double maxVer = 1;
            string latestDir = "";

            DirectoryInfo di = new DirectoryInfo(dataPath);
            if (di.Exists)
            {
                foreach (DirectoryInfo d in di.GetDirectories())
                {
                    string[] strSeparator = d.FullName.Split('\\');
                    if (strSeparator.Length > 0)
                    {
                        string dirname = strSeparator[strSeparator.Length - 1];
                        double dirVer = 0;
                        try
                        {
                            // Non-numeric names throw, leave dirVer at 0 and are skipped; parsing
                            // follows the current culture.
                            dirVer = double.Parse(dirname);
                        }
                        catch (Exception ex){
                            ex.ToString();
                        }
                        if (dirVer > maxVer)
                        {
                            maxVer = dirVer;
                            latestDir = d.FullName;
                        }
                    }
                }
            }

            ver = maxVer;
            // With no qualifying folder, ver reports 1 and the folder beside the entry executable
            // is used; both branches end in a backslash.
            if (latestDir.Length == 0)
            {
                //この実行ファイルが置いてあるフォルダを絶対パスで取得する
                var exeAssem = System.Reflection.Assembly.GetEntryAssembly();
                var exePath = System.IO.Path.GetDirectoryName(exeAssem.Location);
                return exePath + @"\" + name + @"\";
            }
            else
            {
                return latestDir + "\\";
            }
        }

        public static string getDownloadContentsBaseDir()
        {
            // If TEMP is unset, the null concatenates as empty, leaving a root-relative path.
            return System.Environment.GetEnvironmentVariable("TEMP") + @"\mivalia\fensato\";
        }
    }
}
