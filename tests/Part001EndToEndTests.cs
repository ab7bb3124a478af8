/*
 * Runs the built LAP_ZallaLix.exe under mono as a user would, against the logger program built
 * from stubs/logger. That program prints "ready" and a "port=" line naming the serial path it
 * serves. Each test gets its own temp folder, used as TEMP, HOME and working directory, so
 * dp3kiosk output and Desktop files land there. Dialogs are found by their exact window name and
 * clicked with xdotool. Until polls a condition and, on timeout, fails with the tail of the app's
 * and loggers' output. Dispose kills tray-server workers found through /proc, quits the loggers,
 * kills every started process and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// 001's jobs as a user starts them: LAP_ZallaLix.exe as a child process against the logger stand-in
// (stubs/logger), on the display the run was given; its windows are answered with xdotool.
public class Part001EndToEndTests : IDisposable
{
    /// <summary>
    /// POSIX access; mode 2 asks for write permission, and a return of 0 means it is granted.
    /// </summary>
    [DllImport("libc")] static extern int access(string path, int mode);

    static readonly string Root = FindRoot();
    static readonly string Exe = Path.Combine(Root, "001_TellaVia/bin/Debug/LAP_ZallaLix.exe");
    static readonly string LoggerExe = Path.Combine(Root, "stubs/logger/bin/Debug/logger.exe");
    /// <summary>
    /// Decides where Plug links the port: into /dev when it is writable, otherwise into the test
    /// folder.
    /// </summary>
    static readonly bool DevWritable = access("/dev", 2) == 0;

    /// <summary>
    /// A fresh instance serves each xUnit test, so every test gets its own folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "p001e2e-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every process started through Start is kept here so Dispose can kill any still running.
    /// </summary>
    readonly List<Process> started = new List<Process>();
    readonly List<string> appOut = new List<string>();
    readonly List<Logger> loggers = new List<Logger>();

    public Part001EndToEndTests()
    {
        // HOME points at this folder, so the app writes Desktop/logger_info.txt into this
        // directory.
        Directory.CreateDirectory(Path.Combine(dir, "Desktop"));
    }

    public void Dispose()
    {
        // Workers are started by the tray server rather than by Start, so they are found by port
        // and killed first. Exceptions are ignored because a worker may already have exited.
        foreach (var l in loggers) foreach (int pid in Workers(l.Port)) try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
        foreach (var l in loggers) l.Dispose();
        foreach (var p in started) try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
        // The delete is skipped with an IOException if a file is still in use.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    static string FindRoot()
    {
        // Walks up from the test binaries to the folder holding Parts.sln, so tests must run
        // inside that tree.
        string d = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "Parts.sln"))) d = Path.GetDirectoryName(d);
        return d;
    }

    // mono <exe> args, with the run environment: TEMP and HOME (its Desktop) in this test's folder.
    Process Start(string exe, string args, List<string> sink)
    {
        // The exe path is quoted to survive spaces. Stdin is redirected so Logger.Dispose can send
        // "quit".
        var si = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
        {
            UseShellExecute = false, WorkingDirectory = dir, RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        si.EnvironmentVariables["TEMP"] = dir;
        si.EnvironmentVariables["HOME"] = dir;
        // Local time is set to JST, matching the +9 h conversions in the assertions.
        si.EnvironmentVariables["TZ"] = "Asia/Tokyo";
        // Lets Mono resolve Windows-style paths, with backslashes and any letter case.
        si.EnvironmentVariables["MONO_IOMAP"] = "all";
        // Preloads a library from the logger's build into each process started here.
        si.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs/logger/bin/ptyioctl.so");
        var p = Process.Start(si);
        started.Add(p);
        // One handler serves both stdout and stderr. Null Data marks the end of a stream. Events
        // arrive on pool threads, so the sink is locked, as Since and Mark also lock it.
        DataReceivedEventHandler h = (s, e) => { if (e.Data != null) lock (sink) sink.Add(e.Data); };
        p.OutputDataReceived += h;
        p.ErrorDataReceived += h;
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    Process App(string args) => Start(Exe, args, appOut);

    /// <summary>
    /// Holds a logger process, its output lines and the port path it reported.
    /// </summary>
    class Logger : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public Process P;
        public string Port;
        /// <summary>
        /// Since(mark) returns only the lines after a count taken with Mark, so each check sees one
        /// pass's output.
        /// </summary>
        public string Since(int mark) { lock (Lines) return string.Join("\n", Lines.Skip(mark)); }
        public int Mark() { lock (Lines) return Lines.Count; }
        public void Dispose()
        {
            try { P.StandardInput.WriteLine("quit"); } catch (IOException) { }
            // If the logger does not quit within 3 s it is killed, and its port path is deleted
            // here.
            if (!P.WaitForExit(3000)) { P.Kill(); if (Port != null) File.Delete(Port); }
        }
    }

    // A stand-in logger, linked as the first free /dev/ttyUSB<n> (or in the test folder without root).
    Logger Plug(string args)
    {
        // Registered before starting, so Dispose still covers the logger if the ready wait fails.
        var l = new Logger();
        loggers.Add(l);
        // Without a writable /dev, --port places the link at ttyUSB0 in the test folder.
        l.P = Start(LoggerExe, args + (DevWritable ? "" : " --port " + dir + "/ttyUSB0"), l.Lines);
        Until("the stand-in logger ready", 20, () => l.Since(0).Contains("ready"));
        // Takes the first "port=" line and strips its five-character prefix.
        l.Port = l.Since(0).Split('\n').First(s => s.StartsWith("port=")).Substring(5);
        return l;
    }

    void Until(string what, int sec, Func<bool> done)
    {
        // Polls every 300 ms. The condition is checked before the deadline, so success on the last
        // poll still passes.
        for (var end = DateTime.Now.AddSeconds(sec); !done(); Thread.Sleep(300))
        {
            if (DateTime.Now > end)
            {
                string log;
                // The last 15 app lines (fewer if there are fewer), plus the last 10 lines of each
                // logger.
                lock (appOut) log = string.Join("\n", appOut.Skip(Math.Max(0, appOut.Count - 15)));
                Assert.Fail(what + ": not within " + sec + " s\n" + log + "\n" + string.Join("\n", loggers.Select(l => l.Since(Math.Max(0, l.Mark() - 10)))));
            }
        }
    }

    static string Xdo(string args)
    {
        // Output is read as UTF-8 because the window names are Japanese.
        var si = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        using (var p = Process.Start(si))
        {
            // Output is read to the end before waiting, so a full pipe cannot stall xdotool.
            string s = p.StandardOutput.ReadToEnd();
            p.WaitForExit(10000);
            return s;
        }
    }

    // The visible window (control) whose text is `name`; xdotool reads _NET_WM_NAME as UTF-8.
    static string Win(string name) =>
        Xdo("search --onlyvisible --name .").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault(id => Xdo("getwindowname " + id).TrimEnd('\n') == name);

    /// <summary>
    /// Clicks at (x, y) inside the named window, then runs any extra xdotool commands in `then`,
    /// such as typing. It returns false when the window is absent, so Until can retry.
    /// </summary>
    static bool Click(string name, int x = 8, int y = 8, string then = "")
    {
        string id = Win(name);
        if (id != null) Xdo("mousemove --window " + id + " " + x + " " + y + " sleep 0.2 click 1 " + then);
        return id != null;
    }

    /// <summary>
    /// Reads n bytes most significant first; 02 2B with n = 2 gives 555.
    /// </summary>
    static uint BE(byte[] b, int o, int n) { uint v = 0; for (int i = 0; i < n; i++) v = v << 8 | b[o + i]; return v; }

    [Fact]
    public void DownloadWritesTheServedTrackAsMivaliaAndItsOutfileLine()
    {
        const int n = 30;
        var ic = CultureInfo.InvariantCulture;
        // 30 points one second apart: latitude rises 1e-4, longitude 1.5e-4, speed 50 + i km/h and
        // height 500 + 0.5i m.
        var pts = Enumerable.Range(0, n).Select(i => new { utc = 1700000000 + i, lat = 35.37 + i * 1e-4, lon = 138.93 + i * 1.5e-4, kmh = 50.0 + i, h = 500 + i * 0.5 }).ToList();
        File.WriteAllLines(Path.Combine(dir, "track.csv"), pts.Select(p => string.Format(ic, "{0},{1},{2},{3},{4}", p.utc, p.lat, p.lon, p.kmh, p.h)));
        // The logger serves track.csv, given with --track, as its log.
        var logger = Plug("--model TSI_747PROj --track " + dir + "/track.csv");
        // A user list naming the logger's MAC without a name: not a registered user, saved as any other.
        Directory.CreateDirectory(Path.Combine(dir, "dp3kiosk"));
        File.WriteAllText(Path.Combine(dir, "dp3kiosk/mactouser.csv"), "001C88A1B2C3\r\n");

        // Two downloads: the default one, then with "low".
        foreach (string mode in new[] { "", "low " })
        {
            int mark = logger.Mark();
            var app = App("-g test " + mode + logger.Port);
            Until("download " + mode, 45, () => app.HasExited);
            Assert.Equal(0, app.ExitCode);
            // low: the whole download at 115200, no speed change
            Assert.Equal(mode == "", logger.Since(mark).Contains("baud=921600"));

            // outfile.txt holds a single line. Path.Combine keeps it unchanged if it is absolute.
            string[] outfile = File.ReadAllLines(Path.Combine(dir, "dp3kiosk/outfile.txt"));
            Assert.Single(outfile);
            string file = Path.Combine(dir, "dp3kiosk", outfile[0]);
            byte[] b = File.ReadAllBytes(file);
            // The file is deleted so the second pass writes a new one.
            File.Delete(file);
            Assert.Equal(0x1100, BitConverter.ToInt32(b, 0));                     // with height (mask 0000003F)
            Assert.Equal(n * 16 + 256, BitConverter.ToInt32(b, 12));
            Assert.Equal("001C88A1B2C3", Encoding.ASCII.GetString(b, 32, 12));
            Assert.Equal(256 + 16 * n, b.Length);
            for (int i = 0; i < n; i++)
            {
                int o = 256 + 16 * i;
                // 1700000000 is 22:13:20 UTC, which is 07:13:20 JST, stored as 713200.
                DateTime jst = new DateTime(1970, 1, 1).AddSeconds(pts[i].utc + 9 * 3600);
                Assert.Equal((uint)(jst.Hour * 100000 + jst.Minute * 1000 + jst.Second * 10), BE(b, o, 4));
                Assert.InRange((int)BE(b, o + 4, 4) - (int)(pts[i].lon * 460800), -2, 2);
                Assert.InRange((int)BE(b, o + 8, 4) - (int)(pts[i].lat * 460800), -2, 2);
                Assert.InRange((int)BE(b, o + 12, 2) - (int)(pts[i].kmh * 10), -2, 2);
                // Height is stored ×10, so 500 m is 5000.
                Assert.InRange((int)BE(b, o + 14, 2) - (int)(pts[i].h * 10), -1, 1);
            }
        }
    }

    [Fact]
    public void EraseEmptiesTheLoggersLog()
    {
        var logger = Plug("--model TSI_747PROj");
        // -i erases the log; the logger must then report its record address as 0.
        var app = App("-i " + logger.Port);
        Until("erase", 45, () => app.HasExited);
        Assert.Equal(0, app.ExitCode);
        Assert.Contains("erased\nrcd_adr=0", logger.Since(0));
        Assert.False(File.Exists(Path.Combine(dir, "dp3kiosk/outfile.txt")));
    }

    [Fact]
    public void UnlistedGl770IsRefusedAndNothingIsWritten()
    {
        // A GL-770 with serial 7700999, which the app refuses.
        var logger = Plug("--model GL-770 --serial 7700999");
        var app = App("-g test " + logger.Port);
        // the registration dialog (its licence server is out of reach): Cancel
        Until("registration dialog", 45, () => Click("キャンセル"));
        Until("exit", 20, () => app.HasExited);
        Assert.Contains("PMTK182,7,0,800", logger.Since(0));                      // the log was read ...
        Assert.Empty(Directory.GetFiles(dir, "*.mivalia", SearchOption.AllDirectories)); // ... and not saved
        Assert.False(File.Exists(Path.Combine(dir, "dp3kiosk/outfile.txt")));
        // Neither dp3kiosk nor the folder root may hold an outfile.txt.
        Assert.False(File.Exists(Path.Combine(dir, "outfile.txt")));
    }

    [Fact]
    public void UnsupportedModelIsNamedInLoggerInfoOnTheDesktop()
    {
        var logger = Plug("--model TSI_999X");
        var app = App("-g test " + logger.Port);
        Until("the message", 45, () => Click("OK"));
        Until("exit", 20, () => app.HasExited);
        // logger_info.txt is read in code page 932 (Shift_JIS). Its second line names the model.
        string[] info = File.ReadAllLines(Path.Combine(dir, "Desktop/logger_info.txt"), Encoding.GetEncoding(932));
        Assert.Equal("TSI_999X", info[1]);
        Assert.Empty(Directory.GetFiles(dir, "*.mivalia", SearchOption.AllDirectories));
    }

    [Fact]
    public void TrayServerAsksForTheNewLoggerAndItsWorkerDownloadsIt()
    {
        // Requires root, because the logger must link under /dev.
        Assert.True(DevWritable, "the server watches /dev/ttyUSB*, where the stand-in links only as root");
        // Started with no arguments, the app runs as the tray server.
        var server = App("");
        Until("server window", 30, () => Click("1.すべてのGPSを外し、このボタンを押してください。"));
        // Pauses after the first button before pressing the next.
        Thread.Sleep(1500);
        Assert.True(Click("3.GPSの接続受付を開始する"));
        // Accepting has started once the button text changes to its [STOP] form.
        Until("timer started", 10, () => Win("[STOP]3.GPSの接続受付を停止する") != null);

        // The logger is plugged in only after accepting begins, so the server sees it appear.
        var logger = Plug("--model TSI_747PROj");
        Until("logger-number dialog", 20, () => Win(logger.Port + "のロガー番号入力") != null);
        Assert.True(Click("ロガー番号", 180, 6, "type --delay 50 12"));           // into the number box beside the label
        Assert.True(Click("OK"));

        // the worker, started with the number typed, asks where to save (no "test" id)
        Until("save dialog of the worker", 40, () => Click("File name:", 150, 10, "type --delay 30 tray.mivalia"));
        // Exactly one worker runs for this port, and its command line carries the typed number
        // after -g.
        Assert.Contains(" -g 12 " + logger.Port, Cmdline(Workers(logger.Port).Single()));
        Assert.True(Click("Save"));
        string saved = Path.Combine(dir, "dp3kiosk/tray.mivalia"), outfile = Path.Combine(dir, "dp3kiosk/outfile.txt");
        Until("worker saved", 20, () => File.Exists(outfile));
        // outfile.txt names the full path of the file just saved.
        Assert.Equal(saved, File.ReadAllLines(outfile).Single());
        // With no --track, the logger serves 40 points.
        Assert.Equal(256 + 16 * 40, new FileInfo(saved).Length);                   // 40 points served
        Assert.Contains("PMTK182,7,0,800", logger.Since(0));
        Until("worker exit", 20, () => Workers(logger.Port).Length == 0);
        // The tray server keeps running after its worker exits.
        Assert.False(server.HasExited);
    }

    static string Cmdline(int pid)
    {
        // /proc cmdline separates arguments with NULs, which become spaces. A process that has
        // gone gives "".
        try { return File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' '); } catch (Exception) { return ""; }
    }

    // Worker children of the tray server (not started by the test) for this port.
    static int[] Workers(string port) => port == null ? new int[0] : Directory.GetDirectories("/proc")
        .Select(d => int.TryParse(Path.GetFileName(d), out int pid) ? pid : 0)
        .Where(pid => pid > 0 && Cmdline(pid).Contains("LAP_ZallaLix.exe") && Cmdline(pid).TrimEnd().EndsWith(" " + port)).ToArray();
}
