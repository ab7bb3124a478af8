using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Ionic.Zip;
using PlatformWindows;
using QuavoZa;
using QuavoZa.Serial;
using QuavoZa.Serial.TsiLogger;
using RenvaTec.AppVm;
using SelvaNex;
using SerialPortViaWin32API;
using Xunit;
using State = QuavoZa.Serial.TsiLogger.VmConnectStatus.OperationState;

// 004's logger jobs as MainWindow runs them (its non-WPF calls), against the logger stand-in (stubs/logger).
// App.protect (LOCK; App is WPF, so not loaded here) turns the licence check on: protectEnable true.
// loadLoggerData resets FLSingleton's composit, which 001's tests read: not run beside them.
// The test process needs LD_PRELOAD=stubs/logger/bin/ptyioctl.so (./run.sh test sets it).
[Collection("FLSingleton")]
public class Part004Tests
{
    /// <summary>
    /// Shared by every test in the run for the pty links and the saved files; Port() names inside
    /// it are unique.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N"));
    // The stand-in's default track: a 150 m circle from 35.3717 N 138.9270 E, from unix time 1700000000, one point a second.
    const double Lon0 = 138.9270, T0 = 1700000000000;

    // The logger stand-in on a pty; port is its link (under Dir, or the first free /dev/ttyUSB<n> for null).
    sealed class StandIn : IDisposable
    {
        readonly Process p;
        readonly List<string> lines = new List<string>();
        public string port;

