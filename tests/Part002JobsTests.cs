using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using jp.mivalia.cr.model;
using jp.mivalia.dp3x;
using jp.mivalia.qualator.gpsutils;
using Xunit;

// 002's library jobs that no program starts (J3-J14); joins the current-directory collection like Part002Tests.
[Collection("CurrentDirectory")]
public class Part002JobsTests
{
    const long Lat128 = 16358400, Lon128 = 64281600;   // 35.5 N, 139.5 E in 1/128 arc-second

    static string NewDir()
    {
        string d = Path.Combine(Path.GetTempPath(), "p002j-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    static long Ms(int y, int mo, int d, int h, int mi, int s, int ms) =>
        new DateTimeOffset(y, mo, d, h, mi, s, ms, TimeSpan.Zero).ToUnixTimeMilliseconds();

    static readonly double UX = 128 / (30.92 * Math.Cos(35.5 * Math.PI / 180)), UY = 128 / 31.0;   // 1/128" per metre

    // circuit.mivalia (DP3) on 1 May 2024 from 10:00 JST: 5 s standing, 6 laps of a 100 m circle at
    // 72 km/h, 30 s standing; poi.dat with the course "testpark" on the circle's centre, timing lines
    // across its east (0, start/finish) and west (1) sides.
    static string WriteCircuit(string dir)
    {
        int n = 25 + 943 + 150;
        var b = new byte[256 + 16 * n];
        Action<int, int> le = (o, v) => BitConverter.GetBytes(v).CopyTo(b, o);
        Action<int, int, int> be = (o, v, len) => { for (int i = 0; i < len; i++) b[o + i] = (byte)(v >> 8 * (len - 1 - i)); };
        le(0, 0x100); le(12, b.Length); le(128, 256); le(132, b.Length); le(136, 20240501); le(140, 256);
        Encoding.ASCII.GetBytes(new string('0', 16) + "00AABBCCDDEE").CopyTo(b, 16);
        double th = -Math.PI / 2;
        for (int i = 0; i < n; i++)
        {
            bool moving = i >= 25 && i < 25 + 943;
            if (moving) th += 0.04;
            int o = 256 + 16 * i, t = 360000 + 2 * i;
            be(o, t / 36000 * 100000 + t / 600 % 60 * 1000 + t % 600, 4);
            be(o + 4, (int)Math.Round(Lon128 + 100 * Math.Cos(th) * UX), 4);
            be(o + 8, (int)Math.Round(Lat128 + 100 * Math.Sin(th) * UY), 4);
            be(o + 12, moving ? 720 : 0, 2);
        }
        string log = Path.Combine(dir, "circuit.mivalia");
        File.WriteAllBytes(log, b);
        Func<double, double, string> pt = (x, y) => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{0:F7},{1:F7}", 139.5 + x * UX / 460800, 35.5 + y * UY / 460800);
        using (var z = new ZipArchive(File.Create(Path.Combine(dir, "poi.dat")), ZipArchiveMode.Create))
        using (var w = new StreamWriter(z.CreateEntry("testpark.dvp").Open()))
            w.Write(";poi,testpark,0,1\r\n;cp," + pt(0, 0) + "\r\n0," + pt(80, 0) + "," + pt(120, 0) + "\r\n1," + pt(-120, 0) + "," + pt(-80, 0) + "\r\n");
        return log;
    }

    static List<CrCarInfo> Drain(Func<CrCarInfo> next)
    {
        var l = new List<CrCarInfo>();
        for (CrCarInfo ci; (ci = next()) != null && l.Count < 100; ) l.Add(ci);
        return l;
    }

    [Fact]
    public void DbnRecordsComeBackAsSamplesByChannelNameAcrossMidnight()
    {
        string path = Path.Combine(NewDir(), "drift.dbn");
        var ms = new MemoryStream();
        byte[] head = Encoding.ASCII.GetBytes("DriftBox data file\r\nFile created on 30/04/2024\r\nsats(1)\r\ntime(3)\r\nlat(4)\r\n" +
            "long(4)\r\nvelocity(2)\r\nheading(2)\r\nheight(3)\r\ncrc(2)\r\n[DATA]\r\n$");
        ms.Write(head, 0, head.Length);
        Action<long, int> be = (v, n) => { for (int i = n - 1; i >= 0; i--) ms.WriteByte((byte)(v >> 8 * i)); };
        foreach (int cs in new[] { 8639990, 10, 30 })   // 23:59:59.90, then 00:00:00.10 and .30 of the next day
        {
            be(9, 1); be(cs, 3); be(213000000, 4); be(-837000000, 4); be(3600, 2); be(9000, 2); be(1250, 3); be(0xABCD, 2);
        }
        be(9, 1);   // a record cut short at the end
        File.WriteAllBytes(path, ms.ToArray());

        var conv = new DbnConverter();
        conv.parse(path);
        var recs = Drain(conv.getCrCarInfo);
        conv.close();
        Assert.Equal(new[] { Ms(2024, 4, 30, 23, 59, 59, 900), Ms(2024, 5, 1, 0, 0, 0, 100), Ms(2024, 5, 1, 0, 0, 0, 300) },
            recs.Select(r => r.getUnixtime()));
        Assert.All(recs, r =>
        {
            Assert.Equal(Lat128, r.getLatY128());
            Assert.Equal(Lon128, r.getLonX128());
            Assert.Equal(36f, r.getSpdKmh());
            Assert.Equal(90, r.getDeg());
            Assert.Equal(12.5f, r.getHeight());
        });
    }

    // One MTK record: UTC, valid, lat, lon, height, speed, track, ms (format bits 0-6 and 18), then '*' and an XOR.
    static byte[] MtkRecord(int utc, double lat, float kmh, ushort ms)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(utc); w.Write((ushort)2); w.Write(lat); w.Write(139.5); w.Write(12.5f); w.Write(kmh); w.Write(90f); w.Write(ms);
        byte x = 0;
        foreach (byte c in m.ToArray()) x ^= c;
        w.Write((byte)'*'); w.Write(x);
        return m.ToArray();
    }

    [Fact]
    public void RawMtkBinGivesEachRecordAndSkipsFillerUpToTheNextMarker()
    {
        string path = Path.Combine(NewDir(), "log.bin");
        var hdr = new byte[0x200];
        BitConverter.GetBytes(0x4007Fu).CopyTo(hdr, 2);   // the format word: bits 0-6 and 18
        var b = new List<byte>(hdr);
        b.AddRange(MtkRecord(1714521600, 35.5, 36f, 200));
        b.AddRange(MtkRecord(1714521600, 35.5001, 40f, 400));
        b.AddRange(Enumerable.Repeat((byte)0xFF, 20));
        b.AddRange(MtkRecord(1, 1, 1, 1));   // inside the filler: skipped
        b.AddRange(new byte[] { 0x2A, 0xBB, 0xBB, 0xBB, 0xBB });
        b.AddRange(MtkRecord(1714521601, 35.5002, 44f, 0));
        b.AddRange(MtkRecord(1714521602, 35.5, 1f, 0).Take(10));   // cut short
        File.WriteAllBytes(path, b.ToArray());

        var conv = new DsMtkConverter();
        conv.prepare(path);
        var recs = Drain(conv.getCrCarInfo);
        conv.close();
        long t0 = 1714521600000L;
        Assert.Equal(new[] { t0 + 200, t0 + 400, t0 + 1000 }, recs.Select(r => r.getUnixtime()));
        Assert.Equal(new[] { Lat128, Lat128 + 46, Lat128 + 92 }, recs.Select(r => r.getLatY128()));
        Assert.Equal(new[] { 36f, 40f, 44f }, recs.Select(r => r.getSpdKmh()));
        Assert.All(recs, r => { Assert.Equal(Lon128, r.getLonX128()); Assert.Equal(12.5f, r.getHeight()); });
    }

    [Fact]
    public void VboSamplesAreResampledTo200Ms()
    {
        string path = Path.Combine(NewDir(), "run.vbo");
        File.WriteAllText(path, "File created on 01/05/2024 at 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\n" +
            "velocity kmh\r\n\r\n[column names]\r\nsats time lat long velocity heading height\r\n[data]\r\n" +
            "008 010000.10 +02130.00000 -08370.00000 030.000 090.00 +00012.50\r\n" +
            "008 010000.40 +02130.00300 -08370.00000 060.000 090.00 +00012.50\r\n" +
            "008 010000.70 +02130.00600 -08370.00000 090.000 090.00 +00012.50\r\n");
        var conv = new VboConverter();
        conv.parse(path);
        var recs = Drain(conv.getCrCarInfo5Hz);
        conv.dispose();
        long t = Ms(2024, 5, 1, 1, 0, 0, 200);
        Assert.Equal(new[] { t, t + 200, t + 400 }, recs.Select(r => r.getUnixtime()));
        Assert.Equal(new[] { 40f, 60f, 80f }, recs.Select(r => (float)Math.Round(r.getSpdKmh(), 3)));
        // 0.003' of latitude is 23.04 units: 1/3 and 2/3 of the way between the samples, truncated.
        Assert.Equal(new[] { Lat128 + 7, Lat128 + 23, Lat128 + 38 }, recs.Select(r => r.getLatY128()));
        Assert.All(recs, r => Assert.Equal(Lon128, r.getLonX128()));
    }

    [Fact]
    public void ReportGivesJsIndexAndPdfWithCourseFigureAndGraphsOnThePage()
    {
        string dir = NewDir(), cwd = Environment.CurrentDirectory, dp3x = Path.Combine(dir, "circuit.dp3x");
        try
        {
            Dp3xManager.convertDp3ToDp3x(WriteCircuit(dir), dp3x);
            Environment.CurrentDirectory = dir;
            var la = new LaplaceAnalyzer(dp3x);
            la.setIsColor(true);
            la.splitDp3ByStopAndGo(20, 20);
            LaplaceAnalyzer.writeResultToFile(la);
            string prefix = (string)la.getOutputBaseNames().get(0);
            Assert.StartsWith("//20110707-01\r\nfunction rundata() { return [[\"circuit(best)\",[[", File.ReadAllText(prefix + ".js"));
            Assert.Contains("function laptimes() { return [\r\n[\"circuit\",", File.ReadAllText(prefix + ".js"));
            Assert.Contains(prefix + ".js", File.ReadAllText(prefix + "index.html"));

            byte[] pdf = File.ReadAllBytes(prefix + ".pdf");
            string raw = Encoding.GetEncoding(28591).GetString(pdf);
            Assert.StartsWith("%PDF", raw);
            Assert.Contains("/HeiseiKakuGo-W5", raw);
            Assert.Contains("/UniJIS-UCS2-H", raw);
            // Every text and path point lies on its page: the course figure (timing lines in red,
            // run lines) and the four graphs, then the lap tables.
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            var labels = new List<string>();
            bool redLines = false;
            for (int p = 1; p <= reader.NumberOfPages; p++)
            {
                string c = Encoding.GetEncoding(28591).GetString(reader.GetPageContent(p));
                redLines |= c.Contains("1 0.50196 0.50196 RG");
                labels.AddRange(Regex.Matches(c, @"\(([A-Za-z][^)]*)\)Tj").Cast<Match>().Select(m => m.Groups[1].Value));
                foreach (Match m in Regex.Matches(c, @"(-?[\d.]+) (-?[\d.]+) (?:m|l|Tm)\b"))
                {
                    Assert.InRange(double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 0, 595.3);
                    Assert.InRange(double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), 0, 842);
                }
            }
            Assert.True(redLines);
            Assert.Equal(new[] { "Lat.[G]", "Lon.[G]", "Runtime [sec]", "Speed [km/h]" }, labels.Distinct().OrderBy(l => l, StringComparer.Ordinal));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    static string RepoFile(string rel)
    {
        for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, rel))) return Path.Combine(d.FullName, rel);
        throw new FileNotFoundException(rel);
    }

    [Fact]
    public void ShareUploadSendsTheRunsZipAndFieldsToTheShareServer()
    {
        string dir = NewDir(), store = Path.Combine(dir, "store"), cwd = Environment.CurrentDirectory;
        string log = WriteCircuit(dir);
        var server = Process.Start(new ProcessStartInfo("mono", "\"" + RepoFile("stubs/sharelog/bin/Debug/ShareLog.exe") + "\" \"" + store + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            Assert.True(server.StandardOutput.ReadLine()?.StartsWith("sharelog: listening"), "the share server did not start (port 80 taken?)");
            System.Threading.Tasks.Task.Run(() => server.StandardOutput.ReadToEnd());
            Environment.CurrentDirectory = dir;
            var share = ShareInfoMgr.getInstance();
            share.setUserId("tester");
            share.setNewQueue(log);
            share.waitWorkerJoin();
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            server.Kill();
            server.WaitForExit();
        }
        // One run: its fields and its zip, stored under unixtime.lonx128.laty128.md5.
        string txt = Directory.GetFiles(store, "*.txt").Single();
        var f = File.ReadAllLines(txt).Select(l => l.Split('=')).ToDictionary(a => a[0], a => a[1]);
        Assert.Equal(Path.GetFileNameWithoutExtension(txt), string.Join(".", f["unixtime"], f["lonx128"], f["laty128"], f["md5"]));
        Assert.Equal("tester", f["id"]);
        Assert.Equal("testpark", f["poi"]);
        Assert.Equal("3", f["lapnum"]);
        Assert.InRange(int.Parse(f["lapx1000"]), 31000, 32000);   // a 628 m lap at 72 km/h
        Assert.Equal(((int.Parse(f["lonx128"]) + int.Parse(f["laty128"])) / 3.73).ToString("F0"), f["upkey"]);
        string name = Path.GetFileNameWithoutExtension(txt);
        using (var z = ZipFile.OpenRead(Path.ChangeExtension(txt, ".zip")))
            Assert.Equal(new[] { ".1.dp3x", ".2.dp3x", ".3.dp3x", ".dp3x", ".js", "index.html" },
                z.Entries.Select(e => e.FullName.Substring(name.Length)).OrderBy(e => e, StringComparer.Ordinal));
        Assert.Equal(new[] { name + ".zip" }, Directory.GetFiles(dir, name + "*").Select(Path.GetFileName));   // zipped files are removed
    }

    [Fact]
    public void AccountUploadFailsWithAnIoErrorAndNoResultUrlWhenTheSignInServiceIsOutOfReach()
    {
        string file = Path.Combine(NewDir(), "run.dp3x");
        File.WriteAllBytes(file, new byte[64]);
        var client = new Dp3HttpClient();
        Assert.Equal("", client.getResultUrlAutomationFromFileUpload(file, "user@example.com", "secret"));
        Assert.Equal(Dp3HttpClient.ERR_IOEXCEPTION, client.getStatusCode());
    }
}
