/*
 * Drives Dp3xManager, LaplaceAnalyzer, LaplaceZero, the RMC parsing, CrCarInfo, Dp3HttpClient and
 * Log through files built here. WriteDp3 writes a DP3 log from Rec points, Straight and Circuit
 * supply two tracks, and WritePoiDat writes the course archive that the analyser looks up. Most
 * tests convert a DP3 log to DP3X and read it back, either byte by byte or through Dp3xManager,
 * and compare times against Utc and positions against the Rec values. Positions are in 1/128
 * arc-second, and UnitsPerMX/UnitsPerMY turn metres into those units, so tracks and courses are
 * laid out in metres around CpLon, CpLat. NewDir, WriteDp3, Circuit, WritePoiDat and LastOrigin
 * are shared with the other test classes, and tests that change the current directory restore it
 * in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using jp.mivalia.dp3x;
using jp.mivalia.qualator.gpsutils;
using Xunit;

// 002 opens poi.dat by relative name, so tests that change the current directory share this collection.
[Collection("CurrentDirectory")]
public class Part002Tests
{
    /// <summary>
    /// Written into every DP3 header; the conversion carries it into the DP3X header, where
    /// getMacAddress reads it back.
    /// </summary>
    const string Mac = "00AABBCCDDEE";
    internal const double CpLon = 139.5, CpLat = 35.5;
    const int Lon0 = 64281600, Lat0 = 16358400;   // CpLon, CpLat in 1/128 arc-second
    // 1/128 arc-seconds per metre, on the scale 002 measures with (FLSingleton.getLineLength128).
    internal static readonly double UnitsPerMX = 128 / (30.92 * Math.Cos(CpLat * Math.PI / 180)), UnitsPerMY = 128 / 31.0;
    /// <summary>
    /// The JST date written into the date tables of most logs; Utc pairs it with a record's T.
    /// </summary>
    static readonly DateTime Day = new DateTime(2024, 5, 1);

    // T: tenths of a second since JST midnight.
    internal struct Rec { public int T, Lon, Lat; public short Spd; }

    /// <summary>
    /// A fresh folder per call, unique through the GUID, so tests never see each other's files;
    /// nothing here deletes it afterwards.
    /// </summary>
    internal static string NewDir()
    {
        string d = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    // DP3: 256-byte little-endian header with a (yyyymmdd, first record index) date table,
    // then 16-byte big-endian records: time hhmmss×10, lon, lat, km/h×10, heading.
    internal static void WriteDp3(string path, IList<Rec> recs, params int[] dateAndFirstIndex)
    {
        // The header takes 256 bytes, then 16 bytes per record; unwritten bytes stay zero,
        // including each record's heading in bytes 14–15.
        var b = new byte[256 + 16 * recs.Count];
        // Puts a 4-byte int in BitConverter's machine order at offset o; the header is read as
        // little-endian.
        Action<int, int> le = (o, v) => BitConverter.GetBytes(v).CopyTo(b, o);
        // Writes the low n bytes of v, most significant first: n=2, v=360 gives 0x01, 0x68.
        Action<int, int, int> be = (o, v, n) => { for (int i = 0; i < n; i++) b[o + i] = (byte)(v >> 8 * (n - 1 - i)); };
        le(0, 0x100); le(12, b.Length);
        for (int i = 16; i < 32; i++) b[i] = (byte)'0';
        Encoding.ASCII.GetBytes(Mac).CopyTo(b, 32);
        // The offset of the first record goes at 128 and the end of the data at 132.
        le(128, 256); le(132, b.Length);
        // Each (date, index) pair takes 8 bytes from 136, so a second pair lands at 144 and 148;
        // the index is stored as a byte offset, so index 2 becomes 256 + 32 = 288.
        for (int d = 0; d < dateAndFirstIndex.Length; d += 2)
        {
            le(136 + 4 * d, dateAndFirstIndex[d]);
            le(140 + 4 * d, 256 + 16 * dateAndFirstIndex[d + 1]);
        }
        for (int i = 0; i < recs.Count; i++)
        {
            int o = 256 + 16 * i, t = recs[i].T;
            // Tenths since midnight to hhmmss×10: t=863990 gives 23 h, 1439 min % 60 = 59 and 590,
            // so 2359590 (23:59:59.0); t=360000 gives 1000000.
            be(o, t / 36000 * 100000 + t / 600 % 60 * 1000 + t % 600, 4);
            // Speed takes only 2 bytes: 360 is 36.0 km/h.
            be(o + 4, recs[i].Lon, 4); be(o + 8, recs[i].Lat, 4); be(o + 12, recs[i].Spd, 2);
        }
        File.WriteAllBytes(path, b);
    }

    /// <summary>
    /// The JST wall time at +9 h becomes Unix milliseconds: T=360000 on Day is 10:00 JST, which is
    /// 01:00 UTC.
    /// </summary>
    static long Utc(DateTime jstDay, int t) => new DateTimeOffset(jstDay.AddMilliseconds(t * 100L), TimeSpan.FromHours(9)).ToUnixTimeMilliseconds();

    // 10:00:00.0 JST, north at 36 km/h for 10 points of 0.2 s, a 10 s gap, then 5 more points.
    static List<Rec> Straight()
    {
        var r = new List<Rec>();
        // Point 9 is at 360018 and point 10 at 360120, 10.2 s later. Latitude rises 8 units per
        // point, about 1.9 m at 4.13 units per metre.
        for (int i = 0; i < 15; i++)
            r.Add(new Rec { T = 360000 + 2 * i + (i >= 10 ? 100 : 0), Lon = Lon0, Lat = Lat0 + 8 * i, Spd = 360 });
        return r;
    }

    static void ConvertStraight(string dir, out List<Rec> recs, out string dp3x)
    {
        recs = Straight();
        string dp3 = Path.Combine(dir, "run.mivalia");
        dp3x = Path.Combine(dir, "run.dp3x");
        WriteDp3(dp3, recs, 20240501, 0);
        // Because the target already holds "stale", the header assertions pass only if the
        // conversion overwrites the file from its start.
        File.WriteAllText(dp3x, "stale");
        Dp3xManager.convertDp3ToDp3x(dp3, dp3x);
    }

    [Fact]
    public void Dp3ToDp3xWritesHeaderAndAFieldPerStretchWithoutGaps()
    {
        ConvertStraight(NewDir(), out var recs, out var dp3x);
        // BinaryReader reads little-endian, the order of the DP3X header.
        var r = new BinaryReader(new MemoryStream(File.ReadAllBytes(dp3x)));
        Assert.Equal(0x0202, r.ReadInt16());
        // The interval of 200 ms matches the 0.2 s spacing of the points and getInterval.
        Assert.Equal(200, r.ReadInt16());
        Assert.Equal(1, r.ReadInt16());
        Assert.Equal(Mac, Encoding.ASCII.GetString(r.ReadBytes(12)));
        Assert.Equal(3, r.ReadInt16());
        int fieldSize = 0;
        // Each descriptor is an id and a size in bits, so fieldSize ends as the bytes per sample.
        foreach (int id in new[] { 16, 17, 19 }) { Assert.Equal(id, r.ReadInt16()); fieldSize += r.ReadInt16() / 8; }
        // The address of the first field origin; origins form a chain.
        int origin = r.ReadInt32();
        Assert.Equal(0, r.ReadByte());   // not location-corrected
        // Origins: the first append makes an empty field; the 10 s gap starts a third one.
        var fields = new List<long[]>();
        // Follows each origin's next-address until it reads -1.
        for (long adr = origin; adr != -1; )
        {
            r.BaseStream.Position = adr;
            // An origin is 24 bytes: an int64 in Unix ms, then lon, lat, the end of its samples
            // and the next origin's address.
            var f = new long[] { adr, r.ReadInt64(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() };
            fields.Add(f);
            adr = f[5];
        }
        Assert.Equal(3, fields.Count);
        Assert.Equal(Utc(Day, recs[0].T), fields[0][1]);
        // The first field is empty: its samples end right after its own 24 bytes.
        Assert.Equal(fields[0][0] + 24, fields[0][4]);
        Assert.Equal(Utc(Day, recs[0].T), fields[1][1]);
        Assert.InRange(fields[1][2] - Lon0, -1, 1);
        Assert.InRange(fields[1][3] - Lat0, -1, 1);
        // The second field holds the 10 points before the gap.
        Assert.Equal(fields[1][0] + 24 + 10 * fieldSize, fields[1][4]);
        Assert.Equal(Utc(Day, recs[10].T), fields[2][1]);
        // The last field marks its end as -1, and its 5 samples run to the end of the file.
        Assert.Equal(-1, fields[2][4]);
        Assert.Equal(fields[2][0] + 24 + 5 * fieldSize, r.BaseStream.Length);
    }

    [Fact]
    public void Dp3xReadsBackEachPointAtItsTimeAndNothingInTheGapOrPastTheEnd()
    {
        ConvertStraight(NewDir(), out var recs, out var dp3x);
        // Opens the converted file for reading through the manager instead of by bytes.
        var mgr = new Dp3xManager(new java.io.File(dp3x));
        Assert.Equal(Mac, mgr.getMacAddress());
        Assert.Equal(200, mgr.getInterval());
        foreach (var rec in recs)
        {
            var ci = mgr.GetCarInfoAtTime(Utc(Day, rec.T));
            Assert.NotNull(ci);
            Assert.Equal(Utc(Day, rec.T), ci.getUnixtime());
            Assert.InRange(ci.getLonX128() - rec.Lon, -1, 1);
            Assert.InRange(ci.getLatY128() - rec.Lat, -1, 1);
            Assert.InRange(ci.getSpdKmh(), 35.8f, 36.1f);   // via RMC knots with one decimal
        }
        // Point 9 plus 5 s falls inside the 10.2 s gap, so no sample answers there.
        Assert.Null(mgr.GetCarInfoAtTime(Utc(Day, recs[9].T) + 5000));
        // 0.2 s past the last point is past the end of the log.
        Assert.Null(mgr.GetCarInfoAtTime(Utc(Day, recs[14].T) + 200));
        mgr.close();
    }

    // A 100 m circle around the course centre, logged 4 m east and 3 m south of it:
    // 5 s standing, 6 laps at 72 km/h (4 m per 0.2 s), then 30 s standing.
    internal static List<Rec> Circuit()
    {
        var r = new List<Rec>();
        // The track starts due south of the centre. Each moving step adds 0.04 rad on a 100 m
        // radius, which is 4 m per 0.2 s. 943 steps add 37.72 rad, just over 6 × 2π = 37.70.
        double th = -Math.PI / 2;
        // 25 + 943 + 150 = 1118 points, one every 0.2 s with no gap.
        for (int i = 0; i < 25 + 943 + 150; i++)
        {
            bool moving = i >= 25 && i < 25 + 943;
            if (moving) th += 0.04;
            r.Add(new Rec { T = 360000 + 2 * i, Spd = (short)(moving ? 720 : 0),
                Lon = (int)Math.Round(Lon0 + (4 + 100 * Math.Cos(th)) * UnitsPerMX),
                Lat = (int)Math.Round(Lat0 + (-3 + 100 * Math.Sin(th)) * UnitsPerMY) });
        }
        return r;
    }

    // poi.dat: a zip with one <poi>.dvp whose centre is (lon, lat) and timing lines {id, x1, y1, x2, y2} in metres
    // from it, by default two across the circle, east (0, start/finish) and west (1); written in degrees.
    internal static void WritePoiDat(string dir, string poi, double lon, double lat, params double[][] lines)
    {
        // The first default line runs from x=80 to x=120 on y=0, across the circle's east point at
        // x=100; the second crosses its west point.
        if (lines.Length == 0) lines = new[] { new double[] { 0, 80, 0, 120, 0 }, new double[] { 1, -120, 0, -80, 0 } };
        // Metres become 1/128 arc-second and then degrees through /460800 (3600 × 128). The
        // invariant culture keeps '.' as the decimal point.
        Func<double, double, string> pt = (x, y) => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{0:F7},{1:F7}", lon + x * UnitsPerMX / 460800, lat + y * UnitsPerMY / 460800);
        string src = Path.Combine(dir, "dvp");
        Directory.CreateDirectory(src);
        // The file holds a poi line, a centre line and one "id,lon,lat,lon,lat" line per timing
        // line, joined with CRLF.
        File.WriteAllText(Path.Combine(src, poi + ".dvp"), string.Join("\r\n", new[] { ";poi," + poi + ",0,1", ";cp," + pt(0, 0) }
            .Concat(lines.Select(l => l[0] + "," + pt(l[1], l[2]) + "," + pt(l[3], l[4])))) + "\r\n");
        // ZipFile.CreateFromDirectory throws if the archive exists, so the old poi.dat goes first;
        // File.Delete does nothing when there is none.
        File.Delete(Path.Combine(dir, "poi.dat"));
        ZipFile.CreateFromDirectory(src, Path.Combine(dir, "poi.dat"));
        Directory.Delete(src, true);
    }

    /// <summary>
    /// Closes the manager before returning, so the file is free for the next open or write.
    /// </summary>
    internal static int[] LastOrigin(string dp3x)
    {
        var mgr = new Dp3xManager(new java.io.File(dp3x));
        var org = mgr.getFieldOrigineAry();
        var f = (FieldOrigine)org.get(org.size() - 1);
        mgr.close();
        return new[] { f.lonx128, f.laty128 };
    }

    [Fact]
    public void AnalysingADp3xMovesItsOriginsOntoTheCourseOnlyWhenACourseIsNear()
    {
        string dir = NewDir(), dp3 = Path.Combine(dir, "circuit.mivalia"), dp3x = Path.Combine(dir, "circuit.dp3x");
        string cwd = Environment.CurrentDirectory;
        try
        {
            WriteDp3(dp3, Circuit(), 20240501, 0);
            Dp3xManager.convertDp3ToDp3x(dp3, dp3x);
            // Kept so the test can show that analysing against the far course leaves the file byte
            // for byte unchanged.
            byte[] before = File.ReadAllBytes(dp3x);
            int[] o0 = LastOrigin(dp3x);
            // The analyser opens poi.dat by relative name; the original directory is restored in
            // finally.
            Environment.CurrentDirectory = dir;

            // The only course is 0.1° (about 9 km) away: nothing is analysed or corrected.
            WritePoiDat(dir, "farpark", CpLon + 0.1, CpLat);
            var far = new LaplaceAnalyzer(dp3x);
            far.setIsColor(true);
            far.splitDp3ByStopAndGo(20, 20);
            // With no course near, no output name is produced and the file is not rewritten.
            Assert.Equal(0, far.getOutputBaseNames().size());
            Assert.Equal(before, File.ReadAllBytes(dp3x));

            WritePoiDat(dir, "testpark", CpLon, CpLat);
            var la = new LaplaceAnalyzer(dp3x);
            la.setIsColor(true);
            la.splitDp3ByStopAndGo(20, 20);
            Assert.Equal(1, la.getOutputBaseNames().size());
            Assert.StartsWith("testpark-1.mivalia.", (string)la.getOutputBaseNames().get(0));
            byte[] after = File.ReadAllBytes(dp3x);
            // The int32 at 32 is the address of the first origin (header 2+2+2+12+2+3×4 = 32). Bit
            // 0 of the byte two before that address is checked to be set.
            Assert.Equal(1, after[BitConverter.ToInt32(after, 32) - 2] & 1);
            // The logged track sits 4 m east and 3 m south: the origin moves 4 m west, 3 m north.
            int[] o1 = LastOrigin(dp3x);
            // 4 m west, with a tolerance of ±0.7 m, at about 5.09 units per metre east.
            Assert.InRange((o1[0] - o0[0]) / UnitsPerMX, -4.7, -3.3);
            Assert.InRange((o1[1] - o0[1]) / UnitsPerMY, 2.3, 3.7);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    [Fact]
    public void LapWithAMissingSectorRanksLastAndIsNeverBest()
    {
        // Crossings (line id, s): two whole laps of 30 s and 33 s, then a lap that ends after sector 1.
        int[] c = { 0, 0, 1, 10, 0, 30, 1, 41, 0, 63, 1, 72 };
        // Each pair in c becomes one crossing, with the line id and the time in ms.
        var cross = new java.util.ArrayList();
        for (int i = 0; i < c.Length; i += 2)
            cross.add(new Pec { mPecId = c[i], mCrossTimeMillis = c[i + 1] * 1000.0 });
        var mgr = new LaplaceAnalyzer.LaptimeMgr(null, cross);
        mgr.solvPathPtn();
        mgr.buildLapMap();
        var laps = Enumerable.Range(0, mgr.mLapTimeArray.size()).Select(i => (LaplaceAnalyzer.LapTime)mgr.mLapTimeArray.get(i)).ToList();
        Assert.Equal(new[] { 1, 2, 3 }, laps.Select(l => l.mRank));
        // The 30 s lap is the best; the incomplete lap is never chosen.
        Assert.Same(laps[0], mgr.getRealBest());
        Assert.Equal(" - ", laps[2].getLaptimeString());
        // The entry at index 1 ranks the same way: the line-1-to-line-0 stretches are 20 s and 22
        // s, and lap 3 has none.
        Assert.Equal(new[] { 1, 2, 3 }, laps.Select(l => ((LaplaceAnalyzer.DiffTime)l.mDiffArray.get(1)).mRank));
    }

    static long[] Millis(LaplaceAnalyzer la) =>
        Enumerable.Range(0, la.m_RmcArray.size()).Select(i => ((AsGpsRmcLeaf)la.m_RmcArray.get(i)).mMillis).ToArray();

    [Fact]
    public void Dp3WrittenBackKeepsEachPointsDateAcrossJstMidnight()
    {
        string dir = NewDir(), src = Path.Combine(dir, "night.mivalia"), a = Path.Combine(dir, "a.mivalia"), b = Path.Combine(dir, "b.mivalia"), csv = Path.Combine(dir, "pec.csv");
        // 23:59:58 and 23:59:59 on 29 Feb, then 00:00:00 .. 00:00:03 on 1 Mar (JST).
        var recs = new[] { 863980, 863990, 0, 10, 20, 30 }.Select(t => new Rec { T = t, Lon = Lon0, Lat = Lat0 }).ToList();
        // The date switches at record 2: 20240229 covers records 0–1 and 20240301 covers the rest.
        WriteDp3(src, recs, 20240229, 0, 20240301, 2);
        var la = new LaplaceAnalyzer(src);
        long[] expected = recs.Select((r, i) => Utc(i < 2 ? new DateTime(2024, 2, 29) : new DateTime(2024, 3, 1), r.T)).ToArray();
        Assert.Equal(expected, Millis(la));

        var dos = new java.io.DataOutputStream(new java.io.FileOutputStream(a));
        // Writes every point back, from index 0 to the array size, into a.
        la.ToDp3Binary(dos, 0, la.m_RmcArray.size());
        dos.close();
        // LaplaceZero with no reference rows saves the log unchanged.
        File.WriteAllText(csv, "");
        var lz = new LaplaceZero(src, b, csv);
        lz.doZero();
        lz.saveCalibratedData();
        Assert.Equal(expected, Millis(new LaplaceAnalyzer(a)));
        Assert.Equal(expected, Millis(new LaplaceAnalyzer(b)));
    }

    [Fact]
    public void Dp3xReopenedTakesAppendedSamplesAndGetCurrentAnswersNullWithoutSamples()
    {
        string dir = NewDir();
        ConvertStraight(dir, out var recs, out var dp3x);
        // A sample 20 s past the last logged point.
        long t = Utc(Day, recs[14].T) + 20000;
        var mgr = new Dp3xManager(new java.io.File(dp3x));
        var ci = new jp.mivalia.cr.model.CrCarInfo();
        ci.setUnixtime(t); ci.setLonX128(Lon0 + 100); ci.setLatY128(Lat0 + 200); ci.setSpdKmh(20f);
        // The sample is appended and the file closed, so reopening must pick it up from disk.
        mgr.append(ci);
        mgr.close();
        mgr = new Dp3xManager(new java.io.File(dp3x));
        // After reopening, getCurrent gives the newest sample, the appended one.
        Assert.Equal(new long[] { Lon0 + 100, Lat0 + 200 }, new[] { mgr.getCurrent().getLonX128(), mgr.getCurrent().getLatY128() });
        Assert.Equal(new long[] { t, Lon0 + 100, Lat0 + 200 }, new[] { mgr.GetCarInfoAtTime(t).getUnixtime(), mgr.GetCarInfoAtTime(t).getLonX128(), mgr.GetCarInfoAtTime(t).getLatY128() });
        // Older points are still read at their own time.
        Assert.InRange(mgr.GetCarInfoAtTime(Utc(Day, recs[14].T)).getLatY128() - recs[14].Lat, -1, 1);
        mgr.close();

        // A new log with its header written but no sample yet.
        var empty = new Dp3xManager(new java.io.File(Path.Combine(dir, "empty.dp3x")));
        empty.appendHwId(Mac);
        empty.appendFieldId(FieldDef.AF_BTGPS_LON());
        // The header is built from the hardware id and field ids, with no sample appended.
        empty.prepareHeader();
        Assert.Null(empty.getCurrent());
        empty.close();
    }

    [Fact]
    public void Dp3CutShortInsideItsHeaderConvertsToALogWithoutFields()
    {
        string dir = NewDir(), dp3 = Path.Combine(dir, "cut.mivalia"), dp3x = Path.Combine(dir, "cut.dp3x");
        WriteDp3(dp3, Straight(), 20240501, 0);
        // Keeps 100 bytes, which cuts the file inside its 256-byte header.
        File.WriteAllBytes(dp3, File.ReadAllBytes(dp3).Take(100).ToArray());
        // Run on a task with a 30 s wait, so a conversion that never ends fails the test instead
        // of stalling the run.
        Assert.True(System.Threading.Tasks.Task.Run(() => Dp3xManager.convertDp3ToDp3x(dp3, dp3x)).Wait(30000), "the conversion hangs");
        var mgr = new Dp3xManager(new java.io.File(dp3x));
        Assert.Equal(0, mgr.getFieldOrigineAry().size());
        mgr.close();
    }

    /// <summary>
    /// Builds an NMEA sentence, "$", body, "*" and the checksum GetCheckSum gives.
    /// </summary>
    static string Rmc(string body) => "$" + body + "*" + GpsMessageManager.GetCheckSum(body);

    [Fact]
    public void RmcSentencesCarryTwoDigitHoursAndFixesKeepValidTimes()
    {
        // 10:00:00.0 JST is 01:00:00.0 UTC, written with a leading zero.
        string dp3 = Path.Combine(NewDir(), "run.mivalia");
        WriteDp3(dp3, Straight(), 20240501, 0);
        var parser = new Dp3BinParser(new java.io.FileInputStream(dp3));
        parser.parseHeader();
        Assert.StartsWith("$RMC,010000.0,A,", parser.readPointAsRmc());
        parser.close();
        var a = new AsGpsRmcLeaf(Rmc("GPRMC,010055.00,A,3530.0000,N,13930.0000,E,19.4,0.0,010524,,,A"));
        Assert.StartsWith("$RMC,010055.0,A,", AsGpsRmcLeaf.toAsRmcString(a));

        // Between 10:00:55 and 10:01:05 JST, 10:01:00 lies halfway.
        var b = new AsGpsRmcLeaf(Rmc("GPRMC,010105.00,A,3530.1000,N,13930.0000,E,19.4,0.0,010524,,,A"));
        // 100100.0 is 10:01:00 as JST hhmmss, and m_timex10 is that × 10.
        var mid = AsGpsRmcLeaf.getIntermidiate(100100.0, a, b);
        Assert.Equal(1001000, mid.m_timex10);
        Assert.Equal((a.m_LatY128 + b.m_LatY128) / 2, mid.m_LatY128);

        // Standing, with empty speed and course: the fix keeps its time and place.
        string standing = Rmc("GPRMC,010000.00,A,3530.0000,N,13930.0000,E,,,010524,,,A");
        var leaf = new AsGpsRmcLeaf(standing);
        // m_timex10 holds JST: 01:00:00 UTC reads as 1000000. m_date is yymmdd, 3530.0000 N is
        // 35°30' (Lat0), and an empty speed gives 0.
        Assert.Equal(new long[] { 1000000, 240501, Utc(Day, 360000), Lat0, 0 }, new long[] { leaf.m_timex10, leaf.m_date, leaf.mMillis, leaf.m_LatY128, leaf.m_SpdKmhx10 });
        var ci = Dp3xManager.parseCrCarInfo(standing + "\r\n");
        Assert.Equal(new long[] { Utc(Day, 360000), Lon0, Lat0 }, new[] { ci.getUnixtime(), ci.getLonX128(), ci.getLatY128() });
        Assert.Equal(0f, ci.getSpdKmh());
    }

    [Fact]
    public void CarInfoLineReadsThePhoneValuesFromTheirColumnsWhateverFieldIsBad()
    {
        // time, lon, lat, speed, gx, gy, spodo, fuel, hv_accp, brake, shift, sd_sw, st_angle, ctrl_sp, yrs, tm, 9 phone values
        string head = "1714525200000,64281600,16358400,{0},0.1,0.2,100.0,20.0,5.0,1,D,0,3.0,40.0,0.5,10:00:00,";
        // An unreadable speed ("x") must not stop latitude or the 9 phone values, which follow the
        // 16 leading columns.
        var ci = new jp.mivalia.cr.model.CrCarInfo(string.Format(head, "x") + "1,2,3,4,5,6,7,8,9");
        Assert.Equal(16358400, ci.getLatY128());
        Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f }, new[] { ci.getP_gx(), ci.getP_gy(), ci.getP_gz(),
            ci.getP_ori_azi(), ci.getP_ori_pitch(), ci.getP_ori_roll(), ci.getP_gyro_x(), ci.getP_gyro_y(), ci.getP_gyro_z() });
        // A phone value left empty keeps the values before it and drops the rest, as the first block does.
        ci = new jp.mivalia.cr.model.CrCarInfo(string.Format(head, "36.0") + "1,2,,4,5,6,7,8,9");
        Assert.Equal(36f, ci.getSpdKmh());
        // -1 marks phone values that were not read.
        Assert.Equal(new[] { 1f, 2f, -1f, -1f }, new[] { ci.getP_gx(), ci.getP_gy(), ci.getP_gz(), ci.getP_ori_azi() });
    }

    [Fact]
    public void HttpAnswerLongerThanOneReadIsReadWhole()
    {
        // Port 0 lets the system pick a free port; the TcpListener is stopped so that HttpListener
        // can take the port.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var http = new System.Net.HttpListener();
        http.Prefixes.Add("http://localhost:" + port + "/");
        http.Start();
        try
        {
            var serve = System.Threading.Tasks.Task.Run(() =>
            {
                // Blocks until the client connects; Wait on serve below bounds the whole exchange
                // to 10 s.
                var ctx = http.GetContext();
                byte[] body = Encoding.ASCII.GetBytes("pad=" + new string('x', 1100) + "\r\nuid=42");
                // The declared length tells the client how many body bytes to expect.
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            var client = new Dp3HttpClient();
            client.poling(new[] { "http://localhost:" + port + "/poll" });
            Assert.True(serve.Wait(10000));
            Assert.Equal("42", client.getResponseByKey("uid"));
            Assert.Equal(1100, client.getResponseByKey("pad").Length);
        }
        finally
        {
            http.Stop();
        }
    }

    [Fact]
    public void DebugLogThatCannotBeCreatedLeavesPrintHarmless()
    {
        string dir = NewDir(), cwd = Environment.CurrentDirectory;
        Directory.CreateDirectory(Path.Combine(dir, "debuglog.txt"));   // the log's name is taken by a folder
        // Log's private static instance is reached by reflection.
        var instance = typeof(Log).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        try
        {
            Environment.CurrentDirectory = dir;
            // Clearing it makes Log build a new instance in dir, where debuglog.txt is a folder.
            instance.SetValue(null, null);
            // There is no assertion: the test passes if neither print throws.
            Log.print("lost");
            Log.print("lost again");
        }
        finally
        {
            // Cleared again, so later uses of Log start afresh in the original directory.
            instance.SetValue(null, null);
            Environment.CurrentDirectory = cwd;
        }
    }
}