        public StandIn(string port, params string[] args)
        {
            string exe = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(exe, "stubs/logger/bin/Debug/logger.exe"))) exe = Path.GetDirectoryName(exe.TrimEnd('/'));
            if (port != null) args = args.Concat(new[] { "--port", port }).ToArray();
            var si = new ProcessStartInfo("mono", Path.Combine(exe, "stubs/logger/bin/Debug/logger.exe") + " " + string.Join(" ", args))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            p = Process.Start(si);
            var ready = new System.Threading.ManualResetEventSlim();
            // Records each output line under the lock, takes port from the "port=" line and
            // signals on "ready".
            new System.Threading.Thread(() =>
            {
                string l;
                while ((l = p.StandardOutput.ReadLine()) != null)
                {
                    if (l.StartsWith("port=")) this.port = l.Substring(5);
                    lock (lines) lines.Add(l);
                    if (l == "ready") ready.Set();
                }
                ready.Set();
            }) { IsBackground = true }.Start();
            // Fails unless "ready" arrives within 30 s, disposing first so the process is not left
            // running.
            if (!ready.Wait(30000) || !Output.Contains("ready"))
            {
                Dispose();
                Assert.Fail("the logger stand-in did not start");
            }
        }

        // What the stand-in received and did ("< body", "erased", ...).
        public string[] Output { get { lock (lines) return lines.ToArray(); } }

        public void Dispose()
        {
            p.StandardInput.WriteLine("quit");
            if (!p.WaitForExit(5000)) p.Kill();
        }
    }

    /// <summary>
    /// Creates Dir if needed and returns a new link path, "tty" plus 8 hex characters.
    /// </summary>
    static string Port() { Directory.CreateDirectory(Dir); return Path.Combine(Dir, "tty" + Guid.NewGuid().ToString("N").Substring(0, 8)); }

    /// <summary>
    /// Calls PlatformWin.prepare before each manager, which is built over the WinSerialPort type.
    /// </summary>
    static LoggerPortMgr Mgr() { PlatformWin.prepare(); return new LoggerPortMgr(typeof(WinSerialPort)); }

    // The list MainWindow.loadZip builds when it has a licence list but no ids of its own: the sheet's ids
    // (none cached), its one fixed id, and the "_747proS_" the load path appends.
    static List<string> WindowList() => new GoogleSheetLicence().getLicenceList().Concat(new[] { "GL770M371102", LoggerPortMgr.KEYWORD_747PROS_ACTIVE }).ToList();

    // MainWindow.DelegateSaveDialog: DP3 bytes, or the raw TSI bytes for a .bin path, written by the platform.
    static byte[] Save(LoggerPortMgr mgr, VmConnectStatus vm, string path)
    {
        // The DP3 image is always built and must be non-null, even for a .bin path, where the raw
        // TSI bytes then replace it.
        byte[] data = mgr.saveDp3Binary(vm);
        Assert.NotNull(data);
        if (path.EndsWith(".bin")) data = mgr.saveTsiBinary(vm);
        Platform.saveBin(path, data);
        // Returns the bytes read back from disk, not the array that was handed over.
        return File.ReadAllBytes(path);
    }

    [Fact]
    public void FindsTheLoggerPortAmongTheSerialPorts()
    {
        using (var logger = new StandIn(null))
        {
            var vm = new VmConnectStatus();
            var mgr = Mgr();
            mgr.updateLoggerPortNameList(vm, new List<string>());
            Assert.Contains(logger.port, mgr.portList);
            // prepareSirializ fills _debugQueue, which the next assertion reads.
            vm.prepareSirializ();
            Assert.Contains(vm._debugQueue, l => l.Contains("port: " + logger.port + " hit"));
        }
    }

    [Fact]
    public void Downloads747ProjLogAsMivaliaAndAsRawBin()
    {
        using (var logger = new StandIn(Port(), "--model", "TSI_747PROj", "--mac", "001C88A1B2C3", "--points", "40"))
        {
            var vm = new VmConnectStatus();
            var mgr = Mgr();
            mgr.loadLoggerData(logger.port, WindowList(), vm, true, 500000);
            Assert.Equal(State.CLOSE, vm.opType);
            Assert.Equal("001C88A1B2C3", vm.loggerMacAdr);
            // The log format comes back as 8 hex digits.
            Assert.Equal("0000003F", vm.loggerLogFormat);

            string miv = Path.Combine(Dir, "log.mivalia"), bin = Path.Combine(Dir, "log.bin");
            Save(mgr, vm, miv);
            var item = new AnalyzeVm().loadItem(miv);
            Assert.Equal(40, item.inner.data.Count);
            Assert.Equal("001C88A1B2C3", item.inner.mac);
            Assert.Equal(T0, item.inner.orgUnixtimeMs);
            // Degrees × 460800 give 1/128 arc-second, with ±50 units allowed.
            Assert.InRange(item.inner.orgLonx128, Lon0 * 460800 - 50, Lon0 * 460800 + 50);

            // the MTK log as read: a 512-byte sector header (record count, format), 32-byte records
            byte[] raw = Save(mgr, vm, bin);
            // 0x800 (2048) bytes, enough for the 512-byte header and 40 × 32 = 1280 record bytes.
            Assert.Equal(0x800, raw.Length);
            Assert.Equal(40, BitConverter.ToUInt16(raw, 0));
            Assert.Equal(0x3Fu, BitConverter.ToUInt32(raw, 2));
            // Each record starts with its Unix seconds: record 39 is 39 s after the first.
            Assert.Equal(1700000000 + 39, BitConverter.ToInt32(raw, 512 + 39 * 32));
        }
    }

    [Fact]
    public void DownloadsG28LogInBlocksAsMivalia()
    {
        using (var logger = new StandIn(Port(), "--model", "mivalia_g28v01", "--points", "300"))
        {
            var vm = new VmConnectStatus();
            var mgr = Mgr();
            mgr.loadLoggerData(logger.port, WindowList(), vm, true, 500000);
            Assert.Equal(State.CLOSE, vm.opType);
            // 512 + 300 * 32 bytes of log area: three blocks, the DP3 image fills two of them
            Assert.Equal(3, vm.binQueue.Count);
            Assert.Contains("< mivalia,40,2", logger.Output);

            string miv = Path.Combine(Dir, "g28.mivalia");
            Save(mgr, vm, miv);
            var inner = new AnalyzeVm().loadItem(miv).inner;
            Assert.Equal(300, inner.data.Count);
            Assert.Equal(T0, inner.orgUnixtimeMs);
            // The last point is 299 points of one second after the first: 299000 ms.
            Assert.Equal(299000f, inner.data.Last()[inner.getIndex("progtime[ms]")]);
        }
    }

    [Fact]
    public void InitConfiguresAndErasesTheLogger()
    {
        using (var logger = new StandIn(Port(), "--model", "TSI_747PROj"))
        {
            var vm = new VmConnectStatus();
            var mgr = Mgr();
            mgr.initLogger(logger.port, WindowList(), vm, true, 115200);
            Assert.Equal(State.CLOSE, vm.opType);
            Assert.Equal(2, vm.cmdTotalNum);   // one pass: the two settings written unread
            var o = logger.Output;
            Assert.Contains("< PMTK182,1,2,0000007F", o);
            // The new log format is written before the log is erased.
            Assert.True(Array.IndexOf(o, "< PMTK182,1,2,0000007F") < Array.IndexOf(o, "erased"));
            Assert.Contains("< PMTK182,1,3,2", o);

            // a download now finds an empty log in the new format
            mgr.loadLoggerData(logger.port, WindowList(), vm, true, 500000);
            Assert.Equal(State.CLOSE, vm.opType);
            Assert.Equal("0000007F", vm.loggerLogFormat);
            // The erased log gives no raw bytes.
            Assert.Empty(mgr.saveTsiBinary(vm));
        }
    }

    [Fact]
    public void LicenceCheckRefusesAnUnlistedGl770AndMakesNoMacDat()
    {
        // Its serial is in neither the sheet's ids nor the fixed id of WindowList.
        using (var logger = new StandIn(Port(), "--model", "GL-770", "--serial", "77012345"))
        {
            var mgr = Mgr();
            var vm = new VmConnectStatus();
            mgr.loadLoggerData(logger.port, WindowList(), vm, true, 500000);
            Assert.Equal(State.ERROR_NO_LICENSE, vm.opType);
            // The serial is still read before the refusal.
            Assert.Equal("77012345", vm.loggerGL770_Serial);

            vm = new VmConnectStatus();
            mgr.initLogger(logger.port, WindowList(), vm, true, 115200);
            Assert.Equal(State.ERROR_NO_LICENSE, vm.opType);

            // refused before any read, setting or erase
            Assert.DoesNotContain(logger.Output, l => l.StartsWith("< PMTK182,7") || l.StartsWith("< PMTK182,1,") || l == "erased");
            // mac.dat is looked for in both the application-data folder and the current directory.
            Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dp3kiosk", "mac.dat")));
            Assert.False(File.Exists("mac.dat"));
        }
    }

    [Fact]
    public void ReadsSettingsAndFactoryResets()
    {
        using (var logger = new StandIn(Port(), "--model", "TSI_747PROj"))
        {
            var mgr = Mgr();
            // The init first sets setting 3 to 2, which the first read then shows.
            mgr.initLogger(logger.port, WindowList(), new VmConnectStatus(), true, 115200);
            // Each read uses a fresh status, so only that read's debug lines are checked.
            Func<string[]> read = () =>
            {
                var vm = new VmConnectStatus();
                mgr.getLoggerSetting(logger.port, vm);
                vm.prepareSirializ();
                return vm._debugQueue;
            };
            Assert.Contains(read(), l => l.Contains("< $PMTK182,3,3,2*"));

            var reset = new VmConnectStatus();
            mgr.factoryResetLogger(logger.port, reset);
            reset.prepareSirializ();
            Assert.Contains(reset._debugQueue, l => l.Contains("< $PMTK001,104,3"));
            // After the factory reset, setting 3 reads 0 again.
            Assert.Contains(read(), l => l.Contains("< $PMTK182,3,3,0*"));
        }
    }

    [Fact]
    public void CmdSetComparesModelsExactlyAndWritesOnlyChangedSettingsOnAGl770()
    {
        var vm = new VmConnectStatus();
        // Replies queued in the order the calls consume them: model, setting 8, format, setting 3,
        // version.
        foreach (var r in new[] { "PTSI001,GL-770M", "PMTK182,3,8,00002001", "PMTK182,3,2,0000007F", "PMTK182,3,3,5", "PTSI999,9,2014,1.02,6.10" })
            vm.resQueue.Enqueue(r);
        CmdSet.CONFIG_CMD_DALROTRO_CFG_SET(ref vm, false);
        // The format already reads 0000007F, so only setting 3 (5 → 2) is written.
        Assert.Equal(1, vm.cmdTotalNum);
        Assert.Equal("$PMTK182,1,3,2*" + Cmd.getCheckSum0x00String("PMTK182,1,3,2") + "\r\n", vm.cmdQueue.Single().cmd);
        // The version is the third field of the PTSI999 reply.
        Assert.Equal("1.02", vm.loggerGL770_Version);
        Assert.True(CmdSet.isModel("GL-770M", ref vm));
        Assert.False(CmdSet.isModel("GL-770", ref vm));

        // the reads cover the log area: 0x2001 bytes in five 0x800 chunks, or three 4096-byte blocks
        CmdSet.LOAD_CMD_TSI_GEN_LOADCMDSET(ref vm);
        Assert.Equal(new[] { "0", "800", "1000", "1800", "2000" }, vm.cmdQueue.Select(c => c.cmd.Split(',')[2]));
        // A model reply is queued for the next call, which switches it to block reads.
        vm.resQueue.Enqueue("PTSI001,mivalia_g28v01");
        CmdSet.LOAD_CMD_TSI_GEN_LOADCMDSET(ref vm);
        // 0x2001 = 8193 bytes need ceil(8193 / 4096) = 3 blocks.
        Assert.Equal(new[] { "$mivalia,40,0*", "$mivalia,40,1*", "$mivalia,40,2*" }, vm.cmdQueue.Select(c => c.cmd.Substring(0, 14)));

        vm.resQueue.Enqueue("PTSI001,TSI_747PROs");
        CmdSet.updateVmConnectStatus(ref vm);
        Assert.False(CmdSet.isModel("TSI_747PRO", ref vm));
        // With an empty id list the TSI_747PROs is still accepted.
        Assert.True(new LoggerPortMgr(typeof(WinSerialPort)).checkIsAuthenticatedLogger(vm, new List<string>()));
    }

    [Fact]
    public void GoogleSheetLicenceKeepsItsCacheWhenTheSheetIsUnreachable()
    {
        var csv = new CsvHelper.CsvReader(new StringReader("S/N,台数\nGL770M321100,3\n"), CultureInfo.InvariantCulture);
        var nodes = csv.GetRecords<GoogleSheetLicence.GoogleSheetLicenceNode>().ToList();
        // The list as base64 MessagePack, the form that getMessagePack hands back.
        string b64 = Convert.ToBase64String(MessagePack.MessagePackSerializer.Serialize(nodes));

        var gsl = new GoogleSheetLicence();
        gsl.updateLicenceViaGoogleSheet(b64).Wait();
        Assert.NotEqual("", gsl.resultMsg);
        // The count 3 expands into three serials counting up from the S/N.
        Assert.Equal(new[] { "GL770M321100", "GL770M321101", "GL770M321102" }, gsl.getLicenceList());
        Assert.True(gsl.isOk("GL770M321102"));
        Assert.False(gsl.isOk("GL770M321099"));
        // The cache comes back unchanged.
        Assert.Equal(b64, gsl.getMessagePack());
    }

    [Fact]
    public void DebugPackageHoldsTheStatusXmlInAPasswordZip()
    {
        var vm = new VmConnectStatus { opType = State.ERROR_NO_LICENSE, loggerModel = "GL-770" };
        vm.d("Enter loadLoggerData");
        vm.resQueue.Enqueue("PTSI001,GL-770");
        vm.binQueue.Enqueue(new byte[4096]);
        vm.cmdQueue.Enqueue(Cmd.I("PTSI000,TSI", "PTSI001"));

        // MainWindow.serializeDebugInfo, its first entries
        string path = Path.Combine(Directory.CreateDirectory(Dir).FullName, "debug.dat");
        // Copies the queues into the arrays that the XML serializer writes, such as _resQueue and
        // _debugQueue.
        vm.prepareSirializ();
        using (var zip = new ZipFile())
        {
            zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
            var ms = new MemoryStream();
            new XmlSerializer(typeof(VmConnectStatus)).Serialize(new StreamWriter(ms, new UTF8Encoding(false)), vm);
            zip.AddEntry("log_vmStatus.xml", ms.ToArray());
            ms = new MemoryStream();
            new XmlSerializer(typeof(string[])).Serialize(new StreamWriter(ms, new UTF8Encoding(false)), vm._debugQueue);
            zip.AddEntry("log_debug.xml", ms.ToArray());
            zip.Save(path);
        }
        // Drops those arrays again; _debugQueue becomes null.
        vm.disposerSirializ();
        Assert.Null(vm._debugQueue);

        using (var zip = ZipFile.Read(path))
        {
            // The entry is encrypted: reading it without the password throws.
            Assert.ThrowsAny<Exception>(() => zip["log_vmStatus.xml"].Extract(new MemoryStream()));
            var ms = new MemoryStream();
            zip["log_vmStatus.xml"].ExtractWithPassword(ms, "ZIP_PASSWORD_PLACEHOLDER");
            ms.Position = 0;
            var back = (VmConnectStatus)new XmlSerializer(typeof(VmConnectStatus)).Deserialize(ms);
            Assert.Equal(State.ERROR_NO_LICENSE, back.opType);
            Assert.Equal("GL-770", back.loggerModel);
            // The replies travel in the _resQueue array, and the queue itself comes back empty.
            Assert.Equal(new[] { "PTSI001,GL-770" }, back._resQueue);
            // vm.d puts text before the message, hence EndsWith.
            Assert.EndsWith("Enter loadLoggerData", back._debugQueue.Single());
            Assert.Empty(back.resQueue);
        }
    }
}
