using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using NPlot.Windows;
using jp.mivalia.qualator.gpsutils;

namespace FensaTo.net
{
	/// <summary>
	/// The viewer's shared state: settings, keys, X axis and time shift, the runs, and the panels,
	/// interactions, course map, run list, tabs and status bar that the host hands over, kept in step.
	/// </summary>
	public class WorldSingleton
	{
		public enum CtrlModeIndex { NORMAL = 0, GPS_REPORTING = 1 }

		private const string REG_ANALYZER = "Software\\FensaToDotNet\\Analyzer";
		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly Color[] PALETTE = { Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown, Color.Magenta };
		private static WorldSingleton s_instance;

		private string m_tempDir = "";
		private string m_pass = "";
		private int m_dualGpsLen = 120;
		private TextBox m_debugTextBox;
		private int m_ctrlKey = (int)CtrlModeIndex.NORMAL;
		private int m_xOrder;
		private int m_adjustPec;
		private bool m_adjustStart = true;
		private bool m_resetAxes = true;
		private int m_timeShiftVer;
		private readonly ArrayList m_runs = new ArrayList();
		private readonly ArrayList m_panels = new ArrayList();
		private readonly ArrayList m_interactions = new ArrayList();
		private readonly ArrayList m_pecOrg = new ArrayList();
		private readonly ArrayList m_pecDst = new ArrayList();
		private dp3PlotSurface2D m_map;
		private RunningLineInteraction m_mapInteraction;
		private PlotSurface2D.Interactions.Interaction m_zoom;
		private ListView m_listView;
		private bool m_listUpdating;
		private ToolStripStatusLabel m_status;
		private TabControl m_tabs;
		private readonly StringBuilder m_msg = new StringBuilder();

		private WorldSingleton()
		{
			try
			{
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(REG_ANALYZER))
				{
					m_tempDir = (k.GetValue("tempdir") as string) ?? "";
					m_pass = (k.GetValue("pass") as string) ?? "";
				}
			}
			catch (Exception e)
			{
				Log.d(e.ToString());
			}
		}

		public static WorldSingleton getInstance()
		{
			if (s_instance == null)
			{
				s_instance = new WorldSingleton();
			}
			return s_instance;
		}

		#region static helpers
		public static DateTime GetDateTimeFromUnixTime(long sec)
		{
			return EPOCH.AddSeconds(sec).ToLocalTime();
		}

