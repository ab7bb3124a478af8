/*
 * Runs library jobs through their public entry points and checks what comes out: readers for .dbn,
 * raw MTK binary and VBO logs that hand back CrCarInfo samples, the report writer, the share
 * upload against a locally started server, an account upload that cannot connect, MTK dump
 * conversion, position calibration, the live lap timer, the NMEA command channel and debug
 * logging. Small builders write each input format byte by byte with known values, so each
 * assertion traces back to a record. Circuit logs, directories and unit constants come in through
 * the static import. Tests that change the current directory put it back in a finally block, and
 * the xUnit collection keeps them from running in parallel with others that do the same.
 */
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
using static Part002Tests;

// 002's library jobs that no program starts (J3-J14); joins the current-directory collection like Part002Tests.
[Collection("CurrentDirectory")]
public class Part002JobsTests
{
    /// <summary>
    /// One unit is 1/460800 of a degree (3600 × 128), so 35.5 × 460800 = 16358400 and 139.5 ×
    /// 460800 = 64281600; the sample files below are built to land exactly on these.
    /// </summary>
    const long Lat128 = 16358400, Lon128 = 64281600;   // 35.5 N, 139.5 E in 1/128 arc-second

    /// <summary>
    /// Milliseconds since the Unix epoch for a UTC wall-clock time, the form getUnixtime returns.
    /// </summary>
    static long Ms(int y, int mo, int d, int h, int mi, int s, int ms) =>
        new DateTimeOffset(y, mo, d, h, mi, s, ms, TimeSpan.Zero).ToUnixTimeMilliseconds();

