/*
 * Reads logged data from a serially attached logger, or erases it, after checking the logger
 * against a list of licensed identifiers, and saves what was read. The constructor starts a
 * background licence refresh and a systeminfo capture, and loads the password-protected mac.dat
 * archive into dictMacToType. If App.mode asks for it, the constructor also starts a load or init
 * run right away. Both runs work the same way: find FTDI COM ports, build the identifier list with
 * loadZip, run the logger operation on a background task that shares vmStatus, and retry once
 * after updateLocalMacInfo refreshes mac.dat when the licence is missing. A continuation then
 * shows a save dialog, enables the debug-info button or closes the window, reaching the UI thread
 * through Dispatcher-checked Delegate* methods.
 */
using QuavoZa;
using QuavoZa.Serial;
using QuavoZa.Serial.TsiLogger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using FTD2XX_NET;
using Ionic.Zip;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Net;
using SerialPortViaWin32API;
using LAP_ZallaLix;

namespace SelvaNex
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, ISerialPortProvider 
    {
        /// <summary>
        /// AppendToFile writes this name under both the application-data and TEMP dp3kiosk folders.
        /// Each load run deletes only the application-data copy first.
        /// </summary>
        static private string OUTFILE_TXT = "outfile.txt";
        /// <summary>
        /// Entry name inside mac.dat. loadZip accepts any entry whose name contains this text,
        /// while loadLocalMacInfo requires an exact match.
        /// </summary>
        private const string MAC_FILE = "mac.csv";
        /// <summary>
        /// One password serves both the mac.dat archive and the debug.dat export, so reading and
        /// writing mac.dat must use the same value.
        /// </summary>
        private const string ZIP_P = "ZIP_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Shared state, bound as DataContext, that the background tasks write and the
        /// continuations read to choose the next step.
        /// </summary>
        VmConnectStatus vmStatus;
        /// <summary>
        /// Filled line by line by the background systeminfo.exe process. A debug export taken
        /// before that process ends holds partial text.
        /// </summary>
        private string systemInfo = "";
        /// <summary>
        /// Holds the most recent logger run. Each button click replaces it.
        /// </summary>
        private Task task;
        /// <summary>
        /// Maps an identifier to its numeric type. loadLocalMacInfo rebuilds it from mac.dat,
        /// updateLocalMacInfo merges web results into it, and then the whole map is written back to
        /// the file.
        /// </summary>
        private Dictionary<string, int> dictMacToType;
        /// <summary>
        /// Started by the load click and stopped in DelegateSaveDialog once the binary is built.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Base query for the licence list. updateLocalMacInfo appends the method and the stored
        /// utimesec.
        /// </summary>
        private string mac_url = "https://licence-server.example/lapauth/?mode=cpn";


        /// <summary>
        /// Remote licence source. The constructor refreshes it asynchronously, and loadZip appends
        /// its list to the identifiers read from mac.dat.
        /// </summary>
        GoogleSheetLicence gglSheet = new GoogleSheetLicence();

        public MainWindow()
        {
            InitializeComponent();
            // Fire and forget: the window keeps starting while the refresh runs on the thread
            // pool.
            updateLicenceViaGoogleSheet();
            vmStatus = new VmConnectStatus();
            DataContext = vmStatus;

            // Adds the executing assembly's product version to the window title, which also
            // reaches the debug export as AppInfo.
            string fliename = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string fversion = System.Diagnostics.FileVersionInfo.GetVersionInfo(fliename).ProductVersion.ToString();
            Title = Title + " " + fversion;

        
            // Captures systeminfo output without blocking startup. Any exception is swallowed,
            // leaving systemInfo empty.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ProcessStartInfo pi = new ProcessStartInfo();
                    // ComSpec names the command interpreter. "/C" makes it run systeminfo.exe and
                    // then exit.
                    pi.FileName = Environment.GetEnvironmentVariable("ComSpec");
                    pi.UseShellExecute = false;
                    pi.RedirectStandardInput = true;
                    pi.RedirectStandardOutput = true;
                    pi.RedirectStandardError = true;
                    pi.CreateNoWindow = true;

                    using (Process proc = new Process())
                    {
                        string cmd = "/C systeminfo.exe ";
                        pi.Arguments = cmd;
                        proc.StartInfo = pi;

                        // Runs on a pool thread for each output line. The final null Data at end
                        // of stream appends one empty line.
                        proc.OutputDataReceived += (s, e) =>
                        {
                            systemInfo += e.Data + System.Environment.NewLine;
                        };
                        proc.Start();
                        proc.BeginOutputReadLine();
                        // Waits for the process to exit before the using block disposes it.
                        proc.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }

            });


            // If mac.dat is unreadable, it is deleted and loaded again. The second attempt copies
            // mac.dat from the working directory if one is present, or resets utimesec and
            // returns. The message box appears only when that second attempt also throws.
            try
            {
                loadLocalMacInfo();

            }
            catch (Exception)
            {
                if (File.Exists(LOCAL_MAC_INFO_FILE))
                {
                    File.Delete(LOCAL_MAC_INFO_FILE);
                    try
                    {
                        loadLocalMacInfo();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("認証用ファイルが破損しているか見つかりません。");
                    }
                }
            }
            // A null sender marks an automatic run. The load run then closes the window after
            // success instead of enabling the debug button.
            switch (App.mode)
            {
                case App.Mode.LOAD:
                    button_LoadFromLoggerClick(null, null);
                    break;
                case App.Mode.INIT:
                    button1_InitLoggerClick(null, null);
                    break;
            }
        }

        /// <summary>
        /// Sends the stored message pack, or null when none is stored, to gglSheet. It then stores
        /// and saves whatever pack gglSheet returns, all on a pool thread that nothing awaits.
        /// </summary>
        private void updateLicenceViaGoogleSheet()
        {
       
            Task.Run(async () =>
            {
                string dongleLic = Properties.Settings.Default.msgpack;
                if ((dongleLic != null) && (dongleLic.Length > 0))
                {
                    await gglSheet.updateLicenceViaGoogleSheet(dongleLic);
                }
                else
                {
                    await gglSheet.updateLicenceViaGoogleSheet(null);
                }
                Properties.Settings.Default.msgpack = gglSheet.getMessagePack();
                Properties.Settings.Default.Save();
                bool checkok = gglSheet.isOk("GL770M321122");
            }
            );
        }
        /// <summary>
        /// True when this application's own setting is on. Otherwise the result comes from the
        /// LAP_ZallaLix user.config, and is false when that file cannot be found.
        /// </summary>
        private bool check747ProSEnable()
        {
            if (Properties.Settings.Default.is747prosEnable == true)
            {
                return true;
            }
            else
            {
                string xmlFile = getLapZallaLixConfigPath();
                if (xmlFile != null)
                {
                    return _check747ProSEnable(xmlFile);
                }
                else
                {
                    return false;
                }               
            }
        }
        private string getLapZallaLixConfigPath()
        {
            string userPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\LAP_ZallaLix";
            if (Directory.Exists(userPath) == false)
            {
                return null;
            }
            var userPasthArray = Directory.GetDirectories(userPath);
            foreach (var item in userPasthArray)
            {          
                var xmlu = item + @"\1.0.0.0\user.config";
                if (File.Exists(xmlu))
                {
                    return xmlu;
                }
            }
            return null;


        }
        /// <summary>
        /// Finds the setting element whose name attribute is "is747prosEnable" and compares its
        /// text with "True", case-sensitively. For example, &lt;setting
        /// name="is747prosEnable"&gt;&lt;value&gt;True&lt;/value&gt;&lt;/setting&gt; gives true.
        /// Unreadable XML, or a setting without a name attribute, throws, and the catch returns
        /// false.
        /// </summary>
        private static bool _check747ProSEnable(string xmlFile)
        {
            bool retVal = false;
            try
            {
                var c = XDocument.Load(xmlFile);
                var config = c.Element("configuration");
                var lapsection = c.Elements("configuration")
                    .Elements("userSettings")
                    .Elements("LAP_ZallaLix.Properties.Settings")
                    .Elements("setting")
                    .Where(n => n.Attribute("name").Value.Equals("is747prosEnable"));
                string enableVal = lapsection
                    .Select(n => n.Value)
                    .FirstOrDefault();
                if ((enableVal != null) && (enableVal.CompareTo("True") == 0))
                {
                    retVal = true;
                }
            }
            catch (Exception) { }
            return retVal;
        }
        /// <summary>
        /// Writes one password-protected zip with four entries: the serialized status, the response
        /// queue, the debug queue and a text summary. prepareSirializ runs before the serialization
        /// and disposerSirializ after Save, so an exception in between skips the disposer call.
        /// </summary>
        void serializeDebugInfo(VmConnectStatus vmStatus, string path)
        {
            vmStatus.prepareSirializ();
            using (var zip = new ZipFile())
            {
                zip.Password = ZIP_P;
                byte[] rvbyte;
                using (MemoryStream fs = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VmConnectStatus));
                    using (StreamWriter streamWriter = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        serializer.Serialize(streamWriter, vmStatus);
                        fs.Flush();
                        fs.Seek(0, System.IO.SeekOrigin.Begin);
                        // ToArray copies the whole buffer whatever the stream position, so each
                        // entry receives the complete serialized bytes.
                        rvbyte = fs.ToArray();
                        zip.AddEntry("log_vmStatus.xml", rvbyte);
                    }

                }


                using (MemoryStream fs = new MemoryStream())
                {
                    // The response queue is serialized on its own as a string array, in entry
                    // log_res.xml.
                    XmlSerializer serializer = new XmlSerializer(typeof(string[]));
                    using (StreamWriter streamWriter = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        serializer.Serialize(streamWriter, vmStatus._resQueue);
                        fs.Flush();
                        fs.Seek(0, System.IO.SeekOrigin.Begin);
                        rvbyte = fs.ToArray();
                        zip.AddEntry("log_res.xml", rvbyte);
                    }
                }
                //debug.xml
                using (MemoryStream fs = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(string[]));
                    using (StreamWriter streamWriter = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        serializer.Serialize(streamWriter, vmStatus._debugQueue);
                        fs.Flush();
                        fs.Seek(0, System.IO.SeekOrigin.Begin);
                        rvbyte = fs.ToArray();
                        zip.AddEntry("log_debug.xml", rvbyte);
                    }
                }

                // infomation
                using (MemoryStream fs = new MemoryStream())
                {
                    // The plain-text summary: title with version, OS version, service pack and the
                    // captured systeminfo text.
                    using (StreamWriter streamWriter = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        streamWriter.WriteLine("AppInfo: " + Title);
                        OperatingSystem osInfo = System.Environment.OSVersion;
                        streamWriter.WriteLine("OS: " + osInfo.ToString());
                        streamWriter.WriteLine("service pack: " + osInfo.ServicePack);
                        streamWriter.WriteLine("--SystemInfo--");
                        streamWriter.WriteLine(systemInfo);
                        // This Flush matters: without it, buffered text would be missing from
                        // ToArray.
                        streamWriter.Flush();
                        fs.Seek(0, System.IO.SeekOrigin.Begin);
                        rvbyte = fs.ToArray();
                        zip.AddEntry("log_viewInfo.txt", rvbyte);
                    }
                }
                // Saves the archive at path, replacing any existing file there.
                zip.Save(path);
            }
            vmStatus.disposerSirializ();
        }
        /// <summary>
        /// Called from the load continuation on a pool thread, and re-invokes itself on the UI
        /// thread with Dispatcher.Invoke, which waits for the dialog to finish. On the UI thread it
        /// builds the dp3 binary, asks for a path, and saves either that binary or the TSI binary.
        /// </summary>
        public void DelegateSaveDialog(QuavoZa.Serial.TsiLogger.VmConnectStatus stat)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                saveDialogReceptor recept = new saveDialogReceptor(DelegateSaveDialog);
                this.Dispatcher.Invoke(recept, vmStatus);
            }
            else
            {
                LoggerPortMgr mgr = new LoggerPortMgr(typeof(WinSerialPort), this);

                byte[] logData = null;
                string path = null;
                logData = mgr.saveDp3Binary(stat);
                // Stops timing as soon as the binary has been built, before the user spends time
                // in the dialog.
                if (sw != null)
                {
                    sw.Stop();
                }

                if (logData != null)
                {

                    path = saveLogDialog();
                    // Cancelling the dialog saves nothing. A chosen path is logged by
                    // saveLogDialog even if saving later fails.
                    if (path == null) return;
                    // The mivalia result decides whether a dialog is shown at all. A path ending in
                    // .bin (any case) replaces it with the TSI binary before saving.
                    Regex reg = new Regex("\\.bin$", RegexOptions.IgnoreCase);
                    if (reg.IsMatch(path))
                    {
                        logData = mgr.saveTsiBinary(stat);
                    }
                    Platform.saveBin(path, logData);
                }

            }
        }
        /// <summary>
        /// The signature must match DelegateSaveDialog so that Dispatcher.Invoke can pass the
        /// status object through.
        /// </summary>
        delegate void saveDialogReceptor(QuavoZa.Serial.TsiLogger.VmConnectStatus stat);

        /// <summary>
        /// Enables or disables button2, the debug-info export, from any thread by re-invoking
        /// itself on the UI thread.
        /// </summary>
        public void DelegateDebugInfoBtn(bool isEnable)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                debugInfoBtnRecetrot recept = new debugInfoBtnRecetrot(DelegateDebugInfoBtn);
                this.Dispatcher.Invoke(recept, isEnable);
            }
            else
            {
                button2.IsEnabled = isEnable;
            }
        }
        delegate void debugInfoBtnRecetrot(bool isEnable);

        private delegate void delegateVoid();
        /// <summary>
        /// Runs on the UI thread. It first shows a firmware notice when the logger version contains
        /// "1.02". An ERROR state keeps the window open. ERROR_NO_LICENSE shows the 747PROs
        /// registration form or the state's Japanese text. Every other state, including the
        /// no-licence case, then closes the window.
        /// </summary>
        private void DelegateClose()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                delegateVoid recept = DelegateClose;
                this.Dispatcher.Invoke(recept, new object[] { });
            }
            else
            {
                if ((vmStatus.loggerGL770_Version.Length > 0) && vmStatus.loggerGL770_Version.Contains("1.02"))
                {
                    var result = MessageBox.Show("こちらのロガーはファームウェアを更新して頂く必要がございます。OKを押して頂くことで詳細ページが表示されます。", "ファームウェア更新のご案内", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // Opens the guidance page through the shell's default handler for the URL.
                        Process.Start("http://blog.example/?p=3207");
                    }
                }
                switch (vmStatus.opType)
                {
                    case VmConnectStatus.OperationState.ERROR_NO_LICENSE:
                        // Only the 747PROs model gets the registration form. Any other unlicensed
                        // model just shows its status text before the window closes.
                        if (CmdSet.isModel("TSI_747PROs", ref vmStatus))
                        {
                            Form_747ProSRegist f = new Form_747ProSRegist();
                            var result = f.ShowDialog();
                            // Any result other than Cancel counts as a successful registration.
                            if (result != System.Windows.Forms.DialogResult.Cancel)
                            {
                                MessageBox.Show("ライセンスが更新されました。改めてお試しください。");
                            }
                        }
                        else
                        {
                            MessageBox.Show(vmStatus.opTypeJp);
                        }
                        break;

                    case VmConnectStatus.OperationState.ERROR:
                        return;
                }
                Close();
            }
        }
        /// <summary>
        /// Builds the identifier list passed to the logger: a "_747proS_" marker when that feature
        /// is enabled, the first field of each two-field line in mac.csv, gglSheet's list, and one
        /// fixed identifier added once if absent. It returns null and sets ERROR when the archive
        /// has no mac.csv entry.
        /// </summary>
        private List<string> loadZip()
        {
            List<string> resultList = new List<string>();

            if (check747ProSEnable())
            {
                resultList.Add("_747proS_");
            }
            using (var zip = new ZipFile(LOCAL_MAC_INFO_FILE))
            {

                zip.Password = ZIP_P;

                // Contains, not equality, so any entry whose name includes "mac.csv" qualifies;
                // the first one in entry order wins.
                ZipEntry ze = zip.Entries
                    .Where(n => n.FileName.Contains(MAC_FILE))
                    .FirstOrDefault();

                if (null == ze)
                {
                    Console.WriteLine("Entry not found");
                    vmStatus.portname = "mac.dat not found.";
                    vmStatus.opType = VmConnectStatus.OperationState.ERROR;
                    return null;
                }

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    ze.Extract(stream);
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        while (sr.EndOfStream == false)
                        {
                            string buf = sr.ReadLine();
                            var prv = buf.Split(',');
                            // Lines with more or fewer than two comma fields are skipped, and the
                            // type field is ignored here. For example, "AB12,3" adds "AB12", while
                            // "AB12,3,4" adds nothing.
                            if (prv.Length == 2)
                            {
                                resultList.Add(prv[0]);
                            }
                        }
                    }
                }
            }
            resultList.AddRange(gglSheet.getLicenceList());
            if (resultList.Contains("GL770M371102") == false)
            {
                resultList.Add("GL770M371102");
            }
            return resultList;
        }
        /// <summary>
        /// Lists the COM port of each FTDI device that opens by serial number and adds it to
        /// ftdiList in device-list order. Callers use the first entry. It returns without changes
        /// when the count query fails or finds no devices, and skips any device that fails to open.
        /// </summary>
        private void updateFtdiList(List<string> ftdiList)
        {
            uint num = 0;
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;

            // Create new instance of the FTDI device class
            FTDI myFtdiDevice = new FTDI();

            // Determine the number of FTDI devices connected to the machine
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref num);

            // Check status
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                Console.WriteLine("Number of FTDI devices: " + num.ToString());
                Console.WriteLine("");
            }
            else
            {
                Console.WriteLine("Failed to get number of devices (error " + ftStatus.ToString() + ")");
                

                // Exit
                return;
            }

            // If no devices available, return
            if (num == 0)
            {
                Console.WriteLine("Failed to get number of devices (error " + ftStatus.ToString() + ")");
              

                // Exit
                return;
            }
            // Allocate storage for device info list
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[num];

            // Populate our device list
            ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                for (UInt32 i = 0; i < num; i++)
                {
                    ftStatus = myFtdiDevice.OpenBySerialNumber(ftdiDeviceList[i].SerialNumber);
                    if (ftStatus == FTDI.FT_STATUS.FT_OK)
                    {
                        Console.WriteLine("Description: " + ftdiDeviceList[i].Description.ToString());
                        Console.WriteLine("Serial Number: " + ftdiDeviceList[i].SerialNumber.ToString());

                        string comport = "";
                        // The COM port name can only be read while the device is open, so Close
                        // comes after GetCOMPort.
                        myFtdiDevice.GetCOMPort(out comport);
                        myFtdiDevice.Close();
                        Console.WriteLine("Com port:" + comport);

                        ftdiList.Add(comport);
                    }
                }
            }
        }
        /// <summary>
        /// Set to true by a real button click and never reset to false in this class. Once true,
        /// later runs keep the window open.
        /// </summary>
        bool isManualOperation = false;
        /// <summary>
        /// Load run: prepares the identifier list on the UI thread, then reads the logger on a
        /// background task and decides in a continuation whether to save, stay open or close.
        /// </summary>
        private void button_LoadFromLoggerClick(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                isManualOperation = true;
            }
            sw.Start();
            List<string> ftdiList = new List<string>();
            updateFtdiList(ftdiList);

            foreach(string item in ftdiList)
            {
                Console.WriteLine("COM: "+ item);
            }

            vmStatus.d("Enter button_LoadFromLoggerClick");
         
            // Deletes only the application-data copy, so that file's log starts fresh for each
            // load run.
            string path = getAppendFileBaseDir() + OUTFILE_TXT;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            

            // Disables the start button. It is re-enabled on the early-return path below and in
            // the continuation.
            vmStatus.isStartBtnEnable = false;

            var macList = loadZip();

            // The marker is added whenever loadZip succeeded, so the logger load receives it
            // whatever check747ProSEnable returned.
            macList?.Add("_747proS_");
            if (macList == null)
            {
                vmStatus.d("macList is null");
                Console.WriteLine("Entry not found");
                vmStatus.portname = "mac.dat not found.";
                vmStatus.opType = VmConnectStatus.OperationState.ERROR;
                vmStatus.isStartBtnEnable = true;
                return;
            }
            else
            {
                vmStatus.d("macList instance avairable");
            }
            // Runs alongside the logger task and polls vmStatus until a logger serial appears or
            // the run finishes.
            Task.Factory.StartNew(() =>
            {
                checkGL770Coupon();

            });
            task = Task.Factory.StartNew(() =>
            {
                vmStatus.opType = VmConnectStatus.OperationState.PORT_CHECK;
                PlatformWindows.PlatformWin.prepare();
                LoggerPortMgr mgr = new LoggerPortMgr(typeof(WinSerialPort), this);
                // 115200 is only the starting value. Both branches end at 500000, because the FTDI
                // branch sets it and the assignment after the port search forces it. Only the
                // licence retry uses 115200.
                uint baudrate = 115200;
                string targetPort = "";
                if (ftdiList.Count > 0)
                {
                    targetPort = ftdiList[0];
                    baudrate = 500000;
                }
                else
                {
                    // Fallback port search when no FTDI COM port was found. ftdiList is empty at
                    // this point.
                    mgr.updateLoggerPortNameList(vmStatus, ftdiList);

                    if (mgr.portList.Count == 0)
                    {
                        vmStatus.d("No logger found");
                        vmStatus.portname = "no logger found.";
                        vmStatus.opType = VmConnectStatus.OperationState.ERROR;
                        return;
                    }
                    vmStatus.d("portList count:" + mgr.portList.Count.ToString());
                    // The first port found is used, and any others are ignored.
                    targetPort = mgr.portList.ToArray()[0];
                }
                vmStatus.d("target port:" + targetPort);
                baudrate = 500000;
                // The fourth argument is false only when App.protect is UNLOCK. The licence retry
                // below always passes true.
                if (App.protect == App.Protect.UNLOCK)
                {
                    vmStatus.d("dongle unlock read");
                    mgr.loadLoggerData(targetPort, macList, vmStatus, false, baudrate);

                }
                else
                {
                    vmStatus.d("normal read");
                    mgr.loadLoggerData(targetPort, macList, vmStatus, true, baudrate);
                }


                // Single retry after a missing licence: refresh mac.dat from the web, rebuild the
                // list and load again. The rebuilt list does not get the extra marker that was
                // added after the first loadZip call.
                if (vmStatus.opType == VmConnectStatus.OperationState.ERROR_NO_LICENSE)
                {
                    vmStatus.d("no license retry");
                    vmStatus.opType = VmConnectStatus.OperationState.LICENSE_CHECK;
                    updateLocalMacInfo();
                    vmStatus.d("enter retry load zip");
                    macList = loadZip();
                    vmStatus.d("enter retry loadLoggerData");
                    mgr.loadLoggerData(targetPort, macList, vmStatus, true, 115200);
                    vmStatus.d("enter retry loadLoggerData done");
                }
                // CLOSE is turned into FINISH so that the continuation shows the save dialog.
                if (vmStatus.opType == VmConnectStatus.OperationState.CLOSE)
                {
                    vmStatus.d("State CLOSE");
                    vmStatus.opType = VmConnectStatus.OperationState.FINISH;
                }
                else{
                    vmStatus.d("State != CLOSE");
                }
            });
            // Runs on a pool thread once the task ends, so UI work goes through the Delegate*
            // methods. FINISH first shows the save dialog and then falls through to the manual or
            // close decision below.
            task.ContinueWith((t) => {
                vmStatus.d("Enter wait task inside");
                vmStatus.isStartBtnEnable = true;
                if (vmStatus.opType == VmConnectStatus.OperationState.FINISH)
                {
                    vmStatus.d("OpType FINISH");
                    DelegateSaveDialog(vmStatus);

                }
                if (vmStatus.opType == VmConnectStatus.OperationState.ERROR)
                {
                    vmStatus.d("OpType ERROR");
                    DelegateDebugInfoBtn(true);
                    return;
                }
                if (vmStatus.opType == VmConnectStatus.OperationState.ERROR)
                {
                    DelegateDebugInfoBtn(true);
                    return;
                }
                // Manual runs stay open with the debug button enabled. Automatic runs close,
                // except that DelegateClose itself keeps ERROR states open.
                if (isManualOperation == true)
                {
                    DelegateDebugInfoBtn(true);
                    return;
                }
                DelegateClose();
            });
      
        }
        /// <summary>
        /// Returns %APPDATA%\dp3kiosk\ or, with isOld, %TEMP%\dp3kiosk\, always ending in a
        /// backslash. A failure to create the folder is ignored, so the returned folder may not
        /// exist.
        /// </summary>
        static public string getAppendFileBaseDir(bool isOld = false)
        {
            string dirPath = "";
            if (isOld)
            {
                dirPath = Environment.GetEnvironmentVariable("TEMP") + @"\dp3kiosk\";
            }
            else
            {
                dirPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\dp3kiosk\";
            }
            DirectoryInfo logDir = new DirectoryInfo(dirPath);
            if (logDir.Exists == false)
            {
                try
                {
                    logDir.Create();
                }
                catch (Exception) { }
            }
            return dirPath;
        }
        /// <summary>
        /// This field initializer runs before the constructor body, so the path is fixed, and the
        /// folder created, before loadLocalMacInfo is first called.
        /// </summary>
        private string LOCAL_MAC_INFO_FILE = getAppendFileBaseDir() + "mac.dat";
        /// <summary>
        /// Rebuilds dictMacToType from mac.csv inside mac.dat. If the local file is missing, it
        /// copies mac.dat from the working directory. If there is still no file, it sets utimesec
        /// to 0 in memory and leaves the map empty, so the next web request sends utimesec=0.
        /// </summary>
        private void loadLocalMacInfo()
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                dictMacToType = new Dictionary<string, int>();
                FileInfo mcaFile = new FileInfo(LOCAL_MAC_INFO_FILE);
                if (mcaFile.Exists == false)
                {
                    FileInfo ol = new FileInfo("mac.dat");
                    if (ol.Exists)
                    {
                        File.Copy(ol.FullName, mcaFile.FullName);
                    }
                    mcaFile = new FileInfo(LOCAL_MAC_INFO_FILE);
                    if (mcaFile.Exists == false)
                    {
                        Properties.Settings.Default.utimesec = 0;
                        return;
                    }
                }
                // A corrupt archive or a wrong password throws here or at Extract. The constructor
                // handles that by deleting mac.dat and loading again.
                using (var zip = Ionic.Zip.ZipFile.Read(LOCAL_MAC_INFO_FILE))
                {
                    zip.Password = ZIP_P;

                    foreach (ZipEntry item in zip.Entries)
                    {
                        if (item.FileName.CompareTo(MAC_FILE) == 0)
                        {
                            stream.Seek(0, System.IO.SeekOrigin.Begin);
                            item.Extract(stream);
                            // Lowers the stored utimesec to the entry's creation time when the
                            // stored value is later. For example, stored 2000 with createTime 1500
                            // becomes 1500, while stored 1000 stays 1000.
                            long createTime = QuavoZa.Util.GetUnixTime(item.CreationTime);

                            if (Properties.Settings.Default.utimesec > createTime)
                            {
                                Properties.Settings.Default.utimesec = createTime;
                                Properties.Settings.Default.Save();
                            }

                            // Rewinds after extraction so that the reader starts at the first
                            // line.
                            stream.Seek(0, System.IO.SeekOrigin.Begin);
                            break;
                        }                        
                    }
                }
                StreamReader sr = null;

                // Whole-line match: an identifier of 1 to 20 alphanumerics and a type of 1 to 20
                // digits. A type larger than int allows throws in int.Parse, which stops the loop
                // with the lines read so far kept.
                Regex reg_macinfo = new Regex(@"^([0-9a-zA-Z]{1,20}),(\d{1,20})$");
                try
                {
                    sr = new StreamReader(stream);
                    while (sr.EndOfStream == false)
                    {
                        string line = sr.ReadLine();
                        Match match = reg_macinfo.Match(line);

                        if (match.Success == true)
                        {

                            // For a duplicate identifier, the later line's type replaces the
                            // earlier one.
                            if (dictMacToType.ContainsKey(match.Groups[1].Value))
                            {
                                dictMacToType[match.Groups[1].Value] = int.Parse(match.Groups[2].Value);
                            }
                            else
                            {
                                dictMacToType.Add(match.Groups[1].Value, int.Parse(match.Groups[2].Value));
                            }
                        }

                    }
                }
                catch (Exception e1)
                {
                    // Resets utimesec in memory only, since nothing here calls Save. The map keeps
                    // whatever lines were parsed before the failure.
                    Properties.Settings.Default.utimesec = 0;
                }
                finally
                {
                    if (sr != null)
                    {
                        try
                        {
                            sr.Close();
                            sr = null;
                        }
                        catch (Exception) { }
                    }
                }

            }
        }
        
        /// <summary>
        /// 
        /// Web上から情報取得し認証ファイルを更新する
        /// 
        /// ストリーム作る。ストリームに書いて.netライブラリで圧縮
        /// ファイル保存。
        /// </summary>
        private void updateLocalMacInfo()
        {
            // Downloads identifiers changed since utimesec. A line matching "maclist=" switches to
            // list mode, and later "id,type" lines are merged into dictMacToType. A "utimesec=N"
            // line writes the whole map to a new mac.dat and stores N. Lines before the marker are
            // ignored, and every error is swallowed.
            Stream stream = null;
            StreamReader sr = null;
            System.IO.MemoryStream tmp = new System.IO.MemoryStream();
            ZipFile newzip = null;
            // maclist=111111   
            Regex reg_maclistnum = new Regex(@"maclist\=([\d]*)");
            // Not anchored, so it matches the pair anywhere in a line. A type over int range makes
            // int.Parse throw, and that line is skipped by the inner catch.
            Regex reg_macinfo = new Regex(@"([0-9a-zA-Z]{1,20}),([0-9]{1,10})");
            Regex reg_utimesec = new Regex(@"utimesec=([\d]*)");
            try
            {

                WebRequest request;
                request = WebRequest.Create(mac_url
                    + @"&method=maclist&utimesec=" + Properties.Settings.Default.utimesec.ToString());
                request.Method = "GET";
                // Waits at most 30 seconds for the response.
                request.Timeout = 30000;
                stream = request.GetResponse().GetResponseStream();

                sr = new StreamReader(stream);

                StreamWriter writestream = new StreamWriter(tmp);
                bool isMaclistmode = false;
                while (sr.EndOfStream == false)
                {
                    string line = sr.ReadLine();
                    if (isMaclistmode == false)
                    {
                        Match match = reg_maclistnum.Match(line);
                        if (match.Success == true)
                        {
                            // The archive is created only once the marker line is seen. Without a
                            // marker, no utimesec line is acted on and the file stays unchanged.
                            newzip = new ZipFile();
                            isMaclistmode = true;
                        }
                    }
                    else
                    {
                        Match match = reg_macinfo.Match(line);
                        if (match.Success == true)
                        {
                            if (writestream != null)
                            {
                                string mac = match.Groups[1].Value;
                                string type = match.Groups[2].Value;
                                try
                                {
                                    if (dictMacToType.ContainsKey(mac))
                                    {
                                        dictMacToType[mac] = int.Parse(type);
                                    }
                                    else
                                    {
                                        dictMacToType.Add(mac, int.Parse(type));
                                    }

                                }
                                catch (Exception)
                                {

                                }
                                // A matched identifier line skips the utimesec check.
                                continue;
                            }
                        }
                        Match match_utimesec = reg_utimesec.Match(line);
                        if (match_utimesec.Success == true)
                        {
                            if (writestream != null)
                            {
                                foreach (string mac in dictMacToType.Keys)
                                {
                                    // Writes the entire merged map, not only the new lines, so the
                                    // saved file holds every known identifier.
                                    writestream.WriteLine(mac + "," + dictMacToType[mac].ToString());
                                }
                                writestream.Flush();
                                // The zip library reads an entry's stream when the archive is
                                // saved, so tmp must stay open and rewound until Save.
                                tmp.Seek(0, System.IO.SeekOrigin.Begin);
                                newzip.Password = ZIP_P;

                                if (newzip.ContainsEntry(MAC_FILE))
                                {
                                    newzip.RemoveEntry(MAC_FILE);
                                }
                                newzip.AddEntry(MAC_FILE, tmp);

                                newzip.Save(LOCAL_MAC_INFO_FILE);
                                try
                                {
                                    // If N does not parse, the new file is still saved but
                                    // utimesec keeps its old value.
                                    long newUtime = long.Parse(match_utimesec.Groups[1].Value);
                                    Properties.Settings.Default.utimesec = newUtime;
                                    Properties.Settings.Default.Save();

                                }
                                catch (Exception) { }
                            }
                        }

                    }
            }
            }
            catch(Exception) { }
			finally
            {
                if (newzip != null)
                {
                    try
                    {
                        newzip.Dispose();
                        newzip = null;
                    }
                    catch (Exception) { }
                }
                if (sr != null)
                {
                    try { sr.Close(); }
                    catch (Exception) { }
                }
                if (stream != null)
                {
                    try { stream.Close(); }
                    catch (Exception) { }
                }
                if (tmp != null)
                { 
                    try
                    {
                        tmp.Dispose();
                        tmp = null;
                    }
                    catch (Exception) { }
                }
            }
            // Rechecks the 747ProS registration when urlParam is set and the cached recheck date
            // has passed. The reply is "flag,version". For example, "1,40" schedules the next
            // check in 7 days, while "1,20" or "0,..." clears the registration. A reply of "1"
            // alone leaves appVer at 0, because the index error is caught, and so it also clears.
            try
            {
                if ((Properties.Settings.Default.urlParam.Length > 0)
                    &&(Properties.Settings.Default.date747prosCach < DateTime.Now))
                {
                    string checkURL = "https://licence-server.example/" + Properties.Settings.Default.urlParam + 
                        "&check=1";
                    WebClient cl = new WebClient();
                    string strDir = cl.DownloadString(checkURL);
                    string[] apary = strDir.Split(',');
                    int appVer = 0;
                    try
                    {
                        appVer = short.Parse(apary[1]);
                    }catch (Exception) { }
                    bool isClear = false;
                    if (apary[0].CompareTo("1") == 0)
                    {
                        // kiosk Application has been updated　
                        if (appVer < 33)
                        {
                            isClear = true;
                        }

                    }
                    else
                    {
                        // 747proS has been stop to support.
                        isClear = true;
                    }
                    if (isClear)
                    {
                        Properties.Settings.Default.urlParam = "";
                        Properties.Settings.Default.is747prosEnable = false;
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        // wait 1 week to recheck.
                        DateTime addt = DateTime.Now;
                        addt = addt.AddDays(7);
                        Properties.Settings.Default.date747prosCach = addt;
                        Properties.Settings.Default.Save();
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns the chosen path, or null if the dialog was cancelled.
        /// </summary>
        private string saveLogDialog()
        {
            SaveFileDialog dialog_sv_row = new SaveFileDialog();

            // Index 1 selects mivalia as the default. A chosen path is also logged to outfile.txt.
            dialog_sv_row.FilterIndex = 1;
            dialog_sv_row.Filter = @"LAP+ format(.mivalia)|*.mivalia|TSI format(*.bin)|*.bin";
            if (dialog_sv_row.ShowDialog() == true)
            {
                AppendToFile(OUTFILE_TXT, dialog_sv_row.FileName);

                return dialog_sv_row.FileName;
            }
            return null;
        }
        /// <summary>
        /// Init run: erases the logger. Only App.Mode.NOOP asks for confirmation, so an automatic
        /// INIT erases without asking. The baud rate stays 115200 unless an FTDI port was found.
        /// Unlike the load run, it does not delete outfile.txt and does not add the "_747proS_"
        /// marker to the list.
        /// </summary>
        private void button1_InitLoggerClick(object sender, RoutedEventArgs e)
        {
            if (App.mode == App.Mode.NOOP)
            { 
                if (MessageBox.Show("ロガー内のログは消去されます。\n宜しいでしょうか?", "消去確認", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            List<string> ftdiList = new List<string>();
            updateFtdiList(ftdiList);

            foreach (string item in ftdiList)
            {
                Console.WriteLine("COM: " + item);
            }


            vmStatus.isStartBtnEnable = false;

            var macList = loadZip();
            if (macList == null)
            {
                Console.WriteLine("Entry not found");
                vmStatus.portname = "mac.dat not found.";
                vmStatus.opType = VmConnectStatus.OperationState.ERROR;
                vmStatus.isStartBtnEnable = true;
                return;
            }
            Task.Factory.StartNew(() =>
            {
                checkGL770Coupon();

            });
            task = Task.Factory.StartNew(() =>
            {
                vmStatus.opType = VmConnectStatus.OperationState.PORT_CHECK;
                PlatformWindows.PlatformWin.prepare();
                LoggerPortMgr mgr = new LoggerPortMgr(typeof(WinSerialPort), this);
                uint baudrate = 115200;
                string targetPort = "";
                if (ftdiList.Count > 0)
                {
                    targetPort = ftdiList[0];
                    baudrate = 500000;
                }
                else
                {
                    mgr.updateLoggerPortNameList(vmStatus, ftdiList);

                    if (mgr.portList.Count == 0)
                    {
                        vmStatus.d("No logger found");
                        vmStatus.portname = "no logger found.";
                        vmStatus.opType = VmConnectStatus.OperationState.ERROR;
                        return;
                    }
                    vmStatus.d("portList count:" + mgr.portList.Count.ToString());
                    targetPort = mgr.portList.ToArray()[0];
                }
                if (App.protect == App.Protect.UNLOCK)
                {
                    mgr.initLogger(targetPort, macList, vmStatus, false, baudrate);
                }
                else
                {
                    mgr.initLogger(targetPort, macList, vmStatus, true, baudrate);
                }
                if (vmStatus.opType == VmConnectStatus.OperationState.ERROR_NO_LICENSE)
                {
                    vmStatus.opType = VmConnectStatus.OperationState.LICENSE_CHECK;
                    updateLocalMacInfo();

                    macList = loadZip();
                    mgr.initLogger(targetPort, macList, vmStatus, true, 115200);
                }
                if (vmStatus.opType == VmConnectStatus.OperationState.CLOSE)
                {
                    vmStatus.opType = VmConnectStatus.OperationState.FINISH;
                }
            });
            // Init continuation: ERROR keeps the window open with the debug button enabled.
            // Anything else closes it, whether or not the run was manual.
            task.ContinueWith((t) => {
                vmStatus.isStartBtnEnable = true;
                if (vmStatus.opType == VmConnectStatus.OperationState.ERROR)
                {
                    DelegateDebugInfoBtn(true);
                    return;
                }
                DelegateClose();
            });

        }

        /// <summary>
        /// Writes debug.dat to the desktop on the UI thread, then disables the button until a later
        /// run enables it again.
        /// </summary>
        private void button2_SaveDebugInfo_Click(object sender, RoutedEventArgs e)
        {
            string logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            serializeDebugInfo(vmStatus, logPath + "\\debug.dat");


            MessageBox.Show(logPath + "に保存しました。\nsupport@mail.example宛にメールにてご連絡をお願い致します。", "Debug info");
            button2.IsEnabled = false;

        }
        /// <summary>
        /// Polls vmStatus every 500 ms. During LOAD_DATA or LOGGER_INIT it does the coupon lookup
        /// once a logger serial is known, then exits. FINISH ends the loop, and any other state
        /// keeps it polling.
        /// </summary>
        private void checkGL770Coupon()
        {
            while (true)
            {
                Task.Delay(500).Wait();
                switch (vmStatus.opType)
                {
                    case VmConnectStatus.OperationState.LOAD_DATA:
                    case VmConnectStatus.OperationState.LOGGER_INIT:
                        if (vmStatus.loggerGL770_Serial.Length > 0)
                        {
                            _getGL770CouponWebInfo();
                            return;
                        }
                        break;
                    case VmConnectStatus.OperationState.FINISH:
                        return;
                }
            }
        }
        /// <summary>
        /// Registers the version first, then downloads the coupon text for the logger serial. An
        /// HTTP error status records "1". Other web failures leave info empty, and then nothing is
        /// logged. For example, serial S with reply "5" logs "id:S:coupon:5".
        /// </summary>
        private void _getGL770CouponWebInfo()
        {
            _registGL770v102Info();
            string url = "https://licence-server.example/idCoupon/def/" + vmStatus.loggerGL770_Serial+".txt";
            WebClient cl = new WebClient();
            string info = "";
            try
            {
                info = cl.DownloadString(url);
            }
            catch (WebException exc)
            {
                if (exc.Status == WebExceptionStatus.ProtocolError)
                {
                    info = "1";
                }
            }
            finally
            {
            }
            cl.Dispose();

            if(info.Length > 0)
            {
                AppendToFile(OUTFILE_TXT, "id:" + vmStatus.loggerGL770_Serial + ":coupon:" + info);
            }
        }
        /// <summary>
        /// Runs only when the firmware version contains "1.02". The reply is ignored and
        /// WebExceptions are swallowed.
        /// </summary>
        void _registGL770v102Info()
        {
            if (vmStatus.loggerGL770_Version.Contains("1.02") == false)
            {
                return;
            }
            string url = "https://licence-server.example/idCoupon/cgi/index.cgi?mode=cpn&id="
                + vmStatus.loggerGL770_Serial + "&fw=1.02";

            WebClient wcl = new WebClient();
            try
            {
                wcl.DownloadString(url);
            }
            catch (WebException exc)
            {
            }
            finally
            {
            }
            wcl.Dispose();

        }
        /// <summary>
        /// Writes a timestamp, the message and a blank line using code page 932 into both dp3kiosk
        /// folders. The application-data copy is appended to. The TEMP copy is opened with append
        /// false, so it holds only the latest message.
        /// </summary>
        public static void AppendToFile(string file, string msg)
        {
            foreach (var isOld in new bool[] { false, true })
            {
                string dirPath = getAppendFileBaseDir(isOld);
                Directory.CreateDirectory(dirPath);
                StreamWriter sw = new StreamWriter(dirPath + file, !isOld, System.Text.Encoding.GetEncoding(932));
                sw.WriteLine(System.DateTime.Now.ToString());
                sw.WriteLine(msg.ToString());
                sw.WriteLine(" ");
                sw.Close();
            }
        }

        /// <summary>
        /// ISerialPortProvider member: each call returns a new WinSerialPort. LoggerPortMgr
        /// receives this window as its provider.
        /// </summary>
        public ISerialPort createtSerialPortInstance()
        {
            return new WinSerialPort();
        }
    }
}
