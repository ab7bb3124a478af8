using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LAP_ZallaLix;
using TellaVia;
using Xunit;

// Tests of 001 share FLSingleton's GPS composite; other parts' tests that use it can join this collection.
[Collection("FLSingleton")]
public class Part001Tests
{
    static string Frame(string body) => "$" + body + "*" + LoggerCmd.getCheckSum0x00String(body) + "\r";

    // One MTK log record per entry (mask 0000003F with height, 0000002F without, 0004002F with 7 ms), after a 512-byte sector header.
    static byte[] MtkImage(bool height, params (int utc, ushort valid, double lat, double lon, float kmh)[] recs) => MtkImage(height, false, recs);
    static byte[] MtkImage(bool height, bool withMs, params (int utc, ushort valid, double lat, double lon, float kmh)[] recs)
    {
        var ms = new MemoryStream();
        ms.Write(new byte[512], 0, 512);
        foreach (var r in recs)
        {
            var rm = new MemoryStream();
            var w = new BinaryWriter(rm);
            w.Write(r.utc); w.Write(r.valid); w.Write(r.lat); w.Write(r.lon);
            if (height) w.Write(12.5f);
            w.Write(r.kmh);
            if (withMs) w.Write((ushort)7);
            byte[] b = rm.ToArray();
            byte x = 0;
            foreach (byte c in b) x ^= c;
            ms.Write(b, 0, b.Length);
            ms.WriteByte((byte)'*');
            ms.WriteByte(x);
        }
        return ms.ToArray();
    }

    static (int, ushort, double, double, float)[] Track(int n, float kmh) =>
        Enumerable.Range(0, n).Select(i => (1700000000 + i, (ushort)2, 35.5 + i * 0.0001, 139.5, kmh)).ToArray();

    // Upper-case hex of [addr, addr+0x800), 0xFF past the data, as the logger serves it.
    static string Chunk(byte[] log, long addr) =>
        string.Concat(Enumerable.Range(0, 0x800).Select(i => (addr + i < log.Length ? log[addr + i] : (byte)0xFF).ToString("X2")));

    static AsGpsComposit FreshComposit()
    {
        var el = FLSingleton.getInstance().getAutoStatusElements();
        el.flush();
        return el.m_gpsComposit;
    }

    static uint BE32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
    static int BE16(byte[] b, int o) => b[o] << 8 | b[o + 1];

    /// <summary>
    /// The serial form with a scripted logger in place of the port: each command sent gets the
    /// logger's reply posted back into DelegateMsgReceptor; the form's own timer gives the ticks.
    /// </summary>
    class ScriptedForm : Form_SerialPort
    {
        public string model = "TSI_747PROj", mac = "00AABBCCDDEE", tid = "GL770M123456", fw = "1.77";
        public byte[] log = new byte[0];
        public int lateChunkOnce = -1;
        string lateReply;
        public bool failSend;
        public List<string> bauds = new List<string>(), sent = new List<string>();

        protected override bool openPort(string port, string bps) { bauds.Add(bps); return true; }

        protected override void sendMsg(string msg)
        {
            if (failSend) throw new IOException("unplugged");
            string body = LoggerCmd.getMessageBody(msg);
            sent.Add(body);
            string[] f = body.Split(',');
            string reply;
            switch (f[0] == "PMTK182" ? f[0] + "," + f[1] : body)
            {
                case "PTSI000,TSI": reply = "PTSI001," + model; break;
                case "PMTK492": reply = "PMTK592," + mac; break;
                case "PTSI770,2,6000": reply = "PTSI770,2,6000," + tid; break;
                case "PTSI999,9": reply = "PTSI999,9,2014," + fw + ",6.10"; break;
                case "PMTK000": reply = "PMTK001,0,3"; break;
                case "PMTK182,2": reply = f[2] == "2" ? "PMTK182,3,2,0000003F" : "PMTK182,3,8," + log.Length.ToString("X8"); break;
                case "PMTK182,7":
                    long addr = Convert.ToInt64(f[2], 16);
                    reply = "PMTK182,8," + addr.ToString("X8") + "," + Chunk(log, addr);
                    if (addr == lateChunkOnce) { lateChunkOnce = -1; lateReply = reply; return; }
                    if (lateReply != null)
                    {
                        // The held reply, then this one, arrive 250 ms later: ticks come in between.
                        string late = lateReply;
                        lateReply = null;
                        System.Threading.Tasks.Task.Delay(250).ContinueWith(t => BeginInvoke(new Action(() => { DelegateMsgReceptor(Frame(late)); DelegateMsgReceptor(Frame(reply)); })));
                        return;
                    }
                    break;
                default: reply = "PMTK001," + f[0].Substring(4) + ",1"; break;
            }
            BeginInvoke(new Action(() => { DelegateMsgReceptor(Frame("GPGSA,A,3,,,,,,,,,,,,,,,")); DelegateMsgReceptor(Frame(reply)); }));
        }
    }

