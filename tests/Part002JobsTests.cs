using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
}
