/*
 * Builds the viewer window and hands its controls to the shared WorldSingleton before any log is
 * loaded. The constructor passes over the run list, status strip, tab control and course-map
 * surface, then creates one graph surface per channel and registers each with an interaction. Only
 * after that does it check the dongle and open the command-line logs, so the graph redraw in
 * openLogs runs once every surface is registered. The menu handlers open more logs, clear all
 * runs, show the analyzer dialog, or show a debug window that is reused while it is still alive.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NPlot.Windows;
using LAP_Dongle;

namespace FensaTo.net
{
    /// <summary>
    /// The viewer's main form: the runs list and the course map on the left, the graph panels in four tabs
    /// (GPS, phone sensors, CAN and Defi, CSV) on the right; WorldSingleton keeps them in step.
    /// </summary>
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem toolToolStripMenuItem;
        private ToolStripMenuItem analyzerToolStripMenuItem;
        private ToolStripMenuItem debugToolStripMenuItem;
        private SplitContainer splitContainer1;
        private ListView listView1;
        private dp3PlotSurface2D runningLine;
        private TabControl tabControl1;
        private TabPage tabPageGps;
        private TabPage tabPageAndroid;
        private TabPage tabPageCan;
        private TabPage tabPageCsv;
        private StatusStrip statusStrip1;
        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// Shared by the list view's sorter and the column-click handler; setting Column and
        /// calling Sort re-sorts by the clicked column with that column's mode.
        /// </summary>
        private ListViewItemComparer m_comparer = new ListViewItemComparer();
        private DebugForm m_debugForm;
        /// <summary>
        /// Set once in checkDongle from getStatus, whether or not the dongle check threw.
        /// </summary>
        internal int m_dongleStatus;

        /// <param name="files">ログファイル（起動時に開く）</param>
        public MainForm(string[] files)
        {
            InitializeComponent();
            // One mode per list column: column 0 sorts as strings, column 1 as date/time, and
            // columns 2 and 3 as integers. A clicked header's index picks the entry, so a new
            // column needs a mode added here.
            m_comparer.ColumnModes = new ListViewItemComparer.ComparerMode[] {
                ListViewItemComparer.ComparerMode.String, ListViewItemComparer.ComparerMode.DateTime,
                ListViewItemComparer.ComparerMode.Integer, ListViewItemComparer.ComparerMode.Integer };
            listView1.ListViewItemSorter = m_comparer;

            // clearPlotSurfaces runs before every addPlotSurface below, so the registry holds only
            // this form's surfaces.
            WorldSingleton wld = WorldSingleton.getInstance();
            wld.clearPlotSurfaces();
            wld.setListView(listView1);
            wld.setStatusStrip(statusStrip1);
            wld.setTabControl(tabControl1);
            wld.setZoomInteraction(new PlotSurface2D.Interactions.HorizontalRangeSelection());
            RunningLineInteraction runningLineInteraction = new RunningLineInteraction();
            wld.setRunningLineSurface(runningLine, runningLineInteraction);
            // コースマップのマーカーは画面座標で描くので、描画のたびにプロット領域を渡す
            runningLine.Paint += delegate { runningLineInteraction.setPlotSurface(runningLine); };

            // Each surface goes on the tab that getPanelNo names. With DockStyle.Top and
            // BringToFront, each new surface docks below the earlier ones, so this array's order
            // is the top-to-bottom order on each tab.
            foreach (OptionalPlotSurface ps in new OptionalPlotSurface[] {
                new OptionalSpeedPlotSurface(), new OptionalRPlotSurface(), new OptionalPowerPlotSurface(),
                new OptionalXGPlotSurface(), new OptionalYGPlotSurface(), new OptionalFrictionPlotSurface(),
                new OptionalGYMonitorPlotSurface(), new BetaAnglePlotSurface(), new YawRatePlotSurface(),
                new OptionalAngularVelocityPlotSurface(), new OptionalBankAnglePlotSurface(),
                new OptionalGradientPlotSurface(), new OptionalHeightPlotSurface(),
                new OptionalPlotSpGx(), new OptionalPlotSpGy(), new OptionalPlotSpGz(), new OptionalPlotSpOrienAzi(),
                new OptionalPlotSpOrienPitch(), new OptionalPlotSpOrienRoll(), new OptionalPlotSpGyroX(),
                new OptionalPlotSpGyroY(), new OptionalPlotSpGyroZ(),
                new OptionalPlotCanAccl(), new OptionalPlotCanBrakeFlg(), new OptionalPlotCanCtrlSpd(), new OptionalPlotCanFuel(),
                new OptionalPlotCanGx(), new OptionalPlotCanGy(), new OptionalPlotCanShift(), new OptionalPlotCanSpOdo(),
                new OptionalPlotCanStAngle(), new OptionalPlotCanYrs(),
                new OptionalPlotDefiEngineRpm(), new OptionalPlotDefiExTemp(), new OptionalPlotDefiFuelPres(),
                new OptionalPlotDefiIntake(), new OptionalPlotDefiOilPres(), new OptionalPlotDefiOilTemp(),
                new OptionalPlotDefiTurbo(), new OptionalPlotDefiVoltage(), new OptionalPlotDefiWaterTemp() })
            {
                // 散布図（摩擦円、R-GY）は時間軸を持たず、マーカーの時刻に追従する
                bool scatter = ps is OptionalFrictionPlotSurface || ps is OptionalGYMonitorPlotSurface;
                ps.Dock = DockStyle.Top;
                // Scatter plots get 320 px, twice the 160 px of the time-series plots.
                ps.Height = scatter ? 320 : 160;
                tabControl1.TabPages[ps.getPanelNo()].Controls.Add(ps);
                ps.BringToFront();
                // The cast to LaplaceLineInteraction gives the conditional a single type for both
                // branches.
                wld.addPlotSurface(ps, scatter ? new ScatterGraphInteraction() : (LaplaceLineInteraction)new SpeedGraphInteraction());
            }

            // The dongle is checked before the logs open, so m_dongleStatus is already set while
            // they load.
            checkDongle();
            openLogs(files);
        }

        /// <summary>
        /// ドングルの確認。Mono には WMI がなく問い合わせが例外になるが、それはドングルなし（通常モード）とする
        /// </summary>
        private void checkDongle()
        {
            DongleMgr dongle = new DongleMgr();
            // Any exception from check is only logged as a warning, so startup continues and
            // getStatus is read either way.
            try
            {
                dongle.check();
            }
            catch (Exception e)
            {
                WorldSingleton.debug_warning("Dongle not found: " + e.Message);
            }
            m_dongleStatus = dongle.getStatus();
        }

        /// <summary>
        /// ログを開いて走行ごとに分割し、一覧とグラフに加える
        /// </summary>
        internal void openLogs(string[] files)
        {
            // An empty array, as when the program starts with no arguments, returns before the
            // manager is built, so runs and graphs stay as they were.
            if (files.Length == 0)
            {
                return;
            }
            // All files go into one manager and are split into runs together. Paths are made
            // absolute first, so relative command-line paths resolve against the current
            // directory.
            Dp3BinfileMgr mgr = new Dp3BinfileMgr();
            foreach (string file in files)
            {
                mgr.Add(Path.GetFullPath(file));
            }
            mgr.Split(new StopGoDataSplitter());
            // セクターラインは poi.dat の、最初の走行の近くのコースから
            WorldSingleton.getInstance().loadPecLines();
            // 全走行が入る軸で描き直す
            WorldSingleton.getInstance().enableUpdateGraphWhenUpdate();
            WorldSingleton.getInstance().updateListView();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling opens nothing; a multi-file selection takes the same path as startup
            // files.
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                openLogs(openFileDialog1.FileNames);
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WorldSingleton.getInstance().clearCarStatusArray();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void analyzerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal and disposed on return, so each click builds a new analyzer
            // form.
            using (Form_AnalyzerMenu form = new Form_AnalyzerMenu())
            {
                form.ShowDialog(this);
            }
        }

        private void debugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A shown form is disposed when closed, so a closed debug window is rebuilt with a
            // fresh 600×400 text box; one still open is only shown again.
            if (m_debugForm == null || m_debugForm.IsDisposed)
            {
                m_debugForm = new DebugForm();
                m_debugForm.ClientSize = new Size(600, 400);
                m_debugForm.setTextBox(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill });
            }
            m_debugForm.Show();
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Each click sorts by that column again; no descending toggle is set here.
            m_comparer.Column = e.Column;
            listView1.Sort();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tabControl1 is added before the left-docked split and the status and menu strips.
        /// Docking then lets the strips and the split claim their edges first, and the tab control
        /// fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analyzerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listView1 = new System.Windows.Forms.ListView();
            this.runningLine = new FensaTo.net.dp3PlotSurface2D();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageGps = new System.Windows.Forms.TabPage();
            this.tabPageAndroid = new System.Windows.Forms.TabPage();
            this.tabPageCan = new System.Windows.Forms.TabPage();
            this.tabPageCsv = new System.Windows.Forms.TabPage();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1200, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.clearToolStripMenuItem,
            new System.Windows.Forms.ToolStripSeparator(),
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "ファイル(&F)";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            this.openToolStripMenuItem.Text = "ログを開く(&O)...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Text = "走行をすべて閉じる(&C)";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "終了(&X)";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolToolStripMenuItem
            // 
            this.toolToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.analyzerToolStripMenuItem,
            this.debugToolStripMenuItem});
            this.toolToolStripMenuItem.Name = "toolToolStripMenuItem";
            this.toolToolStripMenuItem.Text = "ツール(&T)";
            // 
            // analyzerToolStripMenuItem
            // 
            this.analyzerToolStripMenuItem.Name = "analyzerToolStripMenuItem";
            this.analyzerToolStripMenuItem.Text = "Analyzer管理(&A)...";
            this.analyzerToolStripMenuItem.Click += new System.EventHandler(this.analyzerToolStripMenuItem_Click);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            this.debugToolStripMenuItem.Text = "デバッグウィンドウ(&D)";
            this.debugToolStripMenuItem.Click += new System.EventHandler(this.debugToolStripMenuItem_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Left;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.listView1);
            this.splitContainer1.Panel2.Controls.Add(this.runningLine);
            this.splitContainer1.Size = new System.Drawing.Size(440, 854);
            this.splitContainer1.SplitterDistance = 180;
            this.splitContainer1.TabIndex = 1;
            // 
            // listView1
            // 
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            // 
            // runningLine
            // 
            this.runningLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.runningLine.Name = "runningLine";
            this.runningLine.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageGps);
            this.tabControl1.Controls.Add(this.tabPageAndroid);
            this.tabControl1.Controls.Add(this.tabPageCan);
            this.tabControl1.Controls.Add(this.tabPageCsv);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 2;
            // 
            // tabPageGps
            // 
            this.tabPageGps.AutoScroll = true;
            this.tabPageGps.Name = "tabPageGps";
            this.tabPageGps.Text = "GPS";
            // 
            // tabPageAndroid
            // 
            this.tabPageAndroid.AutoScroll = true;
            this.tabPageAndroid.Name = "tabPageAndroid";
            this.tabPageAndroid.Text = "スマートフォン";
            // 
            // tabPageCan
            // 
            this.tabPageCan.AutoScroll = true;
            this.tabPageCan.Name = "tabPageCan";
            this.tabPageCan.Text = "CAN・Defi";
            // 
            // tabPageCsv
            // 
            this.tabPageCsv.AutoScroll = true;
            this.tabPageCsv.Name = "tabPageCsv";
            this.tabPageCsv.Text = "CSV";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 878);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1200, 22);
            this.statusStrip1.TabIndex = 3;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "ログファイル|*.mivalia;*.dp3x;*.dpd;*.dbn;*.vbo;*.bin;*.binx;*.csv;*.dsd;*.pos|すべてのファイル|*.*";
            this.openFileDialog1.Multiselect = true;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(1200, 900);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "FensaTo.net";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
