using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using jp.mivalia.dp3x;
using LAP_Correct;
using Xunit;

// doConvert's analysis opens poi.dat by relative name: this class changes the current directory.
[Collection("CurrentDirectory")]
public class Part003Tests
{
    const int Lon0 = 64281600, Lat0 = 16358400;   // 139.5°E 35.5°N in 1/128″
    static readonly double UnitsPerMX = 128 / (30.92 * Math.Cos(35.5 * Math.PI / 180)), UnitsPerMY = 128 / 31.0;

    static string NewDir()
    {
        string d = Path.Combine(Path.GetTempPath(), "p003-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    // DP3 of 2024-05-01 JST from 10:00:00, 0.2 s apart: 5 s standing, 6 laps of a 100 m circle at 72 km/h,
    // 30 s standing; logged 4 m east and 3 m south of the course centre.
    static void WriteCircuitDp3(string path)
    {
        const int n = 25 + 943 + 150;
        var b = new byte[256 + 16 * n];
        Action<int, int> le = (o, v) => BitConverter.GetBytes(v).CopyTo(b, o);
        Action<int, int, int> be = (o, v, k) => { for (int i = 0; i < k; i++) b[o + i] = (byte)(v >> 8 * (k - 1 - i)); };
        le(0, 0x100); le(12, b.Length);
        for (int i = 16; i < 32; i++) b[i] = (byte)'0';
        Encoding.ASCII.GetBytes("00AABBCCDDEE").CopyTo(b, 32);
        le(128, 256); le(132, b.Length); le(136, 20240501); le(140, 256);
        double th = -Math.PI / 2;
        for (int i = 0; i < n; i++)
        {
            bool moving = i >= 25 && i < 25 + 943;
            if (moving) th += 0.04;
            int o = 256 + 16 * i, t = 360000 + 2 * i;
            be(o, t / 36000 * 100000 + t / 600 % 60 * 1000 + t % 600, 4);
            be(o + 4, (int)Math.Round(Lon0 + (4 + 100 * Math.Cos(th)) * UnitsPerMX), 4);
            be(o + 8, (int)Math.Round(Lat0 + (-3 + 100 * Math.Sin(th)) * UnitsPerMY), 4);
            be(o + 12, moving ? 720 : 0, 2);
        }
        File.WriteAllBytes(path, b);
    }

    // poi.dat: a zip with testpark.dvp, centred on the course, with a start/finish line east and a line west.
    static void WritePoiDat(string dir)
    {
        Func<double, double, string> pt = (x, y) => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{0:F7},{1:F7}", (Lon0 + x * UnitsPerMX) / 460800, (Lat0 + y * UnitsPerMY) / 460800);
        string src = Path.Combine(NewDir(), "dvp");
        Directory.CreateDirectory(src);
        File.WriteAllText(Path.Combine(src, "testpark.dvp"), string.Join("\r\n",
            ";poi,testpark,0,1", ";cp," + pt(0, 0), "0," + pt(80, 0) + "," + pt(120, 0), "1," + pt(-120, 0) + "," + pt(-80, 0)) + "\r\n");
        File.Delete(Path.Combine(dir, "poi.dat"));
        ZipFile.CreateFromDirectory(src, Path.Combine(dir, "poi.dat"));
    }

    static int[] LastOrigin(string dp3x)
    {
        var mgr = new Dp3xManager(new java.io.File(dp3x));
        var org = mgr.getFieldOrigineAry();
        var f = (FieldOrigine)org.get(org.size() - 1);
        mgr.close();
        return new[] { f.lonx128, f.laty128 };
    }

    [Fact]
    public void StartListsExistingFilesAndTheStartButtonReportsTheRefusal()
    {
        string dir = NewDir(), a = Path.Combine(dir, "a.mivalia"), b = Path.Combine(dir, "b.mivalia");
        File.WriteAllBytes(a, new byte[300]);
        File.WriteAllBytes(b, new byte[20]);
        string refusal = "LAP+Correctがご利用いただけません。";
        using (var form = new Form1(new[] { "LAP_Correct.exe", a, Path.Combine(dir, "missing.mivalia") }))
        {
            var list = form.Controls.OfType<ListView>().Single();
            var msg = form.Controls.OfType<TextBox>().Single();
            Assert.Equal(new[] { "a.mivalia", "300" }, Assert.Single(list.Items.Cast<ListViewItem>()).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { refusal, "有料版LAP+ユーザの方はLAP+View.netを起動し認証情報を更新して下さい。", "" }, msg.Text.Split(new[] { "\r\n" }, 0));

            // A drop adds the files that exist.
            var drop = new DataObject(DataFormats.FileDrop, new[] { b, Path.Combine(dir, "gone.mivalia") });
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
            Assert.Equal(new[] { "a.mivalia", "b.mivalia" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

            form.Show();
            form.Controls.OfType<Button>().Single(x => x.Text == "補正開始").PerformClick();
            // One refusal at the start and one per listed file; nothing is converted.
            Assert.Equal(3, msg.Lines.Count(l => l == refusal));
            Assert.Equal(new[] { "a.mivalia", "b.mivalia" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(s => s));
            form.Close();
        }
        Log.putMsg = null;
    }

    [Fact]
    public void DoConvertWritesACorrectedDp3xBesideTheLogThenANumberedOne()
    {
        string dir = NewDir(), log = Path.Combine(dir, "run.mivalia"), reference = Path.Combine(dir, "ref.dp3x");
        string cwd = Environment.CurrentDirectory;
        var msgs = new List<string>();
        try
        {
            WriteCircuitDp3(log);
            Dp3xManager.convertDp3ToDp3x(log, reference);
            Log.putMsg = msgs.Add;
            var c = new Form1Controller();
            // doOperation picks the dat folder beside the entry assembly, which a test run lacks: a temp folder instead.
            string dat = NewDir();
            WritePoiDat(dat);
            Environment.CurrentDirectory = dat;

            c.doConvert(new java.io.File(log));
            string dp3x = Path.Combine(dir, "run.dp3x");
            Assert.True(File.Exists(dp3x));
            byte[] bytes = File.ReadAllBytes(dp3x);
            Assert.Equal(1, bytes[BitConverter.ToInt32(bytes, 32) - 2] & 1);
            // The logged track sits 4 m east and 3 m south: the origin moves 4 m west, 3 m north.
            int[] o0 = LastOrigin(reference), o1 = LastOrigin(dp3x);
            Assert.InRange((o1[0] - o0[0]) / UnitsPerMX, -4.7, -3.3);
            Assert.InRange((o1[1] - o0[1]) / UnitsPerMY, 2.3, 3.7);

            c.doConvert(new java.io.File(log));
            Assert.Equal(bytes, File.ReadAllBytes(dp3x));
            Assert.Equal(LastOrigin(dp3x), LastOrigin(Path.Combine(dir, "run(1).dp3x")));
            Assert.Equal(2, msgs.Count(m => m == "補正処理が完了しました。"));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Log.putMsg = null;
        }
    }
}