    static ScriptedForm Run(ScriptedForm form, ArrayList cmds)
    {
        form.openWithCmds("scripted", cmds);
        form.ShowDialog();
        return form;
    }

    [Fact]
    public void DetectThenHighSpeedLoadQueueFillsStatusAndPoints()
    {
        string temp = Environment.GetEnvironmentVariable("TEMP");
        File.Delete(temp + "/dp3kiosk/macaddress.txt");
        var comp = FreshComposit();
        byte[] log = MtkImage(true, Track(200, 60f));   // 512 + 200*32 bytes: four 0x800 chunks
        var cmdSet = new LoggerCmdSet();

        var detect = new ScriptedForm();
        Run(detect, cmdSet.getLoggerDetectCmds(detect));
        Assert.Equal(1, detect.getResultCode());
        Assert.Equal("TSI_747PROj", cmdSet.getProductName());
        Assert.Equal("00AABBCCDDEE", cmdSet.getMacAddress());
        Assert.NotNull(cmdSet.getLoggerStatus().license);                  // the licence thread ran and was waited for
        Assert.Equal(new[] { "PTSI000,TSI", "PMTK492", "PTSI000,TSI", "PTSI000,TSI", "PMTK182,2,2", "PMTK000" }, detect.sent);
        Assert.True(cmdSet.isSurpportLogger());

        // The second chunk's reply is late: after 50 misses (ticks) the same chunk is asked again, once;
        // the late reply is taken and the retry's reply, coming after it, is not appended again.
        var load = new ScriptedForm { log = log, lateChunkOnce = 0x800 };
        Run(load, cmdSet.getLoadCmds(load, true));
        Assert.Equal(1, load.getResultCode());
        Assert.Equal(new[] { "115200", "921600", "115200" }, load.bauds);
        Assert.Equal(log.Length, cmdSet.getLoggerStatus().rcd_adr);
        Assert.Equal(new[] { "PMTK182,7,0,800", "PMTK182,7,800,800", "PMTK182,7,800,800", "PMTK182,7,1000,800", "PMTK182,7,1800,800" }, load.sent.Where(s => s.StartsWith("PMTK182,7")));
        Assert.Contains("PMTK182,14,115200", load.sent.SkipWhile(s => !s.StartsWith("PMTK182,7")));
        Assert.Equal("PTSI000,TSI", load.sent.Last());

        // The MAC of the detect pass is left where ViewVisitor looks for it.
        Assert.Equal("00AABBCCDDEE", File.ReadAllLines(temp + "/dp3kiosk/macaddress.txt")[0]);

        ArrayList pts = comp.getLastRmcLeafArray();
        Assert.Equal(200, pts.Count);
        var first = (AsGpsRmcLeaf)pts[0];
        Assert.Equal(713200, first.getTimeX10());                         // 1700000000 = 07:13:20 JST
        Assert.InRange(first.getLatY128() - (int)(35.5 * 460800), -2, 2);
        Assert.InRange(first.getLonX128() - (int)(139.5 * 460800), -2, 2);
        Assert.InRange((int)first.getSpdKmhx10(), 599, 600);
        Assert.Equal(714590, ((AsGpsRmcLeaf)pts[99]).getTimeX10());       // +99 s = 07:14:59
        Assert.Equal(716390, ((AsGpsRmcLeaf)pts[199]).getTimeX10());      // +199 s = 07:16:39
    }

