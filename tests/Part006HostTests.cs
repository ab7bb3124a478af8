/*
 * Runs the viewer's main form in-process and checks its panels, map, runs list and menus by
 * opening generated drives as command-line files. Open writes each requested log kind into a fresh
 * folder, builds and shows the form, and clears the shared world first so runs left by earlier
 * tests don't stay behind. Input is faked by invoking the controls' protected handlers through
 * reflection, with Mouse turning a time into an x pixel on the speed panel, and results are read
 * from World or from private fields. Dialogs closes modal windows from a timer that ticks while
 * each modal loop pumps messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FensaTo.net;
using NPlot.Windows;
using Xunit;
using Rec = Part006Tests.Rec;

// The viewer's main form, in-process under Xvfb; it shares WorldSingleton with Part006Tests.
[Collection("FensaToWorld")]
public class Part006HostTests
{
    static readonly WorldSingleton World = WorldSingleton.getInstance();

    // A stop-and-go drive (two runs) in a log of the given kind, opened from the command line.
    static MainForm Open(params string[] exts)
    {
        // World is one instance for the whole test run, so earlier runs must go before a new form
        // loads its files.
        World.clearCarStatusArray();
        string dir = Part006Tests.NewDir();
        var form = new MainForm(exts.Select(ext =>
        {
            string path = Path.Combine(dir, "drive" + ext);
            // .dp3x is written here with the CAN channel; every other extension goes to the shared
            // log writer.
            if (ext == ".dp3x") WriteCanDp3x(path, Part006Tests.StopAndGo()); else Part006Tests.WriteLog(path, Part006Tests.StopAndGo());
            return path;
        }).ToArray());
        form.Show();
        // Lets the form handle its pending messages, then the speed panel is repainted before
        // tests read its world-to-pixel mapping.
        Application.DoEvents();
        Speed.Refresh();
        return form;
    }

    // .dp3x with the steering angle (CAN) channel set to the speed in km/h.
    static void WriteCanDp3x(string path, List<Rec> recs)
    {
        // The order is required by this writer: hardware id and fields first, then the header,
        // then the records, then close.
        var mgr = new jp.mivalia.dp3x.Dp3xManager(new java.io.File(path));
        mgr.appendHwId("00AABBCCDDEE");
        foreach (var f in new[] { jp.mivalia.dp3x.FieldDef.AF_BTGPS_LON(), jp.mivalia.dp3x.FieldDef.AF_BTGPS_LAT(),
            jp.mivalia.dp3x.FieldDef.AF_BTGPS_SPDKMH(), jp.mivalia.dp3x.FieldDef.AF_CAN_STEER_ANGLE() })
            mgr.appendFieldId(f);
        mgr.prepareHeader();
        foreach (var r in recs)
        {
            var ci = new jp.mivalia.cr.model.CrCarInfo();
            ci.setUnixtime(new DateTimeOffset(Part006Tests.Start.AddSeconds(r.T)).ToUnixTimeMilliseconds());
            // Steering angle is set to the speed, so a CAN panel value can be checked against a
            // known speed such as 36 km/h.
            ci.setLonX128(Part006Tests.Lon(r)); ci.setLatY128(Part006Tests.Lat(r)); ci.setSpdKmh((float)r.V); ci.setSt_angle((float)r.V);
            mgr.append(ci);
        }
        mgr.close();
    }

    static List<OptionalPlotSurface> Panels => World.getPlotSurfaces().Cast<OptionalPlotSurface>().ToList();
    static OptionalPlotSurface Speed => Panels.First(p => p is OptionalSpeedPlotSurface);
    static List<OptionalPlotSurface> LinePanels(int tab) =>
        Panels.Where(p => p.getPanelNo() == tab && !(p is OptionalFrictionPlotSurface) && !(p is OptionalGYMonitorPlotSurface)).ToList();
    static T Find<T>(Control c) where T : Control =>
        c as T ?? c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x => x != null);

    // Raises a protected mouse or key handler, as the window system does.
    static void Raise(Control c, string on, EventArgs e) =>
        c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
    static void Mouse(Control c, string on, MouseButtons b, double time) =>
        Raise(c, on, new MouseEventArgs(b, 1, (int)Math.Round(Speed.getWorldToPhysical(time, 0).X), 40, 0));

    static MenuItem PanelMenu(OptionalPlotSurface p, string text) =>
        ((ContextMenu)typeof(PlotSurface2D.PlotContextMenu).GetField("Menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p.RightMenu))
            .MenuItems.Cast<MenuItem>().First(m => m.Text == text);
    static ToolStripMenuItem MainMenu(Form f, string text) => f.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
        .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(m => m.Text.StartsWith(text));

    // Runs the action and closes every modal window it opens on this thread; gives their types in order.
    static List<string> Dialogs(Action open)
    {
        var seen = new List<string>();
        using (var t = new Timer { Interval = 300 })
        {
            // Only forms on this thread are closed; their type names are kept in the order they
            // were seen.
            t.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !f.InvokeRequired).ToList()) { seen.Add(f.GetType().Name); f.Close(); } };
            t.Start();
            // A modal window blocks here while its loop pumps messages, which lets the timer fire
            // and close it.
            open();
        }
        return seen;
    }

    [Fact]
    public void OpensTheRunsOfALogGivenOnTheCommandLineIntoTheListEveryGpsPanelAndTheMap()
    {
        var form = Open(".mivalia");
        var list = Find<ListView>(form);
        // One log with two runs fills two rows.
        Assert.Equal(2, list.Items.Count);
        Assert.All(Panels.Where(p => p.getPanelNo() == OptionalPlotSurface.PANEL_GPS), p => { Assert.Equal(2, p.getCarStatusArrayLength()); Assert.NotNull(p.XAxis1); });
        // Thirteen panels sit on the first tab page.
        Assert.Equal(13, Panels.Count(p => p.Parent == form.Controls.OfType<TabControl>().First().TabPages[0]));
        // The map spans both runs' lines: the drive heads north about 80 m a run (a marker move may re-centre it).
        var mapY = Find<dp3PlotSurface2D>(form).Inner.YAxis1;
        Assert.InRange(mapY.WorldMax - mapY.WorldMin, 150, 170);

        // The runs list sorts by the clicked column, a second click reverses it (the first run is 0.2 s longer).
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
        // The first click on column 2 sorts ascending, the shorter run first.
        Assert.Equal("9.4", list.Items[0].SubItems[2].Text);
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
        Assert.Equal("9.6", list.Items[0].SubItems[2].Text);
        form.Hide();
    }

    [Fact]
    public void MouseOverAPanelMovesTheMarkerOnEveryPanelAndTheMapAndShowsTheValues()
    {
        var form = Open(".mivalia");
        var map = Find<dp3PlotSurface2D>(form);
        Raise(map, "OnMouseLeave", EventArgs.Empty);
        Mouse(Speed, "OnMouseMove", MouseButtons.None, 5);
        float t = Convert.ToSingle(Marker(Speed));
        Assert.InRange(t, 4.9, 5.1);
        // Every GPS line panel moves its marker to the same time as the speed panel.
        Assert.All(LinePanels(OptionalPlotSurface.PANEL_GPS), p => Assert.Equal(t, Convert.ToSingle(Marker(p))));
        // The status text starts with both runs' speeds, 36 km/h each, at that time.
        Assert.StartsWith("36.00[km/h] 36.00[km/h] ", Find<StatusStrip>(form).Items[0].Text);
        // The course map centres on the first run's position at that time.
        var at = (TimePointF)World.getRunningLineMarkerArrayList(t)[0];
        Assert.Equal(at.getY(), (map.Inner.YAxis1.WorldMin + map.Inner.YAxis1.WorldMax) / 2, 3);
        Assert.Equal(at.getX(), (map.Inner.XAxis1.WorldMin + map.Inner.XAxis1.WorldMax) / 2, 3);
        // ... and draws the run's cross where it is on the map as last painted.
        var cross = ((ArrayList)Field(typeof(LaplaceLineInteraction), "m_markerAry", Field(typeof(WorldSingleton), "m_mapInteraction", World)))[0];
        var p = World.getRunningLineWorldToPhysical(at.getX(), at.getY());
        // The cross's bar position is in screen coordinates, so the run's point on the map is
        // taken through PointToScreen.
        Assert.Equal(map.PointToScreen(new System.Drawing.Point((int)p.X, (int)p.Y)).X, Field(typeof(NPlot.Windows.Marker), "m_barPosX", cross));
        form.Hide();
    }

    static object Field(Type t, string name, object o) => t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    /// <summary>
    /// The marker's time is the first x of the panel's private marker line plot.
    /// </summary>
    static object Marker(OptionalPlotSurface p) => ((ArrayList)((NPlot.LinePlot)Field(typeof(OptionalPlotSurface), "markerLinePlot", p)).AbscissaData)[0];

    [Fact]
    public void DraggingAcrossAPanelZoomsItAndTheOtherPanelsFollow()
    {
        var form = Open(".mivalia");
        Mouse(Speed, "OnMouseDown", MouseButtons.Left, 2);
        Mouse(Speed, "OnMouseUp", MouseButtons.Left, 6);
        Assert.All(LinePanels(OptionalPlotSurface.PANEL_GPS).Concat(LinePanels(OptionalPlotSurface.PANEL_CAN)), p =>
        {
            // Dragging from 2 to 6 s on the speed panel sets the x range of every GPS and CAN line
            // panel to 2–6, within 0.05.
            Assert.InRange(p.XAxis1.WorldMin, 1.95, 2.05);
            Assert.InRange(p.XAxis1.WorldMax, 5.95, 6.05);
        });
        form.Hide();
    }

    [Fact]
    public void PanelMenusOpenTheirSettingsTimeAdjustAndPrintPreview()
    {
        var form = Open(".mivalia");
        Func<Type, OptionalPlotSurface> panel = t => Panels.First(p => p.GetType() == t);
        // Each panel's menu item opens its own settings form; Dialogs closes it and reports its
        // type.
        Assert.Equal(new[] { "Form_RConfig" }, Dialogs(() => PanelMenu(panel(typeof(OptionalRPlotSurface)), "旋回半径算出設定").PerformClick()));
        Assert.Equal(new[] { "Form_SetWeight" }, Dialogs(() => PanelMenu(panel(typeof(OptionalPowerPlotSurface)), "算出設定").PerformClick()));
        Assert.Equal(new[] { "Form_SetRGYFilter" }, Dialogs(() => PanelMenu(panel(typeof(OptionalGYMonitorPlotSurface)), "情報フィルタ").PerformClick()));
        Assert.Equal(new[] { "Form_DualGps" }, Dialogs(() => PanelMenu(panel(typeof(BetaAnglePlotSurface)), "GPS間隔設定").PerformClick()));
        Assert.Equal(new[] { "Form_TimeAdjust" }, Dialogs(() => PanelMenu(Speed, "横位置の調整").PerformClick()));
        // Mono warns first that no printer is installed, then shows the (empty) preview.
        Assert.Equal("PrintPreviewDialog", Dialogs(() => PanelMenu(Speed, "グラフを印刷").PerformClick()).Last());
        form.Hide();
    }

    [Fact]
    public void SectorLinesComeFromTheCourseInPoiDatUnderTheFirstRunAndLineTheRunsUp()
    {
        string cwd = Environment.CurrentDirectory, dir = Part006Tests.NewDir();
        try
        {
            // The drive's course: timing lines across the road 40 m (id -1, never a sector start) and 120 m north of its
            // start, which only the second run reaches.
            Part002Tests.WritePoiDat(dir, "dragway", Part002Tests.CpLon, Part002Tests.CpLat,
                new double[] { -1, -10, 40, 10, 40 }, new double[] { 0, -10, 120, 10, 120 });
            // poi.dat is looked up in the current directory, so the test switches into the folder
            // just written.
            Environment.CurrentDirectory = dir;
            var form = Open(".mivalia");
            var org = new ArrayList(); var dst = new ArrayList();
            World.getPecLineMarkerArrayList(ref org, ref dst);
            // Only the line with id 0 becomes a sector line, at 120 m north and 10 m east at its
            // far end.
            Assert.Equal(1, org.Count);
            Assert.InRange(((System.Drawing.PointF)org[0]).Y, 119.5, 120.5);
            Assert.InRange(((System.Drawing.PointF)dst[0]).X, 9.5, 10.5);

            // The time-adjust dialog offers the sector; aligning on it puts the second run on the line at time 0.
            List<string> items = null;
            using (var t = new Timer { Interval = 300 })
            {
                // Runs while the time-adjust dialog is modal: records its choices, picks the
                // second one, sector 1, and confirms.
                t.Tick += (s, e) => Application.OpenForms.OfType<Form_TimeAdjust>().ToList().ForEach(f =>
                {
                    var list = Find<ListBox>(f);
                    items = list.Items.Cast<string>().ToList();
                    list.SelectedIndex = 1;
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                t.Start();
                PanelMenu(Speed, "横位置の調整").PerformClick();
            }
            Assert.Equal(new[] { "記録開始のタイミングで合わせる", "セクター1の開始で合わせる" }, items);
            var at = World.getRunningLineMarkerArrayList(0f).Cast<TimePointF>().ToList();
            // The second run, which crosses the 120 m line, is shifted so that it is on the line
            // at time 0; the first, which never reaches it, keeps its start at 0.
            Assert.InRange(at[1].getY(), 118, 120.5);
            Assert.Equal(0, at[0].getY(), 3);
            form.Hide();

            // Each opening sets them afresh: no poi.dat, no sector lines.
            Environment.CurrentDirectory = Part006Tests.NewDir();
            Open(".mivalia").Hide();
            Assert.Equal(0, World.getMaxSectorNum());

            // A marker move, by time as by distance, draws the sector line (here the first of two, inside the map's
            // span) on the course map.
            Environment.CurrentDirectory = dir = Part006Tests.NewDir();
            Part002Tests.WritePoiDat(dir, "dragway", Part002Tests.CpLon, Part002Tests.CpLat,
                new double[] { 0, -10, 40, 10, 40 }, new double[] { 1, -30, 120, 30, 120 });
            form = Open(".mivalia");
            var map = Field(typeof(WorldSingleton), "m_mapInteraction", World);
            // Reads where the first sector line is drawn from on the map, from private fields.
            Func<object> pecFrom = () => Field(typeof(Pecmarker), "m_org", ((ArrayList)Field(typeof(RunningLineInteraction), "m_pecAry", map))[0]);
            Mouse(Speed, "OnMouseMove", MouseButtons.None, 2);
            // A marker move by time places the line; a repaint of the map puts the point back at
            // (−1000, 1000); a marker move by distance places it again.
            Assert.NotEqual(new System.Drawing.Point(-1000, 1000), pecFrom());
            Find<dp3PlotSurface2D>(form).Refresh();
            Assert.Equal(new System.Drawing.Point(-1000, 1000), pecFrom());
            World.updatePlotSurfaceMarkerByMeter(10);
            Assert.NotEqual(new System.Drawing.Point(-1000, 1000), pecFrom());
            form.Hide();
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            // World is shared, so the alignment goes back to the first choice, record start,
            // whatever the test did.
            World.setAdjustCondition(0, true);
        }
    }

    [Fact]
    public void CanPanelsShowTheDp3xChannelsAndTheCsvTabOnePanelPerColumn()
    {
        var form = Open(".dp3x", ".csv");
        // Two logs, each with two runs.
        Assert.Equal(4, Find<ListView>(form).Items.Count);
        var steer = Panels.First(p => p is OptionalPlotCanStAngle);
        Assert.Equal(OptionalPlotSurface.PANEL_CAN, steer.getPanelNo());
        // At 5 s the steering channel holds the speed, 36 km/h.
        Assert.Contains(36f, steer.getMarkerArrayList(5f).Cast<float>());
        var csvPage = form.Controls.OfType<TabControl>().First().TabPages[OptionalPlotSurface.PANEL_CSV];
        var rpm = csvPage.Controls.OfType<CsvPlotSurface>().Single(p => p.getKeyword() == "RPM(ADV)[rpm]");
        // The CSV tab holds two panels here, one per plotted column.
        Assert.Equal(2, csvPage.Controls.Count);
        Assert.Contains(2800f, rpm.getMarkerArrayList(5f).Cast<float>());
        form.Hide();
    }

    [Fact]
    public void AnalyzerSettingsAndDebugWindowOpenFromTheMenu()
    {
        var form = Open();
        Assert.Equal(new[] { "Form_AnalyzerMenu" }, Dialogs(() => MainMenu(form, "Analyzer管理").PerformClick()));
        MainMenu(form, "デバッグウィンドウ").PerformClick();
        // The debug window is not modal, so it is found among the open forms instead of through
        // Dialogs.
        var debug = Application.OpenForms.OfType<DebugForm>().Single();
        WorldSingleton.debug("host-test");
        // A debug call shows up in that window's text box.
        Assert.Contains("host-test", Find<TextBox>(debug).Text);
        debug.Close();
        form.Hide();
    }

    [Fact]
    public void WithoutActivationCtrlDoesNotLockTheMarkerTheDistanceAxisIsOffAndThereIsNoDongle()
    {
        var form = Open(".mivalia");
        Raise(Speed, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
        Raise(Find<dp3PlotSurface2D>(form), "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
        // Ctrl pressed on the speed panel or on the map leaves the control key status at 0.
        Assert.Equal(0, World.getCtrlKeyStatus());
        // The menu item switching the x axis to distance is disabled.
        Assert.False(PanelMenu(Speed, "横軸を距離に変更する(std)").Enabled);
        Assert.Equal(LAP_Dongle.DongleMgr.ON_NORMAL, form.m_dongleStatus);
        form.Hide();
    }
}
