/*
 * Builds a synthetic three-lap run round a 100 m circle, writes it through the logger's NMEA
 * composer into a .mivalia file, and checks what the analysis view-model makes of it. Track
 * produces the samples, Mivalia turns any sample list into a file in a shared temporary folder,
 * and LapMs holds the lap times that the lap assertions are measured against. The tests cover
 * loading by path, bytes and time window, re-encoding to the block format, laps, sectors and
 * recent scopes, timed playback and seeking, course lookup and origin moves, the live lap timer
 * and its recording, and a dummy Defi log read back as CSV.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RenvaTec.AppVm;
using RenvaTec.Data;
using RenvaTec.Data.Binary;
using TellaVia;
using Xunit;

public class Part005Tests
{
    /// <summary>
    /// Centre of the circle in degrees and its radius in metres; Track, Line and several expected
    /// values are all built from these three.
    /// </summary>
    const double Lon0 = 139.5, Lat0 = 35.5, R = 100;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// One folder per test run, so files written by Mivalia and the Defi test never collide with
    /// those of another run.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Start instant of every synthetic log, 01:00 UTC; the Defi test's ms-of-day 3600000 lands on
    /// the same instant.
    /// </summary>
    static readonly double T0 = new DateTimeOffset(2023, 11, 14, 1, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
    // Lap times round the 100 m circle: 10 m/s; 12.5 then 10; 10 then 11 (sectors split at the bottom).
    static readonly double[] LapMs = { 2 * Math.PI * R / 10, Math.PI * R / 12.5 + Math.PI * R / 10, Math.PI * R / 10 + Math.PI * R / 11 };

    // Clockwise round a 100 m circle, one sample a second: {unix ms, lon, lat, km/h}. It starts 0.3 rad
    // before the top (the start line) and ends 0.3 rad after three laps.
    static List<double[]> Track()
    {
        var l = new List<double[]>();
        double th = -0.3, t = T0;
        // Stops once the angle passes three full turns plus 0.3 rad, so the final start-line
        // crossing lies inside the data.
        while (th < 6 * Math.PI + 0.3)
        {
            // The speed changes at half-turn boundaries: 10 m/s for lap 1, 12.5 then 10 m/s for
            // lap 2, 10 then 11 m/s for lap 3, which gives the sector times in LapMs.
            double v = th < 2 * Math.PI ? 10 : th < 3 * Math.PI ? 12.5 : th < 5 * Math.PI ? 10 : 11;
            // The x and y offsets in metres become degrees with fixed factors, the longitude one
            // shrunk by the cosine of the latitude; Line uses the same factors, so timing lines
            // and samples agree. Speed is stored in km/h.
            l.Add(new[] { t, Lon0 + R * Math.Sin(th) / (30.92 * 3600 * Math.Cos(Lat0 * Math.PI / 180)), Lat0 + R * Math.Cos(th) / 111600, v * 3.6 });
            // Each one-second step moves v metres along the arc, so the angle grows by v/R, e.g.
            // 0.1 rad at 10 m/s.
            th += v / R;
            t += 1000;
        }
        return l;
    }

    // A timing line across the circle's top (y > 0) or bottom, from y0 to y1 metres north of the centre,
    // slightly slanted (x -5 to 5 m).
    static string Line(int id, double y0, double y1) => string.Format(Inv, "{0},{1},{2},{3},{4}", id,
        Lon0 - 5 / (30.92 * 3600 * Math.Cos(Lat0 * Math.PI / 180)), Lat0 + y0 / 111600, Lon0 + 5 / (30.92 * 3600 * Math.Cos(Lat0 * Math.PI / 180)), Lat0 + y1 / 111600);
    /// <summary>
    /// The start line spans 85 to 115 m north of the centre, across the circle's top where each lap
    /// begins.
    /// </summary>
    static readonly List<string> Start = new List<string> { Line(0, R - 15, R + 15) };

    /// <summary>
    /// Turns decimal degrees into NMEA ddmm.mmmm form: whole degrees times 100 plus the fraction in
    /// minutes, e.g. 35.5 becomes 3530.0000.
    /// </summary>
    static string Nmea(double deg) => ((int)deg * 100 + (deg - (int)deg) * 60).ToString("0.0000", Inv);

    // A track (by default the one above) as a logger download: $GPRMC sentences through 001's
    // AsGpsComposit into a .mivalia file.
    static string Mivalia(IEnumerable<double[]> track = null, string name = "run.mivalia")
    {
        // Created here because every test that writes a file goes through Mivalia or creates the
        // folder itself.
        Directory.CreateDirectory(Dir);
        var comp = new AsGpsComposit();
        comp.setLoggerMacAddress("00AABBCCDDEE");
        foreach (var p in track ?? Track())
        {
            var u = DateTimeOffset.FromUnixTimeMilliseconds((long)p[0]).UtcDateTime;
            // One RMC sentence per sample: UTC time and date from the sample's milliseconds,
            // latitude, longitude, and speed turned from km/h into knots by dividing by 1.852.
            string body = string.Format(Inv, "GPRMC,{0:HHmmss}.0,A,{1},N,{2},E,{3:0.000},0.0,{0:ddMMyy},,,A", u, Nmea(p[2]), Nmea(p[1]), p[3] / 1.852);
            // The checksum is taken over the body without the leading $, then appended after *.
            comp.parseNMEA0183("$" + body + "*" + LoggerCmd.getCheckSum0x00String(body));
        }
        var ms = new MemoryStream();
        comp.ToDp3Binary(new BinaryWriter(ms));
        string path = Path.Combine(Dir, name);
        File.WriteAllBytes(path, ms.ToArray());
        return path;
    }

    /// <summary>
    /// Passes when actual lies within tol of expected, both ends inclusive.
    /// </summary>
    static void Near(double expected, double actual, double tol) => Assert.InRange(actual, expected - tol, expected + tol);

    [Fact]
    public void LoadItemReadsAMivaliaByPathOrBytesAndWithinATimeWindow()
    {
        string path = Mivalia();
        var track = Track();
        var vm = new AnalyzeVm();
        LoadItem item = vm.loadItem(path);
        var inr = item.inner;
        // Column indexes are looked up by header name rather than fixed positions.
        int t = inr.getIndex("progtime[ms]"), sp = inr.getIndex("Speed(GPS)[km/h]"), d = inr.getIndex("Distance[m]");
        Assert.Equal(track.Count, inr.data.Count);
        Assert.Equal(T0, inr.orgUnixtimeMs);             // Japan time in the file, back to the same instant
        Assert.Equal("00AABBCCDDEE", inr.mac);
        // The file stores the first longitude multiplied by 460800; the tolerance of 1 absorbs
        // rounding in that scaled integer.
        Near(track[0][1] * 460800, inr.orgLonx128, 1);
        // Samples are one second apart, so row 60 sits at 60000 ms of program time.
        Assert.Equal(60000f, inr.data[60][t]);
        // Row 5 is still in lap 1 at 10 m/s, i.e. 36 km/h.
        Near(36, inr.data[5][sp], 0.2);
        // The distance at the last row is the sum of each one-second interval's starting speed in
        // m/s, i.e. all samples but the last; 5 m covers the curve and rounding.
        Near(track.Take(inr.data.Count - 1).Sum(p => p[3] / 3.6), inr.data.Last()[d], 5);
        // Loading a file adds its default scope, and here it is the only scope to draw.
        Assert.Same(item.defaultScope, vm.scopeList.Single());
        Assert.Equal(inr.data.Last()[t], vm.maxProgTime);

        // A window of 60000 ms from sample 30's instant: the item is re-based to that instant and
        // keeps rows 30 to 90 inclusive, 61 rows.
        var win = vm.loadItem(path, File.ReadAllBytes(path), track[30][0], 60000);
        Assert.Equal(2, vm.listLoadItem.Count);
        Assert.Equal(track[30][0], win.inner.orgUnixtimeMs);
        Assert.Equal(61, win.inner.data.Count);
        // The windowed load adds an item but no second drawn scope.
        Assert.Same(item.defaultScope, vm.scopeList.Single());
        // The same path and window with no bytes returns the item already loaded instead of adding
        // another.
        Assert.Same(win, vm.loadItem(path, null, track[30][0], 60000));
        Assert.Equal(2, vm.listLoadItem.Count);
        // 184 records: a window in the later half, and one from the second record.
        string even = Mivalia(track.Skip(1), "even.mivalia");
        // Windows of 30000 ms, both ends inclusive, so 31 rows, taken at two places in the shorter
        // file to show the start instant is matched wherever it falls.
        foreach (int i in new[] { 120, 2 })
        {
            var w = vm.loadItem(even, null, track[i][0], 30000);
            Assert.Equal(track[i][0], w.inner.orgUnixtimeMs);
            Assert.Equal(31, w.inner.data.Count);
        }

        // Two 256-byte zero buffers with unsupported extensions: both are refused with
        // NotImplementedException, the second naming the file in its message.
        Assert.Throws<NotImplementedException>(() => vm.loadItem("a.f3", new byte[256]));
        var e = Assert.Throws<NotImplementedException>(() => vm.loadItem("a.nmea", new byte[256]));
        Assert.Contains("file ext, is not impl. a.nmea", e.Message);
        // A path that does not exist and no bytes makes the load read the disk, which throws
        // FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => vm.loadItem(Path.Combine(Dir, "none.mivalia")));
    }

    [Fact]
    public void ToDp3BinWritesWhatDp3BinaryAndTheG28BlockReaderReadBack()
    {
        var a = new Dp3Binary();
        a.parse(File.ReadAllBytes(Mivalia()));
        byte[] bin = a.innr.ToDp3Bin();
        // The re-encoded bytes are padded with 0xFF up to the next 4096-byte boundary, e.g. 10000
        // bytes become a 12288-byte image; an exact multiple still gains one full 4096 page.
        byte[] img = Enumerable.Repeat((byte)0xFF, (bin.Length / 4096 + 1) * 4096).ToArray();
        bin.CopyTo(img, 0);
        var g = new Dp3g28Binary();
        g.parse(img);
        // The block reader must see the same rows, start instant and logger id, and the first six
        // columns within 0.2.
        Assert.Equal(a.innr.data.Count, g.innr.data.Count);
        Assert.Equal(a.innr.orgUnixtimeMs, g.innr.orgUnixtimeMs);
        Assert.Equal(a.innr.mac, g.innr.mac);
        for (int i = 0; i < a.innr.data.Count; i++)
            for (int c = 0; c < 6; c++)
                Near(a.innr.data[i][c], g.innr.data[i][c], 0.2);
    }

    [Fact]
    public void LapsFromTimingLinesWithDrawOrderBestSectorsAndRecentScopes()
    {
        var vm = new AnalyzeVm();
        var item = vm.loadItem(Mivalia());
        // Only the start line, so each scope runs from one start crossing to the next: three laps,
        // about 62.8, 56.5 and 60.0 s.
        var laps = item.getLaptimeScopeList(Start);
        Assert.Equal(3, laps.Count);
        for (int i = 0; i < 3; i++)
        {
            Near(LapMs[i] * 1000, laps[i].getTripTimeMs(), 250);
            // Every lap covers one circumference, 2π·100 ≈ 628 m.
            Near(2 * Math.PI * R, laps[i].getTripDistanceMetric(), 3);
        }
        laps.ForEach(vm.setDrawScope);
        // Scopes come back shortest trip time first, here 56.5, 60.0 and 62.8 s, with the
        // whole-run default scope, the longest, last.
        Assert.Equal(new[] { laps[1], laps[2], laps[0], item.defaultScope }, vm.scopeList);
        vm.removeDrawScope(item.defaultScope);
        // With the default scope gone, the longest remaining scope, lap 1, sets the playback
        // length.
        Assert.Equal(laps[0].getTripTimeMs(), vm.maxProgTime);

        // Two lines: each lap has two sectors; the best of each comes from another lap.
        var sect = item.getLaptimeScopeList(new List<string> { Start[0], Line(1, -R - 15, -R + 15) });
        Assert.All(sect, s => Assert.Equal(2, s.fromToInfo.subInfo.Count));
        Near((Math.PI * R / 12.5 + Math.PI * R / 11) * 1000, item.getBestBestScope(sect, 2).getTripTimeMs(), 250);
        // With false the laps are not closed at the next start crossing: each scope runs only from
        // the start line to the bottom line, so lap 2's is its 12.5 m/s half.
        var open = item.getLaptimeScopeList(new List<string> { Start[0], Line(1, -R - 15, -R + 15) }, false);
        Assert.Equal(new[] { 1, 1, 1 }, open.Select(s => s.fromToInfo.subInfo.Count));   // start to the last line
        Near(Math.PI * R / 12.5 * 1000, open[1].getTripTimeMs(), 250);
        var none = item.getLaptimeScopeList(new List<string> { Line(0, 2 * R, 2 * R + 30) });   // never crossed
        Assert.Empty(none);
        // The best of an empty list is still a scope, with zero trip time, so callers need no null
        // check.
        Assert.Equal(0f, item.getBestBestScope(none, 1).getTripTimeMs());

        // A standing start 0.5 m behind the line, 2 m/s² up to 10 m/s, then once round and past the line.
        var standing = new List<double[]>();
        for (int s = 0; s <= 70; s++)
        {
            // Distance covered is t² metres for the first 5 s (½·2·t²), then 25 m plus 10 m a
            // second; subtracting 0.5 puts the start half a metre before the line.
            double th = (-0.5 + (s <= 5 ? s * s : 25 + 10 * (s - 5))) / R;
            standing.Add(new[] { T0 + s * 1000, Lon0 + R * Math.Sin(th) / (30.92 * 3600 * Math.Cos(Lat0 * Math.PI / 180)), Lat0 + R * Math.Cos(th) / 111600, Math.Min(2 * s, 10) * 3.6 });
        }
        var lap = Assert.Single(vm.loadItem(Mivalia(standing, "standing.mivalia")).getLaptimeScopeList(Start));
        // The line is crossed when t² = 0.5, at √0.5 ≈ 0.71 s, and again once 2πR + 0.5 m is
        // covered, at 5 + (628.3 + 0.5 − 25)/10 ≈ 65.4 s, so the lap is ≈ 64.7 s.
        Near((5 + (2 * Math.PI * R + 0.5 - 25) / 10 - Math.Sqrt(0.5)) * 1000, lap.getTripTimeMs(), 250);

        float end = item.inner.data.Last()[0];
        // The recent scope is the last 30000 ms of the item, ending at its last row.
        var recent = item.getRecentScope(30000);
        Assert.Equal(end - 30000, recent.fromToInfo.fromTimeMs);
        Assert.Equal(30000f, recent.getTripTimeMs());
        // Given a lap, the recent scope begins where that lap ends instead, even though the run
        // continues only about 3 s past lap 3, well under 30 s.
        var after = item.getRecentScope(30000, laps[2]);
        Assert.Equal(laps[2].fromToInfo.toTimeMs, after.fromToInfo.fromTimeMs);
        Assert.Equal(end, after.fromToInfo.toTimeMs);
    }

    [Fact]
    public void PlaybackClockRunsAndValueDelegatesFollowTheSeekPosition()
    {
        var vm = new AnalyzeVm();
        var item = vm.loadItem(Mivalia());
        // Lap 2, whose first half at 12.5 m/s makes distance and heading differ from the whole
        // run's.
        var lap = item.getLaptimeScopeList(Start)[1];
        vm.setDrawScope(lap);
        vm.playStatus = AnalyzeVm.PlayStatus.PLAY;
        Thread.Sleep(300);
        // The range is wide, so only that time advances while playing is checked, not its rate.
        Assert.InRange(vm.currentTimePos, 50, 5000);
        Assert.True(vm.currentDistPos > 0);
        // Pause keeps the position; stop resets it to zero.
        vm.playStatus = AnalyzeVm.PlayStatus.PAUSE;
        float paused = vm.currentTimePos;
        Thread.Sleep(100);
        Assert.Equal(paused, vm.currentTimePos);
        vm.playStatus = AnalyzeVm.PlayStatus.STOP;
        Assert.Equal(0f, vm.currentTimePos);

        // Seek positions are measured from the start of each scope: 20000 ms is 200 m into the
        // whole run at 10 m/s, and 250 m into lap 2.
        vm.setSeekPos(20000);
        Near(200, vm.getDelgateGetValue(item, "Distance[m]")(), 2);
        // An unknown column name gives no delegate at all.
        Assert.Null(vm.getDelgateGetValue(item, "none"));
        // These delegates read the current seek position each time they are called, so they follow
        // later setSeekPos calls.
        var prog = vm.getDelgateGetScopeValue(lap, "progtime[ms]");
        var dist = vm.getDelgateGetScopeValue(lap, "Distance[m]");
        var head = vm.getDelgateGetScopeValue(lap, "Heading[deg]");
        Near(20000, prog(), 5);
        Near(250, dist(), 4);                  // 12.5 m/s in lap 2's first half
        // 250 m is 2.5 rad past the top; the clockwise direction of travel (cos θ east, −sin θ
        // north) gives a compass bearing of about −127°.
        Near(Math.Atan2(Math.Cos(2.5), -Math.Sin(2.5)) * 180 / Math.PI, head(), 6);
        vm.setSeekPos(1e6f);
        Near(lap.getTripTimeMs(), prog(), 1);   // past the lap's end it stays there

        // In distance mode the seek value is metres, so seeking 250 m lands back near 20000 ms of
        // lap 2.
        vm.searchMode = AnalyzeVm.SearchMode.DISTANCE;
        vm.setSeekPos(250);
        Near(20000, prog(), 300);
        Near(250, dist(), 0.5);

        // Playing along a live lap timer (held 400 ms behind its plot's end), whose plot is then
        // taken off: playback runs on to the end.
        var live = vm.loadItem(AnalyzeVm.LAPTIMER_KEYWORD);
        live.prepareLaptimer(Start);
        foreach (var p in Track().Take(3))
            live.addAsLive(p[0], p[1], p[2], p[3]);
        var recent = live.getRecentScope(1000);
        vm.setDrawScope(recent);
        vm.playStatus = AnalyzeVm.PlayStatus.PLAY;
        Thread.Sleep(800);
        vm.setLiveDrawScope(recent);
        Thread.Sleep(1500);
        // The status falls back to STOP without a call, which is how reaching the end shows.
        Assert.Equal(AnalyzeVm.PlayStatus.STOP, vm.playStatus);
    }

    [Fact]
    public void CoursesNearAPointAndTheChosenCourseBecomesTheOrigin()
    {
        var vm = new AnalyzeVm();
        var list = new List<string> {
            "far.txt,140.5,35.5,140.4,35.4,140.6,35.6", "",
            "okegawa.txt,139.5,35.542,139.49,35.53,139.51,35.55",
            "mid.txt,139.5,35.542,139.49,35.53,139.51,35.55",
            "near.txt,139.501,35.5,139.51,35.51,139.49,35.49" };
        var pois = vm.getPoiListByLonLatDeg(Lon0, Lat0, list);
        // The 0.042° northern points lie about 4.7 km away and the far course about a degree away;
        // results are nearest first.
        Assert.Equal(new[] { "near.txt", "mid.txt" }, pois.Select(p => p.name));   // 4.7 km, x1.1 for okegawa
        // The bounding minimum takes the smaller longitude and latitude of the two corner pairs.
        Assert.Equal(new[] { 139.49, 35.49 }, pois[0].min);
        // A blank entry is passed over inside a longer list, yet a list of just one blank entry
        // throws FormatException.
        Assert.Throws<FormatException>(() => vm.getPoiListByLonLatDeg(Lon0, Lat0, new List<string> { "" }));

        var item = vm.loadItem(Mivalia());
        var poi = pois[0];
        // Lines before the blank one become the timing lines, the points after it one course
        // outline.
        vm.setPoi(poi, new List<string> { Start[0], "", "139.5,35.5", "139.501,35.5001" });
        Assert.Equal(Start, poi.pec);
        var outline = Assert.Single(poi.course);
        // Outline points are metres from the course's centre point at 139.501, 35.5: the point to
        // its west comes out negative in x, the one north of it positive in y.
        Near(-FLSingleton.getLineLengthDeg(139.5, 35.5, 139.501, 35.5), outline[0][0], 0.01);
        Near(FLSingleton.getLineLengthDeg(139.5, 35.5, 139.5, 35.5001), outline[1][1], 0.01);

        // The same course from a text file named in the list.
        string course = Path.Combine(Dir, "course.txt");
        File.WriteAllLines(course, new[] { Start[0], "", "139.5,35.5", "139.501,35.5001" });
        // A list entry naming an existing text file is read as that course's lines, the file name
        // standing for the course.
        var fromFile = vm.getPoiListByLonLatDeg(Lon0, Lat0, new List<string> { course }).Single();
        Assert.Equal(Start, fromFile.pec);
        Assert.Equal(2, Assert.Single(fromFile.course).Count);

        var before = item.getLaptimeScopeList(poi.pec).Select(s => s.getTripTimeMs()).ToList();
        float x0 = item.inner.data[0][item.inner.getIndex("xMetric[m]")];
        // Moving the origin to the chosen course's centre point re-bases the scaled longitude and
        // shifts every x by the distance between the old and new origin longitudes.
        vm.updateLoadItemByPOI(item);
        Assert.Equal(poi.cp[0] * 460800, item.inner.orgLonx128, 3);
        Near(x0 - FLSingleton.getLineLengthDeg(Track()[0][1], Lat0, 139.501, Lat0), item.inner.data[0][item.inner.getIndex("xMetric[m]")], 0.5);
        var after = item.getLaptimeScopeList(poi.pec);
        Assert.Equal(before.Count, after.Count);
        // Laps depend only on the timing lines, so moving the origin leaves each lap time within 1
        // ms.
        for (int i = 0; i < after.Count; i++)
            Near(before[i], after[i].getTripTimeMs(), 1);
    }

    [Fact]
    public void LiveLapTimerCountsLapsRunsAgainstTheBestLapAndRecordsAMivalia()
    {
        var vm = new AnalyzeVm();
        var item = vm.loadItem(AnalyzeVm.LAPTIMER_KEYWORD);
        Assert.True(item.inner.isLive);
        // A live item has no default scope, so nothing is drawn until scopes are set.
        Assert.Empty(vm.scopeList);
        item.prepareLaptimer(Start);
        var laps = new List<Scope>();
        Scope best = null;
        var file = new MemoryStream();
        var run = new List<float>();
        var lapNo = new List<int>();
        foreach (var p in Track())
        {
            // addAsLive returns the encoded chunks for each new row, written in order to build a
            // recording.
            foreach (var c in item.addAsLive(p[0], p[1], p[2], p[3]))
                file.Write(c, 0, c.Length);
            // Passing laps and best by reference lets each call append completed laps and move
            // best to the fastest so far.
            run.Add(item.getRuntimeForLaptimer(laps, ref best));
            lapNo.Add(item.getCurrentLap(laps));
        }
        Assert.Equal(3, laps.Count);
        for (int i = 0; i < 3; i++)
            Near(LapMs[i] * 1000, laps[i].getTripTimeMs(), 250);
        // Lap 2 (≈ 56.5 s) is the fastest of the three.
        Assert.Same(laps[1], best);
        Assert.Equal(0, lapNo[0]);
        // Lap numbers go 0 before the first start crossing, 1 to 3 during the laps, and 4 after
        // the last crossing.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, lapNo.Distinct());
        Assert.Equal(0f, run[lapNo.IndexOf(2) - 1]);   // no best lap yet
        // Lap 2 against lap 1, at its end; lap 3 against lap 2, largest at half way and at its end.
        Near((LapMs[1] - LapMs[0]) * 1000, run[lapNo.LastIndexOf(2)], 400);
        // Against lap 2, lap 3 loses most by half way: πR·(1/10 − 1/12.5) ≈ 6.3 s; at its end it
        // is back to 60.0 − 56.5 ≈ 3.4 s.
        Near(Math.PI * R * (1 / 10.0 - 1 / 12.5) * 1000, Enumerable.Range(0, run.Count).Where(i => lapNo[i] == 3).Max(i => run[i]), 400);
        Near((LapMs[2] - LapMs[1]) * 1000, run[lapNo.LastIndexOf(3)], 400);
        // The runtime is also stored in the row just added, under the Runtime[ms] column.
        Assert.Equal(run.Last(), item.inner.data.Last()[item.inner.getIndex("Runtime[ms]")]);
        Assert.Empty(item.addAsLive(Track().Last()[0], Lon0, Lat0, 0));   // not newer: no row, no record

        // The concatenated chunks form a file the ordinary reader accepts, with the same rows and
        // start instant.
        var back = new Dp3Binary();
        back.parse(file.ToArray());
        Assert.Equal(item.inner.data.Count, back.innr.data.Count);
        Assert.Equal(T0, back.innr.orgUnixtimeMs);
        Near(item.inner.data.Last()[5], back.innr.data.Last()[5], 1);
    }

    [Fact]
    public void DefiLogFromDmyBuildReadsBackAsCsvAndForTheViewer()
    {
        var w = new Defi2016Binary();
        w.prepareDmyBuild();
        // index, 18 sensor words, 8 sensor bytes, y/m/d, ms of day, lat and lon x1e7, GPS speed x10, SN, 6 motion words
        foreach (int i in new[] { 0, 1, 5 })
            w.putDmyInnrData(string.Join("\t", new double[] { i, 600 }.Concat(Enumerable.Repeat(1000.0, 17)).Concat(Enumerable.Repeat(100.0, 8))
                .Concat(new double[] { 2023, 11, 14, 3600000 + i * 100, 355000000 + i * 896, 1395000064, 360, 8 }).Concat(Enumerable.Repeat(5000.0, 6))));
        byte[] dsd = w.dmyBuild();
        // A 48-byte header plus 96 bytes per row.
        Assert.Equal(48 + 3 * 96, dsd.Length);
        string path = Path.Combine(Dir, "log.dsd");
        Directory.CreateDirectory(Dir);
        File.WriteAllBytes(path, dsd);

        var r = new Defi2016Binary();
        r.parse(File.ReadAllBytes(path));
        Assert.Equal(3, r.innr.data.Count);
        Assert.Equal(60f, r.innr.data[0][r.innr.getIndex(Defi2016Binary.L_AdvSpeed)]);
        // The motion words of 5000 read back as 1 on this axis.
        Assert.Equal(1f, r.innr.data[0][r.innr.getIndex(Defi2016Binary.L_Gx)]);
        string[] csv = r.ToCSV().TrimEnd('\n').Split('\n');
        Assert.Equal(3, csv.Length);                      // the row 100 ms after the first is dropped
        Assert.StartsWith("Unixtime_ms,lonx128,laty128,spd[km/h],logIndex,Speed(ADV)[km/h],", csv[0]);
        string[] last = csv[2].Split(',');
        // The ms of day 3600000 plus 500 on 2023-11-14 is T0 + 500, so the last kept row is row 5.
        Assert.Equal((T0 + 500).ToString(Inv), last[0]);
        // Longitude and latitude stored times 1e7 come out in the same scaled form as the .mivalia
        // reader, multiplied by 460800.
        Near(139.5000064 * 460800, double.Parse(last[1], Inv), 1);
        Near((35.5 + 5 * 896e-7) * 460800, double.Parse(last[2], Inv), 1);
        Assert.Equal("36", last[3]);
        Assert.Equal("5", last[4]);

        var a = new Defi2016Binary();
        // Parsing by path gives the viewer's form: the same header and rows, with the position
        // columns numeric.
        a.parse(path);
        Assert.Equal(csv[0], a.getCsvHeader());
        var rows = a.data;
        Assert.Equal(3, rows.Count);
        Assert.Equal(last[2], rows[2][2].ToString("F0", Inv));
        Assert.Equal(36.0, rows[2][a.getIndex("Speed(GPS)[km/h]")]);

        // Flipping one bit in the last header byte makes the file unreadable: parsing throws
        // IOException.
        dsd[47] ^= 1;
        Assert.Throws<IOException>(() => new Defi2016Binary().parse(dsd));
    }
}