    [Fact]
    public void NakAndDeadPortEndTheQueueWithFailureCodes()
    {
        // A port that cannot be opened: -2, and the modal form closes itself at once.
        var dead = new Form_SerialPort();
        var cmdSet = new LoggerCmdSet();
        dead.openWithCmds("/dev/ttyUSB_p001_none", cmdSet.getLoggerDetectCmds(dead));
        Assert.Equal(-2, dead.getResultCode());
        Assert.Equal(DialogResult.Cancel, dead.ShowDialog());
        Assert.Contains("/dev/ttyUSB_p001_none", UtilSingleton.getResultMsg());

        // The logger refuses a command: the queue stops there with a failure code and text.
        var nak = Run(new ScriptedForm(), new ArrayList {
            new LoggerCmd("PTSI000,TSI", "PTSI001", "", "model"),
            new LoggerCmd("PMTK999", "PMTK001,999,3", "PMTK001,999,1", "test"),
            new LoggerCmd("PTSI000,TSI", "PTSI001", "", "model") });
        Assert.NotEqual(1, nak.getResultCode());
        Assert.NotEqual(-2, nak.getResultCode());
        Assert.Equal(new[] { "PTSI000,TSI", "PMTK999" }, nak.sent);
        Assert.NotEqual("", UtilSingleton.getResultMsg());

        // The port fails while sending: -2.
        var unplugged = Run(new ScriptedForm { failSend = true }, new LoggerCmdSet().getEraseCmds(null));
        Assert.Equal(-2, unplugged.getResultCode());
    }

