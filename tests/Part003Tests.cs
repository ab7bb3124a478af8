using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using jp.mivalia.dp3x;
using LAP_Correct;
using Xunit;

// doConvert's analysis opens poi.dat by relative name: this class changes the current directory.
[Collection("CurrentDirectory")]
public class Part003Tests
{
    [Fact]
    public void StartListsExistingFilesAndTheStartButtonReportsTheRefusal()
    {
        string dir = Part002Tests.NewDir(), a = Path.Combine(dir, "a.mivalia"), b = Path.Combine(dir, "b.mivalia");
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
        string dir = Part002Tests.NewDir(), log = Path.Combine(dir, "run.mivalia"), reference = Path.Combine(dir, "ref.dp3x");
        string cwd = Environment.CurrentDirectory;
        var msgs = new List<string>();
        try
        {
            Part002Tests.WriteDp3(log, Part002Tests.Circuit(), 20240501, 0);
            Dp3xManager.convertDp3ToDp3x(log, reference);
            Log.putMsg = msgs.Add;
            var c = new Form1Controller();
            // doOperation picks the dat folder beside the entry assembly, which a test run lacks: a temp folder instead.
            string dat = Part002Tests.NewDir();
            Part002Tests.WritePoiDat(dat, "testpark", Part002Tests.CpLon, Part002Tests.CpLat);
            Environment.CurrentDirectory = dat;

            c.doConvert(new java.io.File(log));
            string dp3x = Path.Combine(dir, "run.dp3x");
            Assert.True(File.Exists(dp3x));
            byte[] bytes = File.ReadAllBytes(dp3x);
            Assert.Equal(1, bytes[BitConverter.ToInt32(bytes, 32) - 2] & 1);
            // The logged track sits 4 m east and 3 m south: the origin moves 4 m west, 3 m north.
            int[] o0 = Part002Tests.LastOrigin(reference), o1 = Part002Tests.LastOrigin(dp3x);
            Assert.InRange((o1[0] - o0[0]) / Part002Tests.UnitsPerMX, -4.7, -3.3);
            Assert.InRange((o1[1] - o0[1]) / Part002Tests.UnitsPerMY, 2.3, 3.7);

            c.doConvert(new java.io.File(log));
            Assert.Equal(bytes, File.ReadAllBytes(dp3x));
            Assert.Equal(Part002Tests.LastOrigin(dp3x), Part002Tests.LastOrigin(Path.Combine(dir, "run(1).dp3x")));
            Assert.Equal(2, msgs.Count(m => m == "補正処理が完了しました。"));

            // A log that cannot be read fails the conversion, so that the caller reports it and not its completion.
            string bad = Path.Combine(dir, "bad.mivalia");
            File.WriteAllBytes(bad, new byte[20]);
            Assert.ThrowsAny<Exception>(() => c.doConvert(new java.io.File(bad)));
            Assert.Equal(2, msgs.Count(m => m == "補正処理が完了しました。"));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Log.putMsg = null;
        }
    }
}