		public static long GetUnixTime(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - EPOCH).TotalSeconds;
		}

		/// <summary>Metres between two points in 1/128 arc-second (002's FLSingleton).</summary>
		public static double getLineLength128(double x1, double y1, double x2, double y2)
		{
			return FLSingleton.getLineLength128(x1, y1, x2, y2);
		}

		public static void debug(string msg)
		{
			getInstance().putDebug("", msg);
		}

		public static void debug_error(string msg)
		{
			getInstance().putDebug("E ", msg);
		}

		public static void debug_warning(string msg)
		{
			getInstance().putDebug("W ", msg);
		}

		private void putDebug(string level, string msg)
		{
			Log.d(level + msg);
			if (m_debugTextBox != null && !m_debugTextBox.IsDisposed)
			{
				m_debugTextBox.AppendText(level + msg + "\r\n");
			}
		}

		public static void appendStatusBarMsg(string msg)
		{
			getInstance().m_msg.Append(msg);
		}

		/// <summary>The CSV form of the status values: nothing here shows it.</summary>
		public static void appendStatusBarMsgForCsv(string msg)
		{
		}

		public static void appendStatusBarMsgForCsvTitle(string msg)
		{
		}
		#endregion

		#region settings and licence
		public string getAnalyzerTempDir()
		{
			return m_tempDir;
		}

		public void setAnalyzerTempDir(string dir)
		{
			m_tempDir = dir;
		}

		public string getAnalyzerPass()
		{
			return m_pass;
		}

		public void setAnalyzerPass(string pass)
		{
			m_pass = pass;
		}

		/// <summary>HKCU\Software\FensaToDotNet\Analyzer: "tempdir" (read by 001) and "pass".</summary>
		public void saveConfigToRegistory()
		{
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(REG_ANALYZER))
			{
				k.SetValue("tempdir", m_tempDir);
				k.SetValue("pass", m_pass);
			}
		}

		/// <summary>Cap of the turning radius [m].</summary>
		public double getCournerRLimit()
		{
			return 200;
		}

		/// <summary>Distance between the antennas of a dual-GPS run [cm].</summary>
		public int getDualGpsLen()
		{
			return m_dualGpsLen;
		}

		public void setDualGpsLen(int cm)
		{
			m_dualGpsLen = cm;
		}

		public void setDebugTextBox(TextBox textBox)
		{
			m_debugTextBox = textBox;
		}

		public int getActivatedNumber()
		{
			return LicenseSingleton.getInstance().getActivatedNumber();
		}

		public bool isOfficialLogger()
		{
			return false;
		}
		#endregion

		#region keys, X axis, time shift
		/// <summary>1 (GPS_REPORTING) while the marker is locked.</summary>
		public int getCtrlKeyStatus()
		{
			return m_ctrlKey;
		}

		public void flipCtrlKey()
		{
			m_ctrlKey = m_ctrlKey == (int)CtrlModeIndex.GPS_REPORTING ? (int)CtrlModeIndex.NORMAL : (int)CtrlModeIndex.GPS_REPORTING;
		}

		public void setCtrlKeyIsDown()
		{
			m_ctrlKey = (int)CtrlModeIndex.GPS_REPORTING;
		}

		public void setCtrlKeyIsUp()
		{
			m_ctrlKey = (int)CtrlModeIndex.NORMAL;
		}

		public void finishThisProglam()
		{
			Application.Exit();
		}

		/// <summary>0: X axis is time, 1: distance.</summary>
		public int getXOrder()
		{
			return m_xOrder;
		}

		public void setXOrderAsTime()
		{
			m_xOrder = 0;
		}

		public void setXOrderAsMeter()
		{
			m_xOrder = 1;
		}

		/// <summary>Lines the runs up at the start of sector pec (0: recording start) when start is true.</summary>
		public void setAdjustCondition(int pec, bool start)
		{
			m_adjustPec = pec;
			m_adjustStart = start;
		}

		/// <summary>The next rebuild resets the panels' axes to the whole data.</summary>
		public void enableUpdateGraphWhenUpdate()
		{
			m_resetAxes = true;
		}

		public void incTimeShiftVer()
		{
			m_timeShiftVer++;
		}

		public int getTimeShiftVer()
		{
			return m_timeShiftVer;
		}

		public int getMaxSectorNum()
		{
			return m_pecOrg.Count;
		}
		#endregion

		#region host
		/// <summary>Registers a graph panel and its marker interaction.</summary>
		public void addPlotSurface(OptionalPlotSurface ps, LaplaceLineInteraction interaction)
		{
			m_panels.Add(ps);
			m_interactions.Add(interaction);
			ps.AddInteraction(interaction);
			addZoom(ps, interaction);
			interaction.setPlotSurface(ps);
		}

		/// <summary>A new host hands over its own panels.</summary>
		public void clearPlotSurfaces()
		{
			m_panels.Clear();
			m_interactions.Clear();
		}

		/// <summary>The host's drag-zoom interaction, given to every line panel (the scatter panels follow the range).</summary>
		public void setZoomInteraction(PlotSurface2D.Interactions.Interaction zoom)
		{
			m_zoom = zoom;
		}

		private void addZoom(OptionalPlotSurface ps, LaplaceLineInteraction interaction)
		{
			if (m_zoom != null && interaction is SpeedGraphInteraction) ps.AddInteraction(m_zoom);
		}

		public ArrayList getPlotSurfaces()
		{
			return m_panels;
		}

		public void setRunningLineSurface(dp3PlotSurface2D map, RunningLineInteraction interaction)
		{
			m_map = map;
			m_mapInteraction = interaction;
			map.AddInteraction(interaction);
			interaction.setPlotSurface(map);
		}

		/// <summary>The run list: one checked item per run, the check showing or hiding the run.</summary>
		public void setListView(ListView listView)
		{
			m_listView = listView;
			listView.CheckBoxes = true;
			listView.Columns.Add("ログ", 160);
			listView.Columns.Add("開始", 130);
			listView.Columns.Add("時間[s]", 70);
			listView.Columns.Add("距離[m]", 70);
			listView.ItemChecked += delegate(object sender, ItemCheckedEventArgs e)
			{
				if (!m_listUpdating && e.Item.Tag is CarStatusArray)
				{
					((CarStatusArray)e.Item.Tag).setVisible(e.Item.Checked);
					UpdateRunningLineInfomation();
				}
			};
		}

		public void setStatusStrip(StatusStrip statusStrip)
		{
			m_status = new ToolStripStatusLabel();
			statusStrip.Items.Add(m_status);
		}

		/// <summary>Tabs PANEL_GPS..PANEL_CSV; the CSV panels are put on the PANEL_CSV page.</summary>
		public void setTabControl(TabControl tabs)
		{
			m_tabs = tabs;
		}

		/// <summary>Adds a sector line on the course map (map coordinates, metres).</summary>
		public void addPecLine(PointF org, PointF dst)
		{
			m_pecOrg.Add(org);
			m_pecDst.Add(dst);
		}

		public void clearPecLines()
		{
			m_pecOrg.Clear();
			m_pecDst.Clear();
		}

		/// <summary>
		/// Sets the sector lines afresh from poi.dat (current folder): the timing lines, in the file's order, of the course
		/// whose centre lies nearest the first run's first record within PecSelector.NEAR_METER; none when no course is near.
		/// </summary>
		public void loadPecLines()
		{
			clearPecLines();
			if (m_runs.Count == 0) return;
			Dp3Rmc o = ((CarStatusArray)m_runs[0]).atProgRmc(0);
			AsGpsRmcLeaf first = new AsGpsRmcLeaf("");
			first.m_LonX128 = (int)o.m_lon;
			first.m_LatY128 = (int)o.m_lat;
			java.util.ArrayList rmc = new java.util.ArrayList();
			rmc.add(first);
			PecSelector selector = new PecSelector();
			if (selector.checkPoi(rmc, 0, 1) == 0) return;
			string course = selector.getPoiName(0);
			CourseInfoMgr.readPoiDat((poi, lines) =>
			{
				if (poi != course) return;
				foreach (string data in lines)
				{
					// 002's timing-line ids; a line with a negative id never starts a sector
					if (!java.lang.String.instancehelper_matches(data.Split(',')[0], "^[0-9]")) continue;
					Pec pec = new Pec(data, true);
					addPecLine(toMap(new Dp3Rmc { m_lon = (uint)pec.mLonX1_128, m_lat = (uint)pec.mLatY1_128 }),
						toMap(new Dp3Rmc { m_lon = (uint)pec.mLonX2_128, m_lat = (uint)pec.mLatY2_128 }));
				}
			});
		}
		#endregion

		#region runs
		public void appendCarStatusArray(CarStatusArray ary)
		{
			ary.setColor(PALETTE[m_runs.Count % PALETTE.Length]);
			m_runs.Add(ary);
		}

		public ArrayList getCarStatusArrayList()
		{
			return m_runs;
		}

		public void clearCarStatusArray()
		{
			m_runs.Clear();
			updateListView();
		}

		/// <summary>Refills the run list, then rebuilds panels and map.</summary>
		public void updateListView()
		{
			if (m_listView != null)
			{
				m_listUpdating = true;
				m_listView.BeginUpdate();
				m_listView.Items.Clear();
				foreach (CarStatusArray a in m_runs)
				{
					int last = a.getLength() - 1;
					ListViewItem item = new ListViewItem(new string[] {
						a.getName(), a.getStartDateTime().ToString("yyyy/MM/dd HH:mm:ss"),
						(a.atProgRmc(last).getTime() - a.atProgRmc(0).getTime()).ToString("0.0"), a.getMeter(last).ToString("0") });
					item.ForeColor = a.getColor();
					item.Checked = a.isVisible();
					item.Tag = a;
					m_listView.Items.Add(item);
				}
				m_listView.EndUpdate();
				m_listUpdating = false;
			}
			UpdateRunningLineInfomation();
		}

		public double getCarStatusArrayMinTime()
		{
			double v = m_runs.Count == 0 ? 0 : double.MaxValue;
			foreach (CarStatusArray a in m_runs) v = Math.Min(v, a.atProgRmc(0).getTime());
			return v;
		}

		public double getCarStatusArrayMaxTime()
		{
			double v = m_runs.Count == 0 ? 0 : double.MinValue;
			foreach (CarStatusArray a in m_runs) v = Math.Max(v, a.atProgRmc(a.getLength() - 1).getTime());
			return v;
		}

		public double getCarStatusArrayMinMeter()
		{
			return 0;
		}

		public double getCarStatusArrayMaxMeter()
		{
			double v = 0;
			foreach (CarStatusArray a in m_runs) v = Math.Max(v, a.getMeter(a.getLength() - 1));
			return v;
		}

		/// <summary>Makes one CsvPlotSurface per channel column of the CSV header (from column 3, speed).</summary>
		public void refreshCsvPlotSurfaceInfo()
		{
			for (int i = m_panels.Count - 1; i >= 0; i--)
			{
				if (m_panels[i] is CsvPlotSurface)
				{
					((Control)m_panels[i]).Dispose();
					m_panels.RemoveAt(i);
					m_interactions.RemoveAt(i);
				}
			}
			string[] header = CsvRmc.getHeader();
			for (int i = 3; i < header.Length; i++)
			{
				CsvPlotSurface ps = new CsvPlotSurface();
				ps.setKeyword(header[i]);
				if (m_tabs != null && m_tabs.TabCount > OptionalPlotSurface.PANEL_CSV)
				{
					TabPage page = m_tabs.TabPages[OptionalPlotSurface.PANEL_CSV];
					page.AutoScroll = true;
					ps.Dock = DockStyle.Top;
					ps.Height = 150;
					page.Controls.Add(ps);
					ps.BringToFront();
				}
				addPlotSurface(ps, new SpeedGraphInteraction());
			}
		}

		/// <summary>Brings the CAN/Defi tab to the front.</summary>
		public void refreshDp3xCarPlotSurfaceInfo()
		{
			if (m_tabs != null && m_tabs.TabCount > OptionalPlotSurface.PANEL_CAN)
			{
				m_tabs.SelectedIndex = OptionalPlotSurface.PANEL_CAN;
			}
		}

		public Color getTrColor(Color color)
		{
			return color;
		}

		/// <summary>Gives the runs their palette colours again, in list order.</summary>
		public void trColorInit()
		{
			for (int i = 0; i < m_runs.Count; i++)
			{
				((CarStatusArray)m_runs[i]).setColor(PALETTE[i % PALETTE.Length]);
			}
		}
		#endregion

		#region panel sync
		/// <summary>Line panels show X from min to max; scatter panels keep the records in that range.</summary>
		public void updatePlotSurfaceByXAxis(double min, double max)
		{
			foreach (OptionalPlotSurface ps in m_panels)
			{
				if (!setScatterRange(ps, min, max) && ps.XAxis1 != null)
				{
					ps.XAxis1.WorldMin = min;
					ps.XAxis1.WorldMax = max;
					ps.Invalidate();
				}
			}
		}

		/// <summary>The speed graph scrolled to min..max: the scatter panels follow.</summary>
		public void setSpeedGraphAxisMinMax(double min, double max)
		{
			foreach (OptionalPlotSurface ps in m_panels)
			{
				setScatterRange(ps, min, max);
			}
		}

		private static bool setScatterRange(OptionalPlotSurface ps, double min, double max)
		{
			if (ps is OptionalFrictionPlotSurface)
			{
				if (ps.getCarStatusArrayLength() > 0) ((OptionalFrictionPlotSurface)ps).setOrgDst(min, max);
				return true;
			}
			if (ps is OptionalGYMonitorPlotSurface)
			{
				if (ps.getCarStatusArrayLength() > 0) ((OptionalGYMonitorPlotSurface)ps).setOrgDst(min, max);
				return true;
			}
			return false;
		}

		public void updatePlotSurfaceMarkerByTime(float time)
		{
			updateMarkers(time, false);
		}

		public void updatePlotSurfaceMarkerByMeter(float meter)
		{
			updateMarkers(meter, true);
		}

		private void updateMarkers(float x, bool byMeter)
		{
			m_msg.Length = 0;
			for (int i = 0; i < m_panels.Count; i++)
			{
				LaplaceLineInteraction inter = (LaplaceLineInteraction)m_interactions[i];
				if (byMeter) inter.drawMarkerByMeter(x); else inter.drawMarkerByTime(x);
				((OptionalPlotSurface)m_panels[i]).updateMarkerPlot(x);
				// The scatter panels move their marker points without a repaint of their own.
				if (inter is ScatterGraphInteraction) ((Control)m_panels[i]).Invalidate();
			}
			if (m_mapInteraction != null && m_runs.Count > 0)
			{
				if (byMeter) m_mapInteraction.drawMarkerByMeter(x); else m_mapInteraction.drawMarkerByTime(x);
			}
			if (m_status != null)
			{
				m_status.Text = m_msg.ToString();
			}
		}

		/// <summary>
		/// Rebuilds every panel and the course map from the runs: time-shift offsets, one converter
		/// per run, sector marks, running lines and sector lines.
		/// </summary>
		public void UpdateRunningLineInfomation()
		{
			foreach (CarStatusArray a in m_runs)
			{
				double ofs = 0;
				if (m_adjustStart && m_adjustPec > 0 && m_adjustPec <= m_pecOrg.Count)
				{
					double[] sct = getSectorCross(a);
					if (!double.IsNaN(sct[m_adjustPec - 1])) ofs = sct[m_adjustPec - 1];
				}
				a.setOffsetTime(ofs);
			}
			for (int i = 0; i < m_panels.Count; i++)
			{
				OptionalPlotSurface ps = (OptionalPlotSurface)m_panels[i];
				LaplaceLineInteraction inter = (LaplaceLineInteraction)m_interactions[i];
				try
				{
					bool keep = !m_resetAxes && ps.XAxis1 != null;
					double x0 = keep ? ps.XAxis1.WorldMin : 0, x1 = keep ? ps.XAxis1.WorldMax : 0;
					ps.removeLinePlot();
					ps.clearCarStatusArray();
					ps.Clear();
					ps.AddInteraction(inter);
					addZoom(ps, inter);
					foreach (CarStatusArray a in m_runs) ps.setCarStatusArray(a);
					ps.addLinePlot();
					writeSectors(ps);
					if (keep && ps.XAxis1 != null)
					{
						ps.XAxis1.WorldMin = x0;
						ps.XAxis1.WorldMax = x1;
					}
					inter.setPlotSurface(ps);
					ps.Invalidate();
				}
				catch (Exception e)
				{
					debug_error(ps.GetType().Name + ": " + e);
				}
			}
			m_resetAxes = false;
			if (m_map != null)
			{
				m_map.Clear();
				m_map.AddInteraction(m_mapInteraction);
				foreach (CarStatusArray a in m_runs)
				{
					if (!a.isVisible()) continue;
					NPlot.LinePlot lp = new NPlot.LinePlot();
					ArrayList xs = new ArrayList(), ys = new ArrayList();
					for (int j = 0; j < a.getLength(); j++)
					{
						PointF p = toMap(a.atProgRmc(j));
						xs.Add(p.X);
						ys.Add(p.Y);
					}
					lp.Pen = new Pen(getTrColor(a.getColor()), 1.5f);
					lp.AbscissaData = xs;
					lp.OrdinateData = ys;
					lp.Label = a.getName();
					m_map.Add(lp);
				}
				for (int j = 0; j < m_pecOrg.Count; j++)
				{
					NPlot.LinePlot lp = new NPlot.LinePlot();
					PointF o = (PointF)m_pecOrg[j], d = (PointF)m_pecDst[j];
					lp.Pen = new Pen(Color.DarkRed, 2f);
					lp.AbscissaData = new ArrayList { o.X, d.X };
					lp.OrdinateData = new ArrayList { o.Y, d.Y };
					m_map.Add(lp);
				}
				m_mapInteraction.setPlotSurface(m_map);
				m_map.Invalidate();
			}
		}

		/// <summary>Marks the sector crossings of each visible run on the panel (the speed panel draws them).</summary>
		private void writeSectors(OptionalPlotSurface ps)
		{
			if (m_pecOrg.Count == 0 || !(ps is OptionalSpeedPlotSurface)) return;
			foreach (CarStatusArray a in m_runs)
			{
				if (!a.isVisible()) continue;
				SpeedGraphConverter cnv = new SpeedGraphConverter();
				cnv.setCarStatusArray(a);
				double[] sct = getSectorCross(a);
				for (int s = 0; s < sct.Length; s++)
				{
					if (double.IsNaN(sct[s])) continue;
					double pre = sct.Where(c => c < sct[s]).DefaultIfEmpty(0).Max();
					float x = m_xOrder == 0 ? (float)sct[s] : (float)meterAt(a, sct[s]);
					ps.writeSct((sct[s] - pre).ToString("0.00"), x, cnv);
				}
			}
		}
		#endregion

		#region course map
		/// <summary>Map position of a record: metres east and north of the origin, the first record of the first run.</summary>
		private PointF toMap(Dp3Rmc r)
		{
			Dp3Rmc o = ((CarStatusArray)m_runs[0]).atProgRmc(0);
			double x = getLineLength128(o.m_lon, r.m_lat, r.m_lon, r.m_lat);
			double y = getLineLength128(o.m_lon, o.m_lat, o.m_lon, r.m_lat);
			return new PointF((float)(r.m_lon < o.m_lon ? -x : x), (float)(r.m_lat < o.m_lat ? -y : y));
		}

		/// <summary>Seconds from the run start at which it first crosses each sector line (NaN: never).</summary>
		private double[] getSectorCross(CarStatusArray a)
		{
			double[] t = new double[m_pecOrg.Count];
			for (int s = 0; s < t.Length; s++)
			{
				t[s] = double.NaN;
				PointF o = (PointF)m_pecOrg[s], d = (PointF)m_pecDst[s];
				PointF p = toMap(a.atProgRmc(0));
				for (int j = 1; j < a.getLength(); j++)
				{
					PointF q = toMap(a.atProgRmc(j));
					double den = (q.X - p.X) * (d.Y - o.Y) - (q.Y - p.Y) * (d.X - o.X);
					if (den != 0)
					{
						double u = ((o.X - p.X) * (d.Y - o.Y) - (o.Y - p.Y) * (d.X - o.X)) / den;
						double v = ((o.X - p.X) * (q.Y - p.Y) - (o.Y - p.Y) * (q.X - p.X)) / den;
						if (u >= 0 && u <= 1 && v >= 0 && v <= 1)
						{
							double t0 = a.atProgRmc(j - 1).getTime() + a.getOffsetTime();
							t[s] = t0 + u * (a.atProgRmc(j).getTime() + a.getOffsetTime() - t0);
							break;
						}
					}
					p = q;
				}
			}
			return t;
		}

		/// <summary>Metres from the run start at raw run time sec.</summary>
		private static double meterAt(CarStatusArray a, double sec)
		{
			int i = indexAt(a, sec - a.getOffsetTime());
			return a.getMeter(i);
		}

		/// <summary>Index of the last record of the run at or before the (shifted) time.</summary>
		private static int indexAt(CarStatusArray a, double time)
		{
			return lastAtOrBefore(a, j => a.atProgRmc(j).getTime(), time);
		}

		/// <summary>Binary search over the run's records, whose key rises with the index; 0 when none is at or before v.</summary>
		private static int lastAtOrBefore(CarStatusArray a, Func<int, double> key, double v)
		{
			int lo = 0, hi = a.getLength() - 1, found = 0;
			while (lo <= hi)
			{
				int mid = (lo + hi) / 2;
				if (key(mid) <= v) { found = mid; lo = mid + 1; }
				else hi = mid - 1;
			}
			return found;
		}

		/// <summary>Nearest record of a visible run to the mouse on the course map.</summary>
		private bool findNearest(MouseEventArgs e, out CarStatusArray run, out int index)
		{
			run = null;
			index = 0;
			if (m_map == null || m_map.PhysicalXAxis1Cache == null) return false;
			Point pt = new Point(e.X, e.Y);
			double wx = m_map.PhysicalXAxis1Cache.PhysicalToWorld(pt, false);
			double wy = m_map.PhysicalYAxis1Cache.PhysicalToWorld(pt, false);
			double best = double.MaxValue;
			foreach (CarStatusArray a in m_runs)
			{
				if (!a.isVisible()) continue;
				for (int j = 0; j < a.getLength(); j++)
				{
					PointF p = toMap(a.atProgRmc(j));
					double d = (p.X - wx) * (p.X - wx) + (p.Y - wy) * (p.Y - wy);
					if (d < best) { best = d; run = a; index = j; }
				}
			}
			return run != null;
		}

		public float getRunningLineMarkerTime(MouseEventArgs e)
		{
			CarStatusArray a;
			int i;
			return findNearest(e, out a, out i) ? a.atProgRmc(i).getTime() : 0f;
		}

		public float getRunningLineMarkerMeter(MouseEventArgs e)
		{
			CarStatusArray a;
			int i;
			return findNearest(e, out a, out i) ? (float)a.getMeter(i) : 0f;
		}

		/// <summary>Where each run is at the (shifted) time: one TimePointF per run, hidden outside the run.</summary>
		public ArrayList getRunningLineMarkerArrayList(float time)
		{
			ArrayList list = new ArrayList();
			foreach (CarStatusArray a in m_runs)
			{
				int i = indexAt(a, time);
				bool inside = time >= a.atProgRmc(0).getTime() && time <= a.atProgRmc(a.getLength() - 1).getTime();
				list.Add(markerPoint(a, i, time, a.isVisible() && inside));
			}
			return list;
		}

		public ArrayList getRunningLineMarkerArrayListByMeter(float meter)
		{
			ArrayList list = new ArrayList();
			foreach (CarStatusArray a in m_runs)
			{
				int i = lastAtOrBefore(a, a.getMeter, meter);
				list.Add(markerPoint(a, i, a.atProgRmc(i).getTime(), a.isVisible() && meter <= a.getMeter(a.getLength() - 1)));
			}
			return list;
		}

		private TimePointF markerPoint(CarStatusArray a, int i, float time, bool visible)
		{
			Dp3Rmc r = a.atProgRmc(i);
			PointF p = toMap(r);
			TimePointF tp = new TimePointF(time, (float)a.getMeter(i), p.X, p.Y);
			tp.setColor(getTrColor(a.getColor()));
			tp.setDeg(i > 0 ? YawRateGraphConverter.getDeg(a.atProgRmc(i - 1), r) : 0);
			tp.setSpd(r.getSpdKmh());
			tp.setVisible(visible);
			return tp;
		}

		/// <summary>The course-map markers are upright crosses (Marker.MODE_NORMAL), not turned to the heading.</summary>
		public int getRunningLineMarkerDrawMode()
		{
			return NPlot.Windows.Marker.MODE_NORMAL;
		}

		/// <summary>0: the course map is not redrawn on every mouse move (2 would).</summary>
		public int getRunningLineViewStatus()
		{
			return 0;
		}

		public PointF getRunningLineWorldToPhysical(float x, float y)
		{
			if (m_map == null || m_map.PhysicalXAxis1Cache == null)
			{
				return new PointF(0f, 0f);
			}
			return new PointF(m_map.PhysicalXAxis1Cache.WorldToPhysical(x, false).X, m_map.PhysicalYAxis1Cache.WorldToPhysical(y, false).Y);
		}

		/// <summary>The sector lines as PointF pairs in map coordinates.</summary>
		public void getPecLineMarkerArrayList(ref ArrayList org, ref ArrayList dst)
		{
			org.AddRange(m_pecOrg);
			dst.AddRange(m_pecDst);
		}
		#endregion
	}
}
