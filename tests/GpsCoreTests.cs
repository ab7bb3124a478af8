/*
 * Checks the GPS core without a logger. RMC sentences are built with checksums from LoggerCmd and
 * fed to AsGpsComposit, then ToDp3Binary's output is checked: header fields are little-endian and
 * records are 16-byte big-endian. Further tests check that a GSV sentence with no fields is
 * dropped, and that BinaryReaderEx reads big-endian until setEndian(false) is called.
 */
using System;
using System.IO;
using TellaVia;
using Xunit;

public class GpsCoreTests
{
    // ddmm.mmmm text for a degree value, as a GPS sends it.
    static string Nmea(double deg) => ((int)deg * 100 + (deg - (int)deg) * 60).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a complete $GPRMC sentence with status A and N/E hemispheres, ending in "*" and the
    /// checksum of the text between "$" and "*". Nmea writes 35.5 degrees as 35*100 + 0.5*60 =
    /// "3530.0000".
    /// </summary>
    static string Rmc(string utc, double lat, double lon, double knots, string ddmmyy)
    {
        string body = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "GPRMC,{0},A,{1},N,{2},E,{3:0.0},0.0,{4},,,A", utc, Nmea(lat), Nmea(lon), knots, ddmmyy);
        return "$" + body + "*" + LoggerCmd.getCheckSum0x00String(body);
    }

    /// <summary>
    /// Reads four bytes most significant first, so 00 00 00 0A gives 10.
    /// </summary>
    static uint BE32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);

    [Fact]
    public void RmcSentencesBecomeMivaliaWithLittleEndianHeaderAndBigEndianRecords()
    {
        // A fresh composite, so the export holds only the six fixes fed below.
        var comp = new AsGpsComposit();
        comp.setLoggerMacAddress("00AABBCCDDEE");
        // The first fix is at 14:59:59, and the loop adds fixes at 15:00:01 through 15:00:05, each
        // moving 0.0001 degrees north at 30 knots.
        comp.parseNMEA0183(Rmc("145959.0", 35.5, 139.5, 0.0, "141123"));   // standing start
        for (int s = 0; s < 5; s++)
            comp.parseNMEA0183(Rmc("15000" + (s + 1) + ".0", 35.5 + s * 0.0001, 139.5, 30.0, "141123"));

        var ms = new MemoryStream();
        comp.ToDp3Binary(new BinaryWriter(ms));
        byte[] b = ms.ToArray();

        Assert.Equal(0x100, BitConverter.ToInt32(b, 0));
        // The value at offset 12 is the total length: a 256-byte header plus six 16-byte records.
        Assert.Equal(6 * 16 + 256, BitConverter.ToInt32(b, 12));
        Assert.Equal("0000000000000000", System.Text.Encoding.ASCII.GetString(b, 16, 16));
        Assert.Equal("00AABBCCDDEE", System.Text.Encoding.ASCII.GetString(b, 32, 12));
        Assert.Equal(256, BitConverter.ToInt32(b, 128));
        // 14:59:59 UTC on 14 Nov is 23:59:59 JST; 15:00:01 UTC rolls to 00:00:01 on 15 Nov.
        Assert.Equal(20231114, BitConverter.ToInt32(b, 136));
        Assert.Equal(256, BitConverter.ToInt32(b, 140));
        Assert.Equal(20231115, BitConverter.ToInt32(b, 144));
        Assert.Equal(256 + 16, BitConverter.ToInt32(b, 148));
        Assert.Equal(256 + 6 * 16, b.Length);
        // First record: 23:59:59.0 JST, lon/lat in 1/128 arc-second, speed 0.
        Assert.Equal(2359590u, BE32(b, 256));
        // There are 460800 units per degree (3600 × 128), so 139.5 degrees is 64281600. The ±2
        // range allows for rounding.
        Assert.InRange((int)BE32(b, 260) - (int)(139.5 * 460800), -2, 2);
        Assert.InRange((int)BE32(b, 264) - (int)(35.5 * 460800), -2, 2);
        // Second record: 00:00:01.0, 30 kn = 55.56 km/h stored ×10 big-endian.
        Assert.Equal(10u, BE32(b, 272));
        // 30 knots × 1.852 gives 55.56 km/h, which is stored at record bytes 12–13 as 555,
        // truncated.
        Assert.Equal(555, b[272 + 12] << 8 | b[272 + 13]);

        // A second fix at 00:00:05.0 and one at 00:00:05.5: the last group is written too, and a
        // second export writes the same bytes (the spread of the same-time pair is not kept).
        comp.parseNMEA0183(Rmc("150005.0", 35.5005, 139.5, 30.0, "141123"));
        comp.parseNMEA0183(Rmc("150005.5", 35.5006, 139.5, 30.0, "141123"));
        ms = new MemoryStream();
        comp.ToDp3Binary(new BinaryWriter(ms));
        b = ms.ToArray();
        // Both new fixes are written, giving 6 + 2 = 8 records. The record at index 7 holds
        // 00:00:05.5, stored as 55.
        Assert.Equal(256 + 8 * 16, b.Length);
        Assert.Equal(55u, BE32(b, 256 + 7 * 16));
        ms = new MemoryStream();
        comp.ToDp3Binary(new BinaryWriter(ms));
        Assert.Equal(b, ms.ToArray());
    }

    [Fact]
    public void GsvSentenceWithoutFieldsIsLeftOutAndTheLastGsvIsReturned()
    {
        var comp = new AsGpsComposit();
        // A GSV sentence carrying only its count field, which leaves no GSV leaf behind.
        comp.parseNMEA0183("$GPGSV,3*" + LoggerCmd.getCheckSum0x00String("GPGSV,3"));   // cut short
        Assert.Null(comp.getLastGsvLeaf());
        // One message of one, reporting 4 satellites, each given as id, elevation, azimuth and
        // SNR.
        string body = "GPGSV,1,1,04,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45";
        comp.parseNMEA0183("$" + body + "*" + LoggerCmd.getCheckSum0x00String(body));
        AsGpsGsvLeaf gsv = comp.getLastGsvLeaf();
        Assert.Equal(1, gsv.getMessageId());
        Assert.Equal(4, gsv.getTotalSatNum());
    }

    [Fact]
    public void BinaryReaderExReadsBigEndianUntilSwitchedOff()
    {
        var r = new BinaryReaderEx(new MemoryStream(new byte[] { 0x12, 0x34, 0x12, 0x34, 0x56, 0x78, 0xFF, 0xFE, 0x12, 0x34 }));
        // Big-endian by default: 12 34 is read as 0x1234. FF FE as a signed 16-bit value gives -2.
        Assert.Equal(0x1234, r.ReadUInt16());
        Assert.Equal(0x12345678, r.ReadInt32());
        Assert.Equal(-2, r.ReadInt16());
        // After switching to little-endian, the same bytes 12 34 are read as 0x3412.
        r.setEndian(false);
        Assert.Equal(0x3412, r.ReadUInt16());
    }
}
