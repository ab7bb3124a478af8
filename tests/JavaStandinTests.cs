using System.IO;
using Xunit;
using J = java.lang;

// The Java behaviour that 002's jobs rest on (NMEA/CSV text, course files, dp3x records, lap ranking),
// checked with the same calls and format strings the code uses.
public class JavaStandinTests
{
    static string Dir()
    {
        string d = Path.Combine(Path.GetTempPath(), "javastandin-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    [Fact]
    public void FormatStringsOfNmeaCsvAndLogTextPrintAsJava()
    {
        // NMEA position (AsGpsRmcLeaf): degrees then zero-padded minutes.
        Assert.Equal("3505.5000000000,N,", J.String.format("%d%013.10f,N,", J.Integer.valueOf(35), J.Double.valueOf(5.5)));
        Assert.Equal("35'07.250", J.String.format("%d'%06.3f", J.Integer.valueOf(35), J.Double.valueOf(7.25)));
        // %f rounds HALF_UP on the decimal the double prints as (0.15 is stored just below 0.15).
        Assert.Equal("0.2,1.001,-0.0", J.String.format("%.1f,%.3f,%.1f", J.Double.valueOf(0.15), J.Double.valueOf(1.0005), J.Double.valueOf(-0.04)));
        Assert.Equal("12.500000 -0.2", J.String.format("%f %.1f", J.Float.valueOf(12.5f), J.Double.valueOf(-0.15)));
        // Addresses and checksums: two's complement hex, %c of a byte, %s of a box in Java text.
        Assert.Equal("0x00ff - 0xffffffff", J.String.format("0x%04x - 0x%04x", J.Integer.valueOf(255), J.Integer.valueOf(-1)));
        Assert.Equal("0A|A|u412 : 12.0 null\r\n", J.String.format("%02X|%c|u4%d : %s %s\r\n", J.Byte.valueOf(10), J.Byte.valueOf(65), J.Integer.valueOf(12), J.Double.valueOf(12), null));
        // Double.toString as LaplaceZero appends it to the JS/CSV text.
        var sb = new J.StringBuilder("v=").append(12.0).append(",").append(1e-4).append(",").append(0.001).append(",").append(1e7)
            .append(",").append(-123.456).append(",").append(J.Double.valueOf(2.6784e9));
        Assert.Equal("v=12.0,1.0E-4,0.001,1.0E7,-123.456,2.6784E9", sb.toString());
        Assert.Equal("ab", new J.StringBuffer().append(new[] { 'a', 'b' }).toString());
    }

    [Fact]
    public void SplitMatchesAndParseFollowJavaRules()
    {
        Assert.Equal(new[] { "a", "", "b" }, J.String.instancehelper_split("a,,b,,", ","));      // trailing empties dropped
        Assert.Equal(new[] { "key", "v=w" }, J.String.instancehelper_split("key=v=w", "=", 2));  // Dp3HttpClient response line
        Assert.Equal(new[] { "1", "2", "3,4" }, J.String.instancehelper_split("1,2,3,4", ",", 3));
        Assert.Equal(new[] { "" }, J.String.instancehelper_split("", ","));
        Assert.Equal(new[] { "l1", "l2" }, J.String.instancehelper_split("l1\r\nl2\r\n", "[\r\n]{1,2}"));
        // matches is a whole-string match: a .dvp line id is one digit with an optional minus.
        Assert.True(J.String.instancehelper_matches("-1", "^-{0,1}[0-9]"));
        Assert.False(J.String.instancehelper_matches("12", "^-{0,1}[0-9]"));
        Assert.False(J.String.instancehelper_matches(";poi", "^;p"));
        Assert.True(J.String.instancehelper_matches("run.dp3x", ".*\\.dp3x$"));
        Assert.Equal("run", J.String.instancehelper_replaceAll("run.mivalia", ".mivalia$", ""));
        // parse* throw NumberFormatException (a java.lang.Exception), also on overflow.
        Assert.Equal(255, J.Integer.parseInt("ff", 16));
        Assert.Equal(long.MinValue, J.Long.parseLong("-9223372036854775808"));
        Assert.Equal(-0.5, J.Double.parseDouble(" -.5 "));
        foreach (var bad in new System.Action[] { () => J.Integer.parseInt("80000000", 16), () => J.Integer.parseInt(" 1"),
            () => J.Short.parseShort("8000", 16), () => J.Double.parseDouble("1,5"), () => J.Integer.parseInt("") })
            Assert.IsAssignableFrom<J.Exception>(Assert.Throws<J.NumberFormatException>(bad));
    }

    [Fact]
    public void LapComparatorsSaturateSortStablyAndCountsKeepFirstKey()
    {
        // A missing lap is 2.6784e9 s; scaled by 1e5 the difference must saturate, not wrap.
        Assert.Equal(int.MaxValue, IKVM.Runtime.ByteCodeHelper.d2i(2.6784e9 * 100000.0));
        Assert.Equal(int.MinValue, IKVM.Runtime.ByteCodeHelper.d2i(-2.6784e14));
        Assert.Equal(0, IKVM.Runtime.ByteCodeHelper.d2i(double.NaN));
        Assert.Equal(long.MaxValue, IKVM.Runtime.ByteCodeHelper.d2l(1e30));
        Assert.Equal(3, J.Double.valueOf(3.9).intValue());

        var laps = new java.util.ArrayList();
        foreach (var t in new[] { 62.5, 60.7, 2.6784e9, 60.2, 59.0 }) laps.add(J.Double.valueOf(t));
        java.util.Collections.sort(laps, new ByWholeSecond());
        var order = new System.Collections.Generic.List<double>();
        for (int i = 0; i < laps.size(); i++) order.Add(((J.Double)laps.get(i)).doubleValue());
        Assert.Equal(new[] { 59.0, 60.7, 60.2, 62.5, 2.6784e9 }, order);                       // 60.7 and 60.2 tie: kept in order
        Assert.Throws<J.IndexOutOfBoundsException>(() => laps.get(5));

        var cnt = new java.util.HashMap();
        cnt.put("0,2,1", J.Integer.valueOf(2)); cnt.put("0,1,2", J.Integer.valueOf(2)); cnt.put("0,2,1", J.Integer.valueOf(2));
        var it = cnt.keySet().iterator();
        Assert.Equal("0,2,1", it.next());
        Assert.Null(cnt.get("x"));
    }

    sealed class ByWholeSecond : J.Object, java.util.Comparator
    {
        public int compare(object a, object b) => IKVM.Runtime.ByteCodeHelper.d2i(((J.Double)a).doubleValue() - ((J.Double)b).doubleValue());
        bool java.util.Comparator.equals(object o) => Equals(o);
    }

    [Fact]
    public void CalendarInMachineZoneUsesZeroBasedMonthsAndRollsLeniently()
    {
        Assert.Equal("Asia/Tokyo", System.Environment.GetEnvironmentVariable("TZ"));
        var c = java.util.Calendar.getInstance();
        c.setTimeInMillis(0);
        c.set(2024, 0, 1, 5, 30, 15);                        // 1 Jan 2024 05:30:15 JST, ms kept at 0
        c.set(java.util.Calendar.MILLISECOND, 250);
        Assert.Equal(1704054615250L, c.getTimeInMillis());
        Assert.Equal(9 * 3600 * 1000, c.get(java.util.Calendar.ZONE_OFFSET));
        c.add(java.util.Calendar.HOUR_OF_DAY, -9);           // Dp3BinParser: JST to UTC
        Assert.Equal(new[] { 2023, 11, 31, 20, 30 }, new[] { c.get(1), c.get(2), c.get(5), c.get(11), c.get(12) });
        Assert.Equal("2023/12/31 20:30:15", new java.text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss").format(c.getTime()));
        c.set(java.util.Calendar.MONTH, 13);                 // lenient: 31 "February 2024" is 2 March 2024
        Assert.Equal(new[] { 2024, 2, 2 }, new[] { c.get(1), c.get(2), c.get(5) });

        // Week of year in UTC (share file names): Sunday first, week 1 holds 1 January.
        var u = java.util.Calendar.getInstance(java.util.TimeZone.getTimeZone("UTC"));
        Assert.Equal(0, u.get(java.util.Calendar.ZONE_OFFSET));
        foreach (var (ms, week) in new[] { (1704499200000L, 1), (1704585600000L, 2), (1735603200000L, 1), (1703894400000L, 52), (1703980800000L, 1) })
        {   // Sat 6 Jan 2024, Sun 7 Jan 2024, Tue 31 Dec 2024, Sat 30 Dec 2023, Sun 31 Dec 2023
            u.setTimeInMillis(ms);
            Assert.Equal(week, u.get(java.util.Calendar.WEEK_OF_YEAR));
        }
        var g = java.util.Calendar.getInstance(java.util.TimeZone.getTimeZone("GMT+0000"));
        g.setTimeInMillis(1704054615250L);
        Assert.Equal(20, g.get(java.util.Calendar.HOUR_OF_DAY));
    }

    [Fact]
    public void PoiDatZipRoundTripReadsTheRequestedDvpLines()
    {
        string dir = Dir(), poi = Path.Combine(dir, "poi.dat");
        var zos = new java.util.zip.ZipOutputStream(new java.io.FileOutputStream(new java.io.File(poi)));
        foreach (var (name, text) in new[] { ("motegi.dvp", ";cp,140.2,36.5\r\n"), ("suzuka.dvp", ";cp,136.5,34.8\r\n0,1,2,3,4\r\n1,5,6,7,8\r\n") })
        {
            zos.putNextEntry(new java.util.zip.ZipEntry(name));
            zos.write(J.String.instancehelper_getBytes(text));
        }
        zos.close();

        // As LaplaceAnalyzer reads a course: scan entries by name, then read lines of that entry.
        var zip = new java.util.zip.ZipInputStream(new java.io.FileInputStream(poi));
        java.util.zip.ZipEntry e;
        do { e = zip.getNextEntry(); } while (e != null && e.getName() != "suzuka.dvp");
        var r = new java.io.BufferedReader(new java.io.InputStreamReader(zip));
        Assert.Equal(";cp,136.5,34.8", r.readLine());
        Assert.Equal("0,1,2,3,4", r.readLine());
        Assert.Equal("1,5,6,7,8", r.readLine());
        Assert.Null(r.readLine());
        Assert.Null(zip.getNextEntry());
        Assert.Equal(-1, zip.read());                        // no entry left: end of stream
        r.close(); zip.close();
    }

    [Fact]
    public void Dp3xFileIoIsBigEndianEndsWithMinusOneAndThrowsJavaExceptions()
    {
        string dir = Dir(), path = Path.Combine(dir, "run.dp3x");
        // "rw" creates the missing file (Dp3xManager); a second reader may open it meanwhile.
        var raf = new java.io.RandomAccessFile(new java.io.File(path), "rw");
        var fis = new java.io.FileInputStream(path);
        var bb = java.nio.ByteBuffer.allocate(6);
        bb.putInt(0x01020304).order(java.nio.ByteOrder.LITTLE_ENDIAN).putShort(0x0506);
        raf.write(bb.array());
        raf.write(J.String.instancehelper_getBytes("line1\r\nline2"), 0, 12);
        Assert.Equal(18L, raf.length());
        raf.seek(0);
        Assert.Equal(0x01020304, raf.readInt());
        Assert.Equal(0x0605, raf.readShort());
        Assert.Equal("line1", raf.readLine());
        Assert.Equal("line2", raf.readLine());
        Assert.Null(raf.readLine());
        Assert.Equal(-1, raf.read());
        Assert.Equal(-1, raf.read(new byte[4], 0, 4));
        Assert.Throws<java.io.EOFException>(() => raf.readInt());
        raf.close();

        var b = new byte[32];
        Assert.Equal(18, fis.read(b, 0, 32));
        Assert.Equal(-1, fis.read(b));
        fis.close();
        var rb = java.nio.ByteBuffer.allocate(6);
        System.Array.Copy(b, rb.array(), 6);
        Assert.Equal(0x01020304, rb.getInt());
        Assert.Equal(0x0506, rb.order(java.nio.ByteOrder.LITTLE_ENDIAN).getShort());
        Assert.Throws<java.nio.BufferUnderflowException>(() => rb.get());

        // DataOutputStream.writeInt is big-endian; write(int) writes the low byte.
        var baos = new java.io.ByteArrayOutputStream();
        var dos = new java.io.DataOutputStream(baos);
        dos.writeInt(-2); dos.write(0x1FF);
        ((java.io.FilterOutputStream)dos).close();
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE, 0xFF }, baos.toByteArray());

        // A missing file is a FileNotFoundException, which the callers catch as java.io.IOException.
        string missing = Path.Combine(dir, "none.dp3x");
        Assert.Throws<java.io.FileNotFoundException>(() => new java.io.FileInputStream(missing));
        var ex = Assert.Throws<java.io.FileNotFoundException>(() => new java.io.RandomAccessFile(missing, "r"));
        Assert.StartsWith("java.io.FileNotFoundException: ", J.Throwable.instancehelper_toString(ex));
        Assert.False(File.Exists(missing));
    }

    [Fact]
    public void CatchAllBlocksSeeJavaExceptionsAndRethrowErrors()
    {
        var npe = IKVM.Runtime.ByteCodeHelper.MapException<J.Exception>(new System.NullReferenceException(), IKVM.Runtime.ByteCodeHelper.MapFlags.None);
        Assert.IsType<J.NullPointerException>(npe);
        Assert.IsType<java.io.IOException>(IKVM.Runtime.ByteCodeHelper.MapException<J.Exception>(new IOException("disk"), 0));
        Assert.IsType<J.ArrayIndexOutOfBoundsException>(ikvm.runtime.Util.mapException(new System.IndexOutOfRangeException()));
        Assert.Null(IKVM.Runtime.ByteCodeHelper.MapException<J.Exception>(new System.OutOfMemoryException(), 0));
        var own = new java.io.IOException("x");
        Assert.Same(own, IKVM.Runtime.ByteCodeHelper.MapException<J.Exception>(own, 0));
        Assert.Equal("java.io.IOException: x", own.toString());
        Assert.Null(new java.io.IOException().getMessage());
    }
}