    // Degrees of a point x metres east and y metres north of 139.5 E, 35.5 N.
    static string Deg(double x, double y) => string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0:F7},{1:F7}", 139.5 + x * UnitsPerMX / 460800, 35.5 + y * UnitsPerMY / 460800);

    // circuit.mivalia (Part002Tests' circle) and poi.dat with the course "testpark" on the circle's centre.
    static string WriteCircuit(string dir)
    {
        string log = Path.Combine(dir, "circuit.mivalia");
        WriteDp3(log, Circuit(), 20240501, 0);
        WritePoiDat(dir, "testpark", CpLon, CpLat);
        return log;
    }

    static long[][] ReadDp3(string path)
    {
        // Points are read back through LaplaceAnalyzer, so a written file is checked as the
        // analyzer sees it; each row holds time in ms, longitude and latitude in 1/460800°, and
        // speed in km/h × 10.
        var rmc = new LaplaceAnalyzer(path).m_RmcArray;
        return Enumerable.Range(0, rmc.size()).Select(i => (AsGpsRmcLeaf)rmc.get(i))
            .Select(p => new long[] { p.mMillis, p.m_LonX128, p.m_LatY128, p.m_SpdKmhx10 }).ToArray();
    }

    static List<CrCarInfo> Drain(Func<CrCarInfo> next)
    {
        var l = new List<CrCarInfo>();
        // Stops at null or after 100 samples, so a reader that never signals its end fails an
        // assertion instead of hanging the run.
        for (CrCarInfo ci; (ci = next()) != null && l.Count < 100; ) l.Add(ci);
        return l;
    }

    // DriftBox .dbn of the given day: per record UTC 1/100 s of the day, lat and long (minutes x 100000, long
    // positive west), km/h x 100, heading 90, height x 100; then a record cut short at the end.
    internal static void WriteDbn(string path, string ddmmyyyy, IEnumerable<(int cs, long lat, long lon, int v, int h)> recs)
    {
        var ms = new MemoryStream();
        byte[] head = Encoding.ASCII.GetBytes("DriftBox data file\r\nFile created on " + ddmmyyyy + "\r\nsats(1)\r\ntime(3)\r\nlat(4)\r\n" +
            "long(4)\r\nvelocity(2)\r\nheading(2)\r\nheight(3)\r\ncrc(2)\r\n[DATA]\r\n$");
        ms.Write(head, 0, head.Length);
        // Writes the low n bytes of v, most significant first: be(0xABCD, 2) gives AB then CD, and
        // be(9000, 2) gives 0x23 then 0x28.
        Action<long, int> be = (v, n) => { for (int i = n - 1; i >= 0; i--) ms.WriteByte((byte)(v >> 8 * i)); };
        foreach (var r in recs)
        {
            // Each record is 21 bytes: sats, time, lat, long, velocity, heading, height and a
            // fixed crc field, sized as the header's field list gives them.
            be(9, 1); be(r.cs, 3); be(r.lat, 4); be(r.lon, 4); be(r.v, 2); be(9000, 2); be(r.h, 3); be(0xABCD, 2);
        }
        // A lone sats byte with nothing after it is the cut-short record that the reader has to
        // ignore.
        be(9, 1);
        File.WriteAllBytes(path, ms.ToArray());
    }

    [Fact]
    public void DbnRecordsComeBackAsSamplesByChannelNameAcrossMidnight()
    {
        string path = Path.Combine(NewDir(), "drift.dbn");
        // 23:59:59.90, then 00:00:00.10 and .30 of the next day
        WriteDbn(path, "30/04/2024", new[] { 8639990, 10, 30 }.Select(cs => (cs, 213000000L, -837000000L, 3600, 1250)));

        // 213000000 is 2130.00000 minutes, or 35.5°, and −837000000 is 8370 minutes east under the
        // west-positive rule, so both map onto Lat128 and Lon128; 3600 and 1250 give 36 km/h and
        // 12.5 m.
        var conv = new DbnConverter();
        conv.parse(path);
        var recs = Drain(conv.getCrCarInfo);
        conv.close();
        // 8639990 hundredths is 86399.90 s, the last tenth of a second of the file's day; the
        // smaller times 10 and 30 that follow must be read as past midnight, so their dates move
        // on by one day.
        Assert.Equal(new[] { Ms(2024, 4, 30, 23, 59, 59, 900), Ms(2024, 5, 1, 0, 0, 0, 100), Ms(2024, 5, 1, 0, 0, 0, 300) },
            recs.Select(r => r.getUnixtime()));
        Assert.All(recs, r =>
        {
            Assert.Equal(Lat128, r.getLatY128());
            Assert.Equal(Lon128, r.getLonX128());
            Assert.Equal(36f, r.getSpdKmh());
            // A heading written as 9000 comes back as 90, which makes the stored value hundredths
            // of a degree.
            Assert.Equal(90, r.getDeg());
            Assert.Equal(12.5f, r.getHeight());
        });
    }

    // One MTK record: UTC, valid, lat, lon, height, speed, track, ms (format bits 0-6 and 18), then '*' and an XOR.
    internal static byte[] MtkRecord(int utc, double lat, float kmh, ushort ms)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        // Field sizes 4+2+8+8+4+4+4+2 give 36 bytes, then '*' and the XOR of those 36 bytes, 38
        // bytes in all.
        w.Write(utc); w.Write((ushort)2); w.Write(lat); w.Write(139.5); w.Write(12.5f); w.Write(kmh); w.Write(90f); w.Write(ms);
        byte x = 0;
        // m.ToArray() is taken before '*' is written, so the checksum covers only the fields.
        foreach (byte c in m.ToArray()) x ^= c;
        w.Write((byte)'*'); w.Write(x);
        return m.ToArray();
    }

    [Fact]
    public void RawMtkBinGivesEachRecordAndSkipsFillerUpToTheNextMarker()
    {
        string path = Path.Combine(NewDir(), "log.bin");
        var hdr = new byte[0x200];
        // The format word is stored little-endian at offset 2 of the 0x200-byte header; 0x4007F
        // sets bits 0-6 and 18, the eight fields that MtkRecord writes.
        BitConverter.GetBytes(0x4007Fu).CopyTo(hdr, 2);   // the format word: bits 0-6 and 18
        var b = new List<byte>(hdr);
        b.AddRange(MtkRecord(1714521600, 35.5, 36f, 200));
        b.AddRange(MtkRecord(1714521600, 35.5001, 40f, 400));
        b.AddRange(Enumerable.Repeat((byte)0xFF, 20));
        // This record is well formed with a correct checksum, so only the filler handling can drop
        // it; reading has to pick up again after the five bytes that open with 0x2A.
        b.AddRange(MtkRecord(1, 1, 1, 1));   // inside the filler: skipped
        b.AddRange(new byte[] { 0x2A, 0xBB, 0xBB, 0xBB, 0xBB });
        b.AddRange(MtkRecord(1714521601, 35.5002, 44f, 0));
        // Only 10 of the 38 bytes are kept: an incomplete record at the end must yield no sample.
        b.AddRange(MtkRecord(1714521602, 35.5, 1f, 0).Take(10));   // cut short
        File.WriteAllBytes(path, b.ToArray());

        var conv = new DsMtkConverter();
        conv.prepare(path);
        var recs = Drain(conv.getCrCarInfo);
        conv.close();
        long t0 = 1714521600000L;
        // Each time is the UTC second in ms plus the MS field: +200, then +400, then the next
        // second's +1000 + 0.
        Assert.Equal(new[] { t0 + 200, t0 + 400, t0 + 1000 }, recs.Select(r => r.getUnixtime()));
        // 0.0001° is 46.08 units and 0.0002° is 92.16 units, truncated to 46 and 92.
        Assert.Equal(new[] { Lat128, Lat128 + 46, Lat128 + 92 }, recs.Select(r => r.getLatY128()));
        Assert.Equal(new[] { 36f, 40f, 44f }, recs.Select(r => r.getSpdKmh()));
        Assert.All(recs, r => { Assert.Equal(Lon128, r.getLonX128()); Assert.Equal(12.5f, r.getHeight()); });
    }

    // VBO of 1 May 2024: per sample UTC hhmmss.ss, lat and long (minutes, long positive west), km/h, heading 90, height 12.5.
    internal static void WriteVbo(string path, IEnumerable<(double hms, double lat, double lon, double v)> recs) =>
        File.WriteAllText(path, "File created on 01/05/2024 at 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\n" +
            "velocity kmh\r\n\r\n[column names]\r\nsats time lat long velocity heading height\r\n[data]\r\n" + string.Concat(recs.Select(r =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "008 {0:000000.00} {1:+00000.00000;-00000.00000} {2:+00000.00000;-00000.00000} {3:000.000} 090.00 +00012.50\r\n", r.hms, r.lat, r.lon, r.v))));

    [Fact]
    public void VboSamplesAreResampledTo200Ms()
    {
        string path = Path.Combine(NewDir(), "run.vbo");
        // Samples fall at 01:00:00.10, .40 and .70 UTC (written as 010000.10 and so on), with
        // latitude 2130 minutes = 35.5° and longitude −8370 minutes, which is east under the
        // west-positive rule.
        WriteVbo(path, new[] { (10000.1, 2130.0, -8370.0, 30.0), (10000.4, 2130.003, -8370.0, 60.0), (10000.7, 2130.006, -8370.0, 90.0) });
        var conv = new VboConverter();
        conv.parse(path);
        var recs = Drain(conv.getCrCarInfo5Hz);
        conv.dispose();
        // The first 200 ms slot inside the samples is .20; .80 would lie past the last sample at
        // .70, so three slots come back.
        long t = Ms(2024, 5, 1, 1, 0, 0, 200);
        Assert.Equal(new[] { t, t + 200, t + 400 }, recs.Select(r => r.getUnixtime()));
        // Speed is interpolated linearly: at .20, a third of the way from 30 to 60 gives 40; .40
        // falls on a sample and gives 60; at .60, two thirds of the way from 60 to 90 gives 80.
        Assert.Equal(new[] { 40f, 60f, 80f }, recs.Select(r => (float)Math.Round(r.getSpdKmh(), 3)));
        // 0.003' of latitude is 23.04 units: 1/3 and 2/3 of the way between the samples, truncated.
        Assert.Equal(new[] { Lat128 + 7, Lat128 + 23, Lat128 + 38 }, recs.Select(r => r.getLatY128()));
        Assert.All(recs, r => Assert.Equal(Lon128, r.getLonX128()));
    }

    [Fact]
    public void ReportGivesJsIndexAndPdfWithCourseFigureAndGraphsOnThePage()
    {
        string dir = NewDir(), cwd = Environment.CurrentDirectory;
        WriteCircuit(dir);
        // A log that starts and ends moving is lapped data: its report has the real best lap alone, with no best-best.
        WriteDp3(Path.Combine(dir, "lapped.mivalia"), Circuit().Skip(25).Take(943).ToList(), 20240501, 0);
        try
        {
            // The current directory becomes the log directory for the run; finally restores the
            // old one whatever the assertions do.
            Environment.CurrentDirectory = dir;
            foreach (string log in new[] { "circuit", "lapped" })
            {
                string dp3x = Path.Combine(dir, log + ".dp3x");
                // Each log is first converted from .mivalia to .dp3x, then split into runs at
                // stops by splitDp3ByStopAndGo(20, 20) before the results are written.
                Dp3xManager.convertDp3ToDp3x(Path.Combine(dir, log + ".mivalia"), dp3x);
                var la = new LaplaceAnalyzer(dp3x);
                la.setIsColor(true);
                la.splitDp3ByStopAndGo(20, 20);
                LaplaceAnalyzer.writeResultToFile(la);
                // Only the first output base name is checked; the .js, index.html and .pdf files
                // all start with it.
                string prefix = (string)la.getOutputBaseNames().get(0);
                Assert.StartsWith("//20110707-01\r\nfunction rundata() { return [[\"" + log + "(best)\",[[", File.ReadAllText(prefix + ".js"));
                Assert.Contains("function laptimes() { return [\r\n[\"" + log + "\",", File.ReadAllText(prefix + ".js"));
                Assert.Equal(log == "circuit", File.ReadAllText(prefix + ".js").Contains("(best-best)"));
                Assert.Contains(prefix + ".js", File.ReadAllText(prefix + "index.html"));

                byte[] pdf = File.ReadAllBytes(prefix + ".pdf");
                // Code page 28591 (ISO-8859-1) maps each byte to exactly one char, so the binary
                // PDF bytes survive as text for the string checks.
                string raw = Encoding.GetEncoding(28591).GetString(pdf);
                Assert.StartsWith("%PDF", raw);
                Assert.Contains("/HeiseiKakuGo-W5", raw);
                Assert.Contains("/UniJIS-UCS2-H", raw);
                // Every text and path point lies on its page: the course figure (timing lines in red,
                // run lines) and the four graphs, then the lap tables.
                var reader = new iTextSharp.text.pdf.PdfReader(pdf);
                var labels = new List<string>();
                bool redLines = false;
                // Tj shows a literal string, and only strings starting with a letter are kept. For
                // m (moveto), l (lineto) and Tm (text matrix), the two numbers just before the
                // operator are x and y, which for Tm is its translation. Each must fall within an
                // A4 page of 595.3 × 842 points.
                for (int p = 1; p <= reader.NumberOfPages; p++)
                {
                    string c = Encoding.GetEncoding(28591).GetString(reader.GetPageContent(p));
                    // RG sets the stroke colour; this RGB triple has to appear on at least one
                    // page.
                    redLines |= c.Contains("1 0.50196 0.50196 RG");
                    labels.AddRange(Regex.Matches(c, @"\(([A-Za-z][^)]*)\)Tj").Cast<Match>().Select(m => m.Groups[1].Value));
                    foreach (Match m in Regex.Matches(c, @"(-?[\d.]+) (-?[\d.]+) (?:m|l|Tm)\b"))
                    {
                        Assert.InRange(double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 0, 595.3);
                        Assert.InRange(double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), 0, 842);
                    }
                }
                Assert.True(redLines);
                // Exactly these four distinct labels in ordinal order means no other letter-led
                // text string was drawn on any page.
                Assert.Equal(new[] { "Lat.[G]", "Lon.[G]", "Runtime [sec]", "Speed [km/h]" }, labels.Distinct().OrderBy(l => l, StringComparer.Ordinal));
            }
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    [Fact]
    public void ReportOfEachRunHoldsThatRunAndComparesWithTheCoursesHistory()
    {
        string dir = NewDir(), cwd = Environment.CurrentDirectory, dp3x = Path.Combine(dir, "two.dp3x");
        // Two sessions one after the other, each ending in a 30 s stop: two runs. With history, the second run is
        // compared with the course's previous and best runs, both the first.
        var c = Circuit();
        // T is in tenths of a second, so the copy's times move on by 2 × c.Count tenths.
        WriteDp3(Path.Combine(dir, "two.mivalia"), c.Concat(c.Select(r => { r.T += 2 * c.Count; return r; })).ToList(), 20240501, 0);
        WritePoiDat(dir, "testpark", CpLon, CpLat);
        Dp3xManager.convertDp3ToDp3x(Path.Combine(dir, "two.mivalia"), dp3x);
        try
        {
            Environment.CurrentDirectory = dir;
            var la = new LaplaceAnalyzer(dp3x);
            la.setIsColor(true);
            // History is turned on so that a later run can be compared with the course's earlier
            // runs.
            la.setIsHisoryEnable(true);
            la.splitDp3ByStopAndGo(20, 20);
            LaplaceAnalyzer.writeResultToFile(la);
            var prefixes = la.getOutputBaseNames();
            Assert.Equal(2, prefixes.size());
            for (int i = 0; i < 2; i++)
            {
                string js = File.ReadAllText(prefixes.get(i) + ".js");
                Assert.Single(Regex.Matches(js, "function rundata"));
                // Series names are taken only from the text before laptimes; the second run adds
                // the two series labelled for the previous run and the best run.
                Assert.Equal(i == 0 ? new[] { "two(best)", "two(best-best)" } : new[] { "two(best)", "two(best-best)", "前回(best)", "ベスト(best)" },
                    Regex.Matches(js.Remove(js.IndexOf("function laptimes")), @"\[""([^""]*)"",\[\[").Cast<Match>().Select(m => m.Groups[1].Value));
                byte[] pdf = File.ReadAllBytes(prefixes.get(i) + ".pdf");
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
                // The compared runs' lines are drawn in the third and fourth colours.
                string page = Encoding.GetEncoding(28591).GetString(new iTextSharp.text.pdf.PdfReader(pdf).GetPageContent(1));
                // These two stroke colours belong to the compared runs, so only the second run's
                // page may contain them.
                Assert.Equal(i == 1, page.Contains("0.75294 0 0 RG") && page.Contains("0.37255 0.28627 0.47843 RG"));
            }
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    static string RepoFile(string rel)
    {
        // Walks up from the assembly's base directory through each parent until rel exists under
        // one of them, so the lookup works wherever the build puts its output; if no directory has
        // it, FileNotFoundException is thrown.
        for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, rel))) return Path.Combine(d.FullName, rel);
        throw new FileNotFoundException(rel);
    }

    [Fact]
    public void ShareUploadSendsTheRunsZipAndFieldsToTheShareServer()
    {
        string dir = NewDir(), store = Path.Combine(dir, "store"), cwd = Environment.CurrentDirectory;
        string log = WriteCircuit(dir), log2 = Path.Combine(dir, "later.mivalia");
        WriteDp3(log2, Circuit().Select(r => { r.T += 36000; return r; }).ToList(), 20240501, 0);   // an hour later
        var server = Process.Start(new ProcessStartInfo("mono", "\"" + RepoFile("stubs/sharelog/bin/Debug/ShareLog.exe") + "\" \"" + store + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // The first stdout line confirms the server is listening before anything is queued.
            Assert.True(server.StandardOutput.ReadLine()?.StartsWith("sharelog: listening"), "the share server did not start (port 80 taken?)");
            // Reading the rest of stdout in the background keeps the server from blocking on a
            // full pipe.
            System.Threading.Tasks.Task.Run(() => server.StandardOutput.ReadToEnd());
            Environment.CurrentDirectory = dir;
            var share = ShareInfoMgr.getInstance();
            share.setUserId("tester");
            share.setNewQueue(log);
            // The second log is queued while the worker works on the first.
            for (int i = 0; i < 600 && !File.Exists(Path.ChangeExtension(log, ".dp3x")); i++) System.Threading.Thread.Sleep(20);
            share.setNewQueue(log2);
            // Blocks until the worker has finished both queued logs, so the server is killed only
            // after the uploads.
            share.waitWorkerJoin();
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            server.Kill();
            server.WaitForExit();
        }
        // One run of each log, an hour apart: its fields and its zip, stored under unixtime.lonx128.laty128.md5.
        var txts = Directory.GetFiles(store, "*.txt");
        Assert.Equal(2, txts.Length);
        foreach (string txt in txts)
        {
            var f = File.ReadAllLines(txt).Select(l => l.Split('=')).ToDictionary(a => a[0], a => a[1]);
            // The stored file name is built from the same four fields, joined by dots.
            Assert.Equal(Path.GetFileNameWithoutExtension(txt), string.Join(".", f["unixtime"], f["lonx128"], f["laty128"], f["md5"]));
            Assert.Equal("tester", f["id"]);
            Assert.Equal("testpark", f["poi"]);
            Assert.Equal("3", f["lapnum"]);
            // A 628 m lap at 72 km/h (20 m/s) takes 31.4 s, which is 31400 in thousandths.
            Assert.InRange(int.Parse(f["lapx1000"]), 31000, 32000);   // a 628 m lap at 72 km/h
            // upkey is (lonx128 + laty128) / 3.73, truncated to an int.
            Assert.Equal(((int)((int.Parse(f["lonx128"]) + int.Parse(f["laty128"])) / 3.73)).ToString(), f["upkey"]);
            string name = Path.GetFileNameWithoutExtension(txt);
            using (var z = ZipFile.OpenRead(Path.ChangeExtension(txt, ".zip")))
                Assert.Equal(new[] { ".1.dp3x", ".2.dp3x", ".3.dp3x", ".dp3x", ".js", "index.html" },
                    z.Entries.Select(e => e.FullName.Substring(name.Length)).OrderBy(e => e, StringComparer.Ordinal));
            // Only the zip is left in the log directory under the run's name.
            Assert.Equal(new[] { name + ".zip" }, Directory.GetFiles(dir, name + "*").Select(Path.GetFileName));   // zipped files are removed
        }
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

    static string Rmc(string body)
    {
        // XOR of every character between '$' and '*', written as two upper-case hex digits and
        // followed by CRLF, as in an NMEA checksum.
        int x = 0;
        foreach (char c in body) x ^= c;
        return "$" + body + "*" + x.ToString("X2") + "\r\n";
    }

    [Fact]
    public void MtkDumpZipBecomesADp3OfItsRecords()
    {
        string dir = NewDir(), zip = Path.Combine(dir, "dump.zip"), dp3 = Path.Combine(dir, "mtk.mivalia");
        // The flash: a 0x210-byte header, 10 one-second records (UTC, VALID, LAT, LON, HEIGHT,
        // SPEED, MS of 50, each followed by 2 bytes) going north at 36 km/h south of the equator, west of
        // Greenwich and below sea level, then FF filler.
        var img = new MemoryStream();
        img.Write(new byte[0x210], 0, 0x210);
        var w = new BinaryWriter(img);
        for (int i = 0; i < 10; i++)
        {
            // Each record is 4+2+8+8+4+4+2 = 32 bytes; latitude steps 10 × UnitsPerMY units per
            // second, which is 10 m/s, or 36 km/h.
            w.Write(1714525200 + i); w.Write((ushort)2); w.Write(-35.5 + i * 10 * UnitsPerMY / 460800); w.Write(-139.5); w.Write(-12.5f); w.Write(36f); w.Write((ushort)50);
            // The ushort 0x002A is written little-endian, so 0x2A then 0x00 follows each record;
            // no checksum is computed here.
            w.Write((ushort)0x002A);
        }
        w.Write(Enumerable.Repeat((byte)0xFF, 32).ToArray());
        using (var z = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
        {
            using (var t = new StreamWriter(z.CreateEntry("info.txt").Open()))
                t.Write("MAC=00AABBCCDDEE\r\nparseMtkFormatHeaderByCmd=0004003F\r\n");
            using (var t = new StreamWriter(z.CreateEntry("dump.txt").Open()))
                t.Write(string.Concat(img.ToArray().Select(c => c.ToString("X2"))));
        }
        // The conversion fills the shared composite, so it is emptied first and the .mivalia
        // written from it holds only these records.
        FLSingleton.getInstance().getAutoStatusElements().flush();
        var conv = new MtkToDp3Converter();
        conv.mtkLogParseInit(Path.Combine(dir, "mtk.txt"));
        conv.loadMtkMsgZip(new java.util.zip.ZipInputStream(new java.io.FileInputStream(zip)), Path.Combine(dir, "work.bin"));
        conv.convertMtkToRmc();
        var dos = new java.io.DataOutputStream(new java.io.FileOutputStream(dp3));
        FLSingleton.getInstance().getAutoStatusElements().m_gpsComposit.ToDp3Binary(dos);
        dos.close();

        // The MAC from info.txt is expected as 12 ASCII characters at offset 32 of the output.
        Assert.Equal("00AABBCCDDEE", Encoding.ASCII.GetString(File.ReadAllBytes(dp3), 32, 12));
        var pts = ReadDp3(dp3);
        Assert.Equal(Enumerable.Range(0, 10).Select(i => 1714525200000L + 1000 * i), pts.Select(p => p[0]));
        for (int i = 0; i < pts.Length; i++)
        {
            // Longitude −139.5° should read back as −Lon128, so the sum lies near zero.
            Assert.InRange(pts[i][1] + Lon128, -1, 1);
            Assert.InRange(pts[i][2] - (-Lat128 + 10 * i * UnitsPerMY), -1, 1);
            // 36 km/h is 360 in km/h × 10; the round trip through knots may lose one unit.
            Assert.InRange(pts[i][3], 359, 360);   // km/h x 10, via knots
        }
    }

    [Fact]
    public void PositionCalibrationMovesTheTrackOntoTheReferenceLinesAtTheirListedTimes()
    {
        string dir = NewDir(), log = Path.Combine(dir, "run.mivalia"), outp = Path.Combine(dir, "zero.mivalia"), csv = Path.Combine(dir, "pec.csv");
        // North at 36 km/h for 40 s, logged 5 m east of the road; reference lines across the road
        // 100 m and 300 m on, passed at 10 s and 30 s (listed 0.6 s early, as the code expects).
        WriteDp3(log, Enumerable.Range(0, 201).Select(i => new Rec { T = 360000 + 2 * i, Lon = (int)Math.Round(Lon128 + 5 * UnitsPerMX), Lat = (int)Math.Round(Lat128 + 2.0 * i * UnitsPerMY), Spd = 360 }).ToList(), 20240501, 0);
        // Each line is written as its id and two lon,lat ends from Deg, followed by a 0,time line.
        // The road runs at x = 0, and each line spans from 20 m west to 20 m east of it. At 0.2 s
        // and 2 m per point, the track reaches 100 m at i = 50 (10:00:10) and 300 m at i = 150.
        File.WriteAllText(csv, "1," + Deg(-20, 100) + "," + Deg(20, 100) + "\r\n0,10:00:09.4\r\n2," + Deg(-20, 300) + "," + Deg(20, 300) + "\r\n0,10:00:29.4\r\n");
        var lz = new LaplaceZero(log, outp, csv);
        lz.doZero();
        lz.saveCalibratedData();
        Assert.True(lz.getIsModified());
        var before = ReadDp3(log);
        var after = ReadDp3(outp);
        Assert.Equal(before.Select(p => p[0]), after.Select(p => p[0]));
        // Latitudes must come back unchanged as well. In the loop below, 5 s before the crossing
        // at 10 s is point 25, so points 24 and 25 are skipped as the switch-over.
        Assert.Equal(before.Select(p => p[2]), after.Select(p => p[2]));
        // From 5 s before the first line on, the track is moved 5 m west onto the road.
        for (int i = 0; i < after.Length; i++)
            if (i < 24 || i > 25) Assert.InRange((after[i][1] - Lon128) / UnitsPerMX, i < 24 ? 4.5 : -0.5, i < 24 ? 5.5 : 0.5);
    }

    [Fact]
    public void PositionCalibrationNearMidnightTakesSlantedLinesInBothModesAndACrossingAtTheLogsEnd()
    {
        string dir = NewDir(), log = Path.Combine(dir, "run.mivalia"), csv = Path.Combine(dir, "pec.csv");
        // As above from 00:03:55, with lines slanting at right angles to each other on the 1/128" grid: the first
        // falling to the right, its centre on the road at 100 m (00:04:05), the second rising at 300 m (00:04:25),
        // a third crossed by the log between its last two points; then a blank line.
        WriteDp3(log, Enumerable.Range(0, 201).Select(i => new Rec { T = 2350 + 2 * i, Lon = (int)Math.Round(Lon128 + 5 * UnitsPerMX), Lat = (int)Math.Round(Lat128 + 2.0 * i * UnitsPerMY), Spd = 360 }).ToList(), 20240501, 0);
        // h and v are the metres spanned by 100 grid units east and north, so each line's ends lie
        // ±100 units from its centre on both axes. That gives the first line a slope of −1 and the
        // others +1 on the grid. At the track's 5 m east offset, the third line sits 5 × v / h
        // metres above its centre, so y3 puts the crossing at 399 m, between the last points at
        // 398 m and 400 m.
        double h = 100 / UnitsPerMX, v = 100 / UnitsPerMY, y3 = 399 - 5 * v / h;
        // The track starts at 00:03:55 (T = 2350 tenths) and moves 10 m/s, so it reaches y3 at
        // 00:04:00 + (y3/10 − 5) s; listing it 0.6 s early, like the others, gives y3/10 − 5.6.
        File.WriteAllText(csv, "1," + Deg(-h, 100 + v) + "," + Deg(h, 100 - v) + "\r\n0,00:04:04.4\r\n2," + Deg(-h, 300 - v) + "," + Deg(h, 300 + v) +
            "\r\n0,00:04:24.4\r\n3," + Deg(-h, y3 - v) + "," + Deg(h, y3 + v) + "\r\n0,00:04:" + (y3 / 10 - 5.6).ToString("00.000", System.Globalization.CultureInfo.InvariantCulture) + "\r\n\r\n");
        var before = ReadDp3(log);
        foreach (bool circuit in new[] { false, true })
        {
            string outp = Path.Combine(dir, circuit + ".mivalia");
            var lz = new LaplaceZero(log, outp, csv);
            // Each mode writes its own output file, so the two results are checked independently
            // against the same input.
            if (circuit) lz.doZeroCircuit(); else lz.doZero();
            lz.saveCalibratedData();
            var after = ReadDp3(outp);
            // doZero moves the track from 5 s before the first line on; doZeroCircuit moves all of it by the first
            // line's offset across it and the second's along it.
            for (int i = 0; i < after.Length; i++)
            {
                Assert.InRange((after[i][1] - Lon128) / UnitsPerMX, circuit || i > 20 ? -0.5 : 4.5, circuit || i > 20 ? 0.5 : 5.5);
                // Neither mode may move any point more than half a metre north or south.
                Assert.InRange((after[i][2] - before[i][2]) / UnitsPerMY, -0.5, 0.5);
            }
        }
    }

    [Fact]
    public void LiveLapTimerTimesLapsAndComparesWithTheBestLap()
    {
        string dir = NewDir();
        var comp = new AsGpsComposit();
        comp.reserveWorkFile(Path.Combine(dir, "live.bin"));
        var timer = new SmartLapTimer();
        timer.setAsGpsComposit(comp);
        timer.setCircuitMode();
        // The line runs from 80 m to 120 m east of the centre along its latitude, so it cuts the
        // 100 m circle on its east side.
        timer.addPec(Deg(80, 0) + "," + Deg(120, 0));   // across the circle's east side
        var status = new List<string>();
        // 157 points at 0.2 s make 31.4 s, one lap, so three laps plus 5 + 20 extra points give
        // three crossings and two full laps.
        foreach (var p in Circuit().Skip(20).Take(5 + 157 * 3 + 20))
        {
            double lat = p.Lat / 460800.0, lon = p.Lon / 460800.0;
            // T counts tenths of a second, and 360000 is taken as 01:00:00 UTC, so (T − 360000) ×
            // 100 ms is added to it.
            var t = new DateTime(2024, 5, 1, 1, 0, 0).AddMilliseconds((p.T - 360000) * 100);
            // Position is written as whole degrees plus decimal minutes; Spd in km/h × 10 divided
            // by 18.52 gives knots, the RMC speed unit.
            comp.parseNMEA0183(Rmc(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "GPRMC,{0:HHmmss.ff},A,{1:00}{2:00.000000},N,{3:000}{4:00.000000},E,{5:F2},0.0,010524,,,A",
                t, (int)lat, (lat - (int)lat) * 60, (int)lon, (lon - (int)lon) * 60, p.Spd / 18.52)));
            timer.doVisitRmcInfo();
            status.Add(timer.getStatus());
        }
        Assert.StartsWith("RMC:1000050 720 / N.Pec: ", status.First(st => st.Length > 0));   // the newest fix, JST
        // The first crossing starts the clock; each later one gives a lap of 2 pi 100 m at 20 m/s.
        var laps = status.Select(st => Regex.Match(st, @"time: ([\d.]+)")).Where(m => m.Success).Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).Distinct().ToList();
        Assert.Equal(2, laps.Count);
        Assert.All(laps, l => Assert.InRange(l, 31.3, 31.5));
        Assert.Matches(@"prog: [\d.]+ / time: 31\.\d{3} / dif: [+-]", status.Last());
        // Each lap at the best lap's pace trails its point at the same elapsed time by under a fix, whatever the heading.
        Assert.All(status.Where(st => st.Contains("dif:")), st => Assert.Matches(@"dif: \+0\.\d -?\d", st));
    }

    /// <summary>
    /// Records every sentence it is handed and counts parity errors, so the test can see what the
    /// manager delivers to each registered command; a null command means there is nothing to send.
    /// </summary>
    class Recorder : GpsCommand
    {
        public readonly List<string> got = new List<string>();
        public int parity;
        readonly string cmd;
        public Recorder(string cmd) { this.cmd = cmd; }
        internal override string getCommand() => cmd;
        internal override void Receive(string line) => got.Add(line);
        public override void palityErrorOccored() => parity++;
    }

    [Fact]
    public void NmeaChannelFramesCommandsAndDeliversOnlyWholeCheckedSentences()
    {
        var mgr = new GpsMessageManager();
        var a = new Recorder("PMTK182,2,9");
        var b = new Recorder(null);
        mgr.setGpsCommand(a);
        mgr.setGpsCommand(new GpsCmd_RmcParser());
        mgr.setGpsCommand(b);
        // Only a has a command, so one message is queued; fetching returns it framed with '$',
        // checksum and CRLF, and the next fetch finds the queue empty.
        Assert.Equal(1, mgr.getMessageSize());
        Assert.Equal(Rmc("PMTK182,2,9"), mgr.fetchGpsSendMessage());
        Assert.Equal("", mgr.fetchGpsSendMessage());

        // Inserting '0' before '*' adds a character the checksum does not account for, so bad
        // fails its check.
        string rmc = Rmc("GPRMC,010000.00,A,3530.0000,N,13930.0000,E,10.0,0.0,010524,,,A"), bad = Rmc("PMTK001,182,3").Replace("*", "0*");
        mgr.appendGpsRawMessage(rmc.Substring(0, 20));   // a sentence cut across two reads
        // Both commands receive the RMC line without its CRLF; the bad sentence reaches neither
        // and is counted as a parity error on a.
        mgr.appendGpsRawMessage(rmc.Substring(20) + bad);
        Assert.Equal(new[] { rmc.TrimEnd() }, a.got);
        Assert.Equal(a.got, b.got);
        Assert.Equal(1, a.parity);
        // After removal, a receives nothing more while b goes on receiving.
        mgr.removeGpsCommand(a);
        mgr.appendGpsRawMessage(rmc);
        Assert.Single(a.got);
        Assert.Equal(2, b.got.Count);
    }

    [Fact]
    public void DebugDumpsPrintWhatTheyReadAndWriteTheirFiles()
    {
        string dir = NewDir(), cwd = Environment.CurrentDirectory, bin = Path.Combine(dir, "ds.bin"), dbn = Path.Combine(dir, "h.dbn");
        var rec = new MemoryStream();
        var w = new BinaryWriter(rec);
        w.Write(5L); w.Write(6); w.Write(7);
        // After a long 5 and ints 6 and 7 come seven 16-byte slots, each an 80-bit extended float
        // plus 6 padding bytes. Mantissa 0xC000000000000000 is binary 1.1, or 1.5. Exponent 16383
        // + i (bias 16383) scales it by 2^i, and bit 15 on the last one makes it −96.
        for (int i = 0; i < 7; i++) { w.Write(0xC000000000000000UL); w.Write((ushort)(16383 + i | (i == 6 ? 0x8000 : 0))); w.Write(new byte[6]); }   // 1.5 * 2^i, the last negative
        // Five zero bytes after the whole record stand for a second record cut short; nothing of
        // it may be printed.
        File.WriteAllBytes(bin, rec.ToArray().Concat(new byte[5]).ToArray());   // then a cut record
        // A .dbn header naming only a 3-byte time field, with no records after [DATA].
        File.WriteAllText(dbn, "DriftBox data file\r\ntime(3)\r\n[DATA]\r\n$");
        var console = Console.Out;
        var sw = new StringWriter();
        try
        {
            Environment.CurrentDirectory = dir;
            // Console output is captured here, and it is restored in finally along with the
            // current directory, where debuglog.txt is expected.
            Console.SetOut(sw);
            new DsConverter().parse(bin);
            new DbnConverter().parse(dbn);
            Log.print("one");
            // A null message is written as the text null.
            Log.print(null);
            jp.mivalia.socket.Logger.getLogger().setLogfileName(Path.Combine(dir, "socket.log"));
            // info goes to both socket.log and the console; debug reaches only the console, which
            // is why the file holds a single line.
            jp.mivalia.socket.Logger.getLogger().info("saved");
            jp.mivalia.socket.Logger.getLogger().debug("shown");
        }
        finally
        {
            Console.SetOut(console);
            Environment.CurrentDirectory = cwd;
        }
        var lines = sw.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        // Doubles print with six decimals, each followed by a space, all on one line.
        Assert.Equal("5.000000 6.000000 7.000000 1.500000 3.000000 6.000000 12.000000 24.000000 48.000000 -96.000000 ", lines[0]);
        Assert.Equal("DriftBox data file", lines[1]);
        Assert.Equal("time(3) >> 2:time(3),time,3", lines[2]);
        Assert.Matches(@"^\d+ \[INFO\]\tsaved$", lines[3]);
        Assert.Matches(@"^\d+ \[DEBUG\]\tshown$", lines[4]);
        Assert.Equal("one\r\nnull\r\n", File.ReadAllText(Path.Combine(dir, "debuglog.txt")));
        Assert.Equal(new[] { lines[3] }, File.ReadAllLines(Path.Combine(dir, "socket.log")));
    }
}
