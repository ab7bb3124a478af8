/*
 * Turns each GPS status update into a saved .mivalia log and a printed or opened PDF report, and
 * also holds small data types for users, points of interest and coded errors. ViewVisitor.visit
 * stops early in converter mode or when no current RMC leaf exists. Otherwise it switches the
 * process working directory to a folder under TEMP and picks a target file name from the client
 * mode, the MAC-to-user mapping, the registry and save dialogs. It then writes the GPS composite
 * as binary, records the name via outfile.txt, runs fetch.pl through wperl.exe, and hands
 * workfile.pdf to AcroRd32. It puts the previous working directory back on the normal path and
 * before each rethrown failure, and reports those failures as FLException with ERR_PDF_GET_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using TellaVia;
using Log = FensaTo.net.Log;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace LAP_ZallaLix
{
    // 利用者情報を格納するクラス
    public class UserInfo
    {
        public const int ST_INIT = 0;           // 初期状態
        /// <summary>
        /// Status codes stored in m_Status. The five-argument constructor sets ST_INIT. The default
        /// constructor leaves the field at 0, which also equals ST_INIT.
        /// </summary>
        public const int ST_WAIT_TO_DOWNLOAD = 1;
        public const int ST_DOWNLOADING = 2;
        public const int ST_ERASING = 3;
        public const int ST_WAIT_TO_PARGE = 4;


        private string m_UserName;	// 利用者名
        private string m_ComPort;	// comport
        private string m_Email;	// 電子メールアドレス
        private string m_CarType;	// 車種
        private int m_Status;
        /// <summary>
        /// Starts at 1 only for objects made with the default constructor; the five-argument
        /// constructor overwrites it with its loggerId argument.
        /// </summary>
        private long m_LoggerId = 1;
        

        public UserInfo() 
        {
        }
        public UserInfo(string userName, string comPort , string  Email, string carType,long loggerId )
        {
            m_UserName = userName; 
            m_CarType = carType;
            m_ComPort = comPort;
            m_Email = Email;
            m_Status = UserInfo.ST_INIT;
            m_LoggerId = loggerId;
        }   
        public long getLoggerId()
        {
            return m_LoggerId;
        }
        /// <summary>
        /// Takes an int, which is widened into the long field, so ids above int range can only be
        /// set through the constructor.
        /// </summary>
        public void setLoggerId(int id)
        {
            m_LoggerId = id;
        }
        public string getUserName() 
        {
            return m_UserName;
        }
        public string getComPort() 
        {
            return m_ComPort;
        }
        public string getEmail() 
        {
            return m_Email;
        }
        public string getCarType() 
        {
            return m_CarType;
        }
        public void setStatus(int stat)
        {
            m_Status = stat;
        }
        public int getStatus()
        {
            return m_Status;
        }
        public void setComPortName(string str)
        {
            m_ComPort = str;
        }
    }
    /// <summary>
    /// Visitor that saves and reports on the GPS data held in AutoStatusElements. The fields below
    /// live on the instance, so their values carry over from one visit call to the next.
    /// </summary>
    internal class ViewVisitor : ASVisitor
    {
        private bool m_isOutputOk = false;
        /// <summary>
        /// Counts visits whose speed value is above 40. The counter is never reset in this class,
        /// so the count builds up across all visits on this instance.
        /// </summary>
        private int m_overSpdCnt = 0;
        /// <summary>
        /// Base folder for every relative file name used in visit. It always ends with a backslash,
        /// because names such as "macaddress.txt" and "workfile.mivalia" are appended to it
        /// directly.
        /// </summary>
        private string m_basedir = "";
        public ViewVisitor()
        {
            // If TEMP is not set, GetEnvironmentVariable returns null and the concatenation treats
            // it as empty, which gives the relative path "\dp3kiosk\".
            string tempath = System.Environment.GetEnvironmentVariable("TEMP");
            tempath += "\\dp3kiosk\\";
            m_basedir = tempath;
        }
        /// <summary>
        /// Both early exits below come before the working directory is changed, so they need no
        /// restore. With no current RMC leaf, mode 1 is treated as an error (ERR_NO_DATA) and any
        /// other mode returns quietly.
        /// </summary>
        public override void visit(AutoStatusElements elements)
        {
            if (Form1.DebugMode) Log.d("ViewVisitor  visit  into ");
            FLSingleton inst=FLSingleton.getInstance();
            if (inst.getLoggingMode() == FLSingleton.LOGMODE_CONVERTER)
            {
                if (Form1.DebugMode) Log.d("ViewVisitor  visit  LOGMODE_CONVERTER ret ");
                return;
            }

            AsGpsRmcLeaf rmc = elements.m_gpsComposit.getCurrentRmcLeaf();
            if (rmc == null)
            {
                if (Form1.DebugMode) Log.d("ViewVisitor  visit  rmc==null ");

                if (FLSingleton.getInstance().getMode() == 1)                
                    throw new FLException(FLException.ERR_NO_DATA);
                
                if (Form1.DebugMode) Log.d("ViewVisitor  visit  rmc==null return ");
                return;
            }
            string currentPath = "";
            currentPath = System.IO.Directory.GetCurrentDirectory();
            // Relative names used below ("outfile.txt", "fetch.pl", "workfile.mivalia", and test-mode
            // log names) resolve in m_basedir because of this change. Each error path that
            // rethrows puts the previous directory back first.
            System.IO.Directory.SetCurrentDirectory(m_basedir);


            // Two ways to set the output flag: a single reading above 500 sets it at once, while
            // readings above 40 only add to the counter and set it on the 51st such visit. For
            // example, 60 slow-moving visits at a value of 45 set it on visit 51.
            if (rmc.getSpdKmhx10() > 500)
                m_isOutputOk = true;

            if (rmc.getSpdKmhx10() > 40)
            {
                m_overSpdCnt++;
                if (m_overSpdCnt > 50)
                    m_isOutputOk = true;
            }
            FLSingleton flsingleton = FLSingleton.getInstance();
            if (flsingleton.getLoggingMode() == FLSingleton.LOGMODE_CONVERTED)
            {
                if (Form1.DebugMode) Log.d("ViewVisitor  visit  mode:LOGMODE_CONVERTED ");
                if (Form1.DebugMode) Log.d("ViewVisitor  visit  rmc: "+rmc.getDate()+","+rmc.getTimeX10()+","+rmc.getSpdKmhx10());

                // While in converted mode, the first reading below 10 sets the flag and switches
                // the shared singleton to LOGMODE_LIVE. Later visits, and any other code that
                // reads the logging mode, then see live mode.
                if (rmc.getSpdKmhx10() < 10)
                {
                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  m_isOutputOk: true ");
                    m_isOutputOk = true;
                    flsingleton.setLoggingMode(FLSingleton.LOGMODE_LIVE);
                }
                else
                {
                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  m_isOutputOk: false ");
                }

            }


            if (flsingleton.getLoggingMode() == FLSingleton.LOGMODE_CONVERTER)
            {
                m_isOutputOk = false;
            }

            AsGpsRmcLeaf lastRmcLeaf = elements.m_gpsComposit.getLastRmcLeaf();
            ArrayList lastQArray = elements.m_gpsComposit.getLastRmcLeafArray();
            // The save, fetch and print work runs only when the queue of last RMC leaves holds at
            // least two entries and the singleton is not in get-MAC-only mode. With zero or one
            // entry, visit only restores the directory.
            if (lastQArray.Count>1 && !FLSingleton.getIsGetMacOnly())
            {
                AsGpsRmcLeaf firstRmcLeaf = (AsGpsRmcLeaf)lastQArray[0];
                string path = FLSingleton.getInstance().getSaveFolderPath();
                // The folder value read on the line above is replaced with the fixed relative name
                // "Cruise", so the non-empty check that follows always passes.
                path = "Cruise";
                if (path != "")
                {
                    string filename;
                    // A time value of 0 gives a name built from the prefix and the local clock.
                    // Otherwise the name is the previous COM port number, a comma, the prefix and
                    // the time value. For example, port 3, prefix "A" and time 123450 give
                    // Cruise\3,A123450.mivalia.
                    if (rmc.getTimeX10() == 0)
                    {
                        DateTime basetime = DateTime.Parse("1970/1/1 00:00:00");
                        DateTime dt= DateTime.Now;
                        filename = path + "\\" + flsingleton.getFileNamePrefix() + dt.ToString("HH時mm分ss秒") + ".mivalia";
                    }
                    else
                        filename = path + "\\" + flsingleton.getPrevComPortNo() + "," + flsingleton.getFileNamePrefix() + rmc.getTimeX10().ToString() + ".mivalia";
                    if (FLSingleton.getIsClient())
                    {
                        if (Form1.DebugMode) Log.d("ViewVisitor  visit  getIsClient true ");
                        if (FLSingleton.getIsAnalyzerClient())
                        {
                            if (Form1.DebugMode) Log.d("ViewVisitor  visit  getIsAnalyzerClient true ");

                            string userDef;
                            // Analyzer clients always save under Documents\mivalia_logfiles, named by
                            // local time to the second. CreateDirectory does nothing if the folder
                            // already exists.
                            userDef = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                            userDef = userDef + "\\mivalia_logfiles\\";
                            Directory.CreateDirectory(userDef);
                            DateTime basetime = DateTime.Now;
                            userDef = userDef + basetime.ToString("yyyyMMdd-HHmmss") + ".mivalia";
                            filename = userDef;
                        }
                        else
                        {
                            if (Form1.DebugMode) Log.d("ViewVisitor  visit  getIsAnalyzerClient false ");


                            // Both files must exist in the base folder for the MAC lookup to run.
                            // If either one is missing, userDef stays empty and the registry mode
                            // alone decides what happens next.
                            FileInfo maips = new FileInfo(m_basedir + "macaddress.txt");
                            FileInfo user = new FileInfo(m_basedir + "mactouser.csv");

                            string userDef = "";
                            if (maips.Exists && user.Exists)
                            {
                                if (Form1.DebugMode) Log.d("ViewVisitor  visit  Exists Exists ");
                                StreamReader sr1 = new StreamReader(maips.FullName);
                                string strMacAddress = "";
                                // Takes the first line longer than two characters as the MAC
                                // address. If no such line exists, the variable keeps the last
                                // line read, or stays empty for an empty file.
                                while (!sr1.EndOfStream)
                                {
                                    strMacAddress = sr1.ReadLine();
                                    if (strMacAddress.Length > 2)
                                        break;
                                }
                                sr1.Close();
                                // The mapping file is read with code page 932. Each line is split
                                // on commas, and the first line whose first column matches the MAC
                                // and that has at least two columns is used.
                                StreamReader sr2 = new StreamReader(user.FullName, System.Text.Encoding.GetEncoding(932));
                                if (Form1.DebugMode) Log.d("ViewVisitor  visit  StreamReader ");

                                while (!sr2.EndOfStream)
                                {
                                    string st2 = sr2.ReadLine();
                                    string[] values = st2.Split(',');
                                    if (values.Length < 1)
                                        return;
                                    if (values.Length > 1 && values[0].CompareTo(strMacAddress) == 0)
                                    {
                                        DateTime dt = DateTime.Now;
                                        try
                                        {

                                            // CreateSubKey opens the key under HKEY_CURRENT_USER,
                                            // creating it if it is missing. If tempdir is absent,
                                            // userDef stays empty and the path below starts with a
                                            // backslash. Any exception falls back to "c:".
                                            Microsoft.Win32.RegistryKey target = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\FensaToDotNet\\Analyzer");
                                            object o = target.GetValue("tempdir");
                                            if (o != null)
                                            {
                                                userDef = (string)o;
                                            }

                                            target.Close();
                                        }
                                        catch (System.Exception)
                                        {
                                            userDef = "c:";
                                        }
                                        string userFilePath;
                                        // A two-column line "mac,name" gives
                                        // tempdir\mac\name-HHmmss.mivalia, for example
                                        // name-153045.mivalia. With three or more columns the MAC
                                        // subfolder is left out.
                                        if (values.Length <= 2)
                                            userFilePath = userDef + "\\" + values[0] + "\\" + values[1] + "-" + dt.ToString("HHmmss")+ ".mivalia";
                                        else
                                            userFilePath = userDef + "\\" + values[1] + "-" + dt.ToString("HHmmss") + ".mivalia";
                                        userDef = userFilePath;

                                        
                                        break;
                                    }
                                }
                                sr2.Close();
                            }
                            if (Form1.DebugMode) Log.d("ViewVisitor  visit  regkey2 ");

                            // The analyzer mode is read from the same key and defaults to 0 when
                            // the value is absent. The value must be stored as a DWORD for the
                            // cast to int to succeed.
                            Microsoft.Win32.RegistryKey target2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\FensaToDotNet\\Analyzer");
                            int analyzerMode = 0;
                            object o2 = target2.GetValue("mode");
                            if (o2 != null)
                            {
                                analyzerMode = (int)o2;
                            }
                            if (Form1.DebugMode) Log.d("ViewVisitor  visit  regkey2 Close ");

                            target2.Close();

                            // This chooses among four cases. With no mapped path and mode 0, the
                            // user is asked or a test name is used. With no mapped path and
                            // another mode, the method stops with a message. With a mapped path
                            // and mode 0, the dialog is offered pre-filled. With a mapped path and
                            // another mode, the mapped path is used as it stands.
                            if (userDef.CompareTo("")==0)
                            {

                                if (Form1.DebugMode) Log.d("ViewVisitor  visit  strUserDefMacName == empty ");
                                if (analyzerMode == 0)
                                {
                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  analyzerMode == 0 ");
                                    // When the serial form exists and has log files turned off,
                                    // the visit ends here and nothing is saved.
                                    if (Form1.dlSerialForm != null && (!Form1.dlSerialForm.isLogfileEnalbe()))
                                    {
                                        if (Form1.DebugMode) Log.d("ViewVisitor  visit  dlSerialForm!=null,  isLogfileEnalbe false ");
                                        return;
                                    }
                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  SaveFileDialog ");

                                    if (!Form1.isTest)
                                    {
                                        SaveFileDialog sfdialog = new SaveFileDialog();
                                        sfdialog.Title = " 走行ログの保存";
                                        sfdialog.Filter = "走行ログ(*.mivalia)|*.mivalia;";
                                        // The dialog is shown again until the user confirms with
                                        // OK; cancelling only brings it back.
                                        do
                                        {
                                        }while(sfdialog.ShowDialog() != DialogResult.OK);
                                        filename = sfdialog.FileName;
                                    }
                                    else
                                    {
                                        DateTime dt= DateTime.Now;                                            
                                        // The test-mode name is relative to the base folder, for
                                        // example "15:30:45" becomes 15_30_45.mivalia. The time format
                                        // follows the current culture.
                                        filename = dt.ToLongTimeString().Replace(":","_");
                                        filename += ".mivalia";
                                    }

                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  FileName " + filename);
                                }
                                else
                                {
                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  show not regist msg ");
                                    MessageBox.Show("未登録のため処理を継続できません。");
                                    return;
                                }
                            }
                            else
                            {
                                if (Form1.DebugMode) Log.d("ViewVisitor  visit  strUserDefMacName != empty ");
                                // Same log-file check and dialog as the unmapped case, except that
                                // the mapped path is offered as the starting file name.
                                if (analyzerMode == 0)
                                {
                                    if (Form1.dlSerialForm != null && (!Form1.dlSerialForm.isLogfileEnalbe()))
                                    {
                                        if (Form1.DebugMode) Log.d("ViewVisitor  visit  dlSerialForm!=null,  isLogfileEnalbe false ");
                                        return;
                                    }
                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  SaveFileDialog ");

                                    SaveFileDialog sfdialog = new SaveFileDialog();
                                    sfdialog.Title = " 走行ログの保存";
                                    sfdialog.Filter = "走行ログ(*.mivalia)|*.mivalia;";
                                    sfdialog.FileName = userDef;
                                    do
                                    {
                                    }while( sfdialog.ShowDialog() != DialogResult.OK);

                                    filename = sfdialog.FileName;
                                    if (Form1.DebugMode) Log.d("ViewVisitor  visit  filename " + filename);
                                }
                                else
                                {
                                    // The mapped path is used without asking. Creating its parent
                                    // folder first lets the FileStream below open the file even
                                    // when the MAC or tempdir folder does not exist yet.
                                    filename = userDef;
                                    FileInfo fil= new FileInfo(userDef);
                                    fil.Directory.Create();
                                }

                            }
                        }

                    }
                    else
                    {
                        // Non-client runs always write workfile.mivalia in the base folder.
                        filename = m_basedir + "workfile.mivalia";
                    }
                    FileInfo exfile = new FileInfo(filename);
                    // An existing target is never overwritten. The log goes to workfile.escape.mivalia
                    // instead, and this also applies when workfile.mivalia itself is left from an
                    // earlier run.
                    if (exfile.Exists)
                    {
                        filename = m_basedir + "workfile.escape.mivalia";
                    }
                    // These are filled by getCenterPoint on the composite before the binary is
                    // written.
                    int x128 = 0, y128 = 0;

                    elements.m_gpsComposit.getCenterPoint(ref x128, ref y128);
                    BinaryWriter bw;

                    try
                    {
                        // FileMode.Create replaces an existing file. Because of the check above,
                        // this only happens to workfile.escape.mivalia, which is not itself
                        // checked and so is replaced on every fallback.
                        FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                        bw = new BinaryWriter(fs);
                        elements.m_gpsComposit.ToDp3Binary(bw);

                        bw.Close();

                    }
                    catch (Exception ex)
                    {

                        // Every failure handler in this method appends the time, the exception
                        // text and a blank line to dp3debug.txt on the desktop in code page 932.
                        // It then restores the working directory and throws ERR_PDF_GET_ERROR,
                        // which does not carry the original exception.
                        string filename2;
                        filename2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        filename2 += "\\dp3debug.txt";
                        StreamWriter sw = new StreamWriter(filename2, true, System.Text.Encoding.GetEncoding(932));
                        DateTime dt=DateTime.Now;
                        sw.WriteLine(dt.ToString());
                        sw.WriteLine(ex.ToString());
                        sw.WriteLine(" ");
                        sw.Close();
                        System.IO.Directory.SetCurrentDirectory(currentPath);
                        throw new FLException(FLException.ERR_PDF_GET_ERROR);
                    }

                    try
                    {
                        // outfile.txt is relative, so it resolves in the base folder. It receives
                        // the name the log was actually written to, including the escape name when
                        // that fallback was taken.
                        FLSingleton.AppendToFile("outfile.txt", filename);
                                            
                    }
                    catch (Exception ex)
                    {   

                        // Same logging, restore and rethrow as for a failed binary write.
                        string filename2;
                        filename2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        filename2 += "\\dp3debug.txt";
                        StreamWriter sw = new StreamWriter(filename2, true, System.Text.Encoding.GetEncoding(932));
                        DateTime dt=DateTime.Now;
                        sw.WriteLine(dt.ToString());
                        sw.WriteLine(ex.ToString());
                        sw.WriteLine(" ");
                        sw.Close();
                        System.IO.Directory.SetCurrentDirectory(currentPath);
                        throw new FLException(FLException.ERR_PDF_GET_ERROR);
                    }

                    //PDFを取得する

                    try
                    {

                        // The report is always fetched for workfile.mivalia, wherever the log was
                        // saved above. The PDF lookup below therefore always looks for
                        // workfile.pdf in the base folder.
                        filename = "workfile.mivalia";
                        // isBestBest chooses the argument passed to fetch.pl: true passes 0 and
                        // false passes 1. WaitForExit makes sure the script has finished before
                        // the PDF is looked for below.
                        if (FLSingleton.getInstance().isBestBest())
                        {
                            Process p2;
                            p2 = System.Diagnostics.Process.Start("wperl.exe", " fetch.pl 0 ");
                            p2.WaitForExit();
                        }
                        else
                        {
                            Process p2;
                            p2 = System.Diagnostics.Process.Start("wperl.exe", " fetch.pl 1 ");
                            p2.WaitForExit();
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        //なにもしないということにしておこう。ノーメッセージで
                    }
                    catch (Exception ex)
                    {

                        // A Win32Exception, for example when wperl.exe cannot be started, was
                        // already swallowed above, so processing goes on to the PDF step. Any
                        // other exception ends here with the usual log and rethrow.
                        string filename2;
                        filename2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        filename2 += "\\dp3debug.txt";
                        StreamWriter sw = new StreamWriter(filename2, true, System.Text.Encoding.GetEncoding(932));
                        DateTime dt=DateTime.Now;
                        sw.WriteLine(dt.ToString());
                        sw.WriteLine(ex.ToString());
                        sw.WriteLine(" ");
                        sw.Close();
                        System.IO.Directory.SetCurrentDirectory(currentPath);
                        throw new FLException(FLException.ERR_PDF_GET_ERROR);
                    }


                    try
                    {

                        // The extension is cut off by its length, which includes the dot:
                        // ".mivalia" has 8 characters, so "workfile.mivalia" loses 8 and becomes
                        // "workfile".
                        FileInfo f2 = new FileInfo(filename);
                        // This strips the extension: "workfile.mivalia" becomes "workfile", then
                        // "workfile.pdf".
                        int x = f2.Extension.Length;
                        filename = filename.Remove(filename.Length - x);
                        string pdffilename = filename + ".pdf";

                        FileInfo pdfinfo = new FileInfo(pdffilename);
                        // Every running AcroRd32 process is killed, and each kill is waited for,
                        // before the new PDF is opened. This also closes documents opened by other
                        // means.
                        Process[] ps = System.Diagnostics.Process.GetProcessesByName("AcroRd32");
                        foreach (Process tp3 in ps)
                        {
                            tp3.Kill();
                            tp3.WaitForExit();
                        }
                        // A missing PDF is not an error. The method then just restores the
                        // directory and returns.
                        if (pdfinfo.Exists)
                        {

                            if (FLSingleton.getInstance().isAutomode()) 
                            {
                                string strPrintName = FLSingleton.getInstance().getPrinterName();
                                // A null printer name becomes empty, and double quotes are removed
                                // so the name cannot end the quoted argument it is placed in.
                                strPrintName = (strPrintName ?? "").Replace("\"", "");
                                System.Diagnostics.Process.Start("AcroRd32.exe", " /h /t \"" + pdfinfo.FullName + "\"  \"" + strPrintName + "\" ");
                            }
                            else
                            {
                                // Without automode no printer name is passed; a different set of
                                // switches is used with the PDF path alone.
                                System.Diagnostics.Process.Start("AcroRd32.exe", " /s /o /p \"" + pdfinfo.FullName + "\" ");
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // Same logging, restore and rethrow as the other handlers, covering both
                        // the process kill and the AcroRd32 start.
                        string filename2;
                        filename2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        filename2 += "\\dp3debug.txt";
                        StreamWriter sw = new StreamWriter(filename2, true, System.Text.Encoding.GetEncoding(932));
                        DateTime dt=DateTime.Now;
                        sw.WriteLine(dt.ToString());
                        sw.WriteLine(ex.ToString());
                        sw.WriteLine(" ");
                        sw.Close();
                        System.IO.Directory.SetCurrentDirectory(currentPath);
                        throw new FLException(FLException.ERR_PDF_GET_ERROR);
                    }
                    
                }
            }
            // Restore on the normal path, so the caller sees the same working directory it had
            // before visit.
            System.IO.Directory.SetCurrentDirectory(currentPath);
        }
    }
    /// <summary>
    /// Point of interest kept in units of 1/128 arcsecond, with a radius that decides whether a
    /// position counts as inside.
    /// </summary>
    public class POI
    {
        private int m_lonX128;
        private int m_latY128;
        private int m_enableLenght;
        private string m_name="";
        private string m_id="";

        public POI()
        {
        }
        public POI(double lonxDeg, double latyDeg, int elen,string name,string id)
        {
            // Degrees are scaled by 128 × 3600 = 460800 and truncated toward zero. For example,
            // 135.5 degrees becomes 62438400. The int range limits inputs to about ±4660 degrees,
            // which covers all valid coordinates.
            m_lonX128 = (int)(lonxDeg*128.0*3600);
            m_latY128 = (int)(latyDeg*128.0*3600);
            m_name = name;
            m_enableLenght = elen;
            m_id = id;
        }

        /// <summary>
        /// Returns true only when the length from FLSingleton.getLineLength128 is strictly smaller
        /// than the stored radius, so a point at exactly that length counts as outside. A radius of
        /// 0 or less never matches.
        /// </summary>
        public bool isInArea(int lonx128, int laty128)
        {
            //pixcel
            double len = FLSingleton.getLineLength128(lonx128,laty128,m_lonX128,m_latY128);
            if (m_enableLenght > len)
                return true;
            return false;
        }
        public int getLonX128()
        {
            return m_lonX128;
        }
        public int getLatY128()
        {
            return m_latY128;
        }
        public string getName()
        {
            return m_name;
        }
        public string getId()
        {
            return m_id;
        }
        public int getEnableLen()
        {
            return m_enableLenght;
        }
        public void setLonX128(int lon)
        {
            m_lonX128 = lon;
        }
        public void setLatY128(int lat)
        {
            m_latY128 = lat;
        }
        public void setName(string nm)
        {
            m_name = nm;
        }
        public void setEnableLen(int len)
        {
            m_enableLenght = len;
        }

    }

    /// <summary>
    /// Exception that carries an integer code in place of a message. In visit, ERR_NO_DATA means no
    /// current RMC leaf in mode 1, and ERR_PDF_GET_ERROR covers every failure while saving,
    /// fetching or printing.
    /// </summary>
    public class FLException : Exception
    {
        public const int ERR_NO_CODE = 0;
        public const int ERR_NO_DATA = 1;
        public const int ERR_UP_ERROR = 2;
        public const int ERR_PDF_GET_ERROR = 3;

        private int m_code;
        /// <summary>
        /// The base constructor runs with no message, so Message holds the default exception text;
        /// callers must read the code through getErrorCode.
        /// </summary>
        public FLException(int code)
        {
            setErrorCode(code);
        }
        public void setErrorCode(int code)
        {
            m_code = code;
        }
        public int getErrorCode()
        {
            return m_code;
        }


    }
}