    [Fact]
    public void MtkHexThroughLoggerStatusGivesRmcPointsAndMivalia()
    {
        string dir = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // With height (mask bit 4): 40 points, one a second at 60 km/h, as in the design note.
            var comp = FreshComposit();
            byte[] log = MtkImage(true, Track(40, 60f));
            var st = new LoggerStatus();
            st.initMtkParser("0000003F");
            for (long a = 0; a < log.Length; a += 0x800) st.appendMtkParser(Chunk(log, a));
            comp.setLoggerMacAddress("00AABBCCDDEE");
            string file = Path.Combine(dir, "a.mivalia");
            using (var bw = new BinaryWriter(File.Create(file))) comp.ToDp3Binary(bw);
            byte[] b = File.ReadAllBytes(file);
            Assert.Equal(40, comp.getLastRmcLeafArray().Count);
            Assert.Equal(896, b.Length);
            Assert.Equal(0x1100, BitConverter.ToInt32(b, 0));
            Assert.Equal(40 * 16 + 256, BitConverter.ToInt32(b, 12));
            Assert.Equal("00AABBCCDDEE", System.Text.Encoding.ASCII.GetString(b, 32, 12));
            Assert.Equal(256, BitConverter.ToInt32(b, 128));
            Assert.Equal(20231115, BitConverter.ToInt32(b, 136));
            Assert.Equal(256, BitConverter.ToInt32(b, 140));
            Assert.Equal(713200u, BE32(b, 256));
            Assert.InRange((int)BE32(b, 260) - (int)(139.5 * 460800), -2, 2);
            Assert.InRange((int)BE32(b, 264) - (int)(35.5 * 460800), -2, 2);
            Assert.InRange(BE16(b, 268), 599, 600);
            Assert.Equal(125, BE16(b, 270));                                // height 12.5 m ×10
            Assert.Equal(713210u, BE32(b, 256 + 16));

            // Without height: VALID < 2 is dropped; a slow point more than 1 s before the next fast one is not kept.
            comp = FreshComposit();
            log = MtkImage(false,
                (1700000000, 2, 35.5, 139.5, 0f),       // stop: kept as the start of the run
                (1700000001, 2, 35.5001, 139.5, 60f),
                (1700000002, 1, 35.5002, 139.5, 60f),   // invalid
                (1700000003, 2, 35.5003, 139.5, 1f),    // slow, 2 s before the next
                (1700000005, 2, 35.5005, 139.5, 60f),
                (1700000006, 2, 35.5006, 139.5, 60f));
            st = new LoggerStatus();
            st.initMtkParser("0000002F");
            string hex = Chunk(log, 0);
            st.appendMtkParser(hex.Substring(0, 1500));                       // a record cut across two replies
            st.appendMtkParser(hex.Substring(1500));
            var times = comp.getLastRmcLeafArray().Cast<AsGpsRmcLeaf>().Select(p => p.getTimeX10()).ToArray();
            Assert.Equal(new[] { 713200, 713210, 713250, 713260 }, times);
            var ms = new MemoryStream();
            comp.ToDp3Binary(new BinaryWriter(ms));
            Assert.Equal(0x100, BitConverter.ToInt32(ms.ToArray(), 0));
            Assert.Equal(256 + 4 * 16, ms.Length);

            // With milliseconds (mask bit 18), 7 ms is .007 s: in the points and in the CSV of MtkBinParser.
            comp = FreshComposit();
            hex = Chunk(MtkImage(false, true, Track(3, 60f)), 0);
            st = new LoggerStatus();
            st.initMtkParser("0004002F");
            st.appendMtkParser(hex);
            Assert.Equal(new[] { 713200, 713210, 713220 }, comp.getLastRmcLeafArray().Cast<AsGpsRmcLeaf>().Select(p => p.getTimeX10()));
            var bin = new MtkBinParser();
            bin.setCsvPath(Path.Combine(dir, "a.csv"));
            bin.mtkLogParseInit();
            bin.parseMtkFormatHeaderByCmd("0004002F");
            bin.appendMsgAry(hex);
            bin.parseMtkForThread(true);
            bin.Dispose();
            Assert.Equal(new[] { "221320.007", "221321.007", "221322.007" }, File.ReadAllLines(Path.Combine(dir, "a.csv")).Skip(1).Select(l => l.Split(',')[2]));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void IsValidPassesListFreeModelsAndRefusesUnlistedGl770()
    {
        foreach (string m in new[] { "TSI_747PROj", "TSI_747PRO", "TSI_887", "TSI_747A+", "TSI_747PROs", "mivalia_g28v01" })
        {
            var set = new LoggerCmdSet();
            set.getLoggerStatus().product_name = m;
            Assert.True(set.isSurpportLogger(), m);
            Assert.True(set.isValid(true) && set.isValid(false), m);
        }

        // A GL-770 goes through the detect queue (PTSI770 id, PTSI999 firmware, licence list) and is refused.
        var cmdSet = new LoggerCmdSet();
        var gl = new ScriptedForm { model = "GL-770", fw = "1.02" };
        Run(gl, cmdSet.getLoggerDetectCmds(gl));
        var st = cmdSet.getLoggerStatus();
        Assert.Equal(1, gl.getResultCode());
        Assert.Equal("GL770M123456", st.terminal_id);
        Assert.Equal(LoggerCmd.getCheckSum0x00String("GL770M123456"), st.check_digit);
        Assert.Contains("PTSI770,2,6000", gl.sent);
        Assert.Equal(2, new GL770Chekcer().check(st));                    // firmware 1.02 needs the update dialog
        Assert.True(cmdSet.isSurpportLogger());
        Assert.False(cmdSet.isValid(true));
        Assert.False(cmdSet.isValid(false));

        var qst = new LoggerCmdSet();
        qst.getLoggerStatus().product_name = "QST1000X";
        qst.getLoggerStatus().mac = "00AABBCCDDEE";
        Assert.False(qst.isValid(true));

        var other = new LoggerCmdSet();
        other.getLoggerStatus().product_name = "TSI_999";
        Assert.False(other.isSurpportLogger());
        Assert.False(other.isValid(true));
    }
}
