using RenvaTec.AppVm;
using RenvaTec.Data;
using RenvaTec.Data.Binary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QuavoZa
{
	/// <summary>
	/// A log as a table: one row per sample, columns named by legends. Times are ms from orgUnixtimeMs,
	/// positions metres east (x) and north (y) of orgLonx128/orgLaty128 (1/128 arc-second).
	/// </summary>
	public class InnerDataList
	{
		private const double G = 9.80665;

		public List<float[]> data = new List<float[]>();
		public List<string> legends = new List<string>();
		public double orgLonx128;
		public double orgLaty128;
		public double orgUnixtimeMs;
		public bool isLive = false;
		public string mac = "";

		/// <summary>
		/// The key of getInterMidiValue: progtime in TIME mode, Distance in DISTANCE mode.
		/// </summary>
		internal AnalyzeVm.SearchMode searchMode { get; private set; } = AnalyzeVm.SearchMode.TIME;

		public void setLegends(string csv)
		{
			legends = new List<string>(csv.Split(','));
		}

		public int getIndex(string name)
		{
			return legends.IndexOf(name);
		}

		public void appendData(float[] row)
		{
			data.Add(row);
		}

		public void setSearchMode(AnalyzeVm.SearchMode mode)
		{
			searchMode = mode;
		}

		internal int keyIndex()
		{
			return getIndex(searchMode == AnalyzeVm.SearchMode.TIME ? IBinary.L_ProgtimeMs : IBinary.L_DistanceMetric);
		}

		/// <summary>
		/// Column idx at pos (ms or m by the search mode), between the rows around it; the first or last
		/// row's value outside the log, NaN for an empty table or a missing column. isAngle takes the
		/// shorter way round. The scope keeps where its last lookup ended.
		/// </summary>
		public float getInterMidiValue(float pos, int idx, Scope scope = null, bool interpolate = true, bool isAngle = false)
		{
			return valueAt(keyIndex(), pos, idx, scope == null ? null : scope.seek, interpolate, isAngle);
		}

		internal float valueAt(int keyIdx, float key, int idx, SeekHelper seek, bool interpolate, bool isAngle)
		{
			if (data.Count == 0 || keyIdx < 0 || idx < 0) {
				return float.NaN;
			}
			int i = rowAt(keyIdx, key, seek);
			float v = data[i][idx];
			if (!interpolate || i + 1 >= data.Count) {
				return v;
			}
			float k0 = data[i][keyIdx], k1 = data[i + 1][keyIdx];
			if (key <= k0 || k1 <= k0) {
				return v;
			}
			double dv = data[i + 1][idx] - v;
			if (isAngle) {
				dv = (dv % 360 + 540) % 360 - 180;
			}
			double r = v + (key - k0) / (k1 - k0) * dv;
			return (float)(isAngle ? (r % 360 + 540) % 360 - 180 : r);
		}

		/// <summary>
		/// The last row whose key is at most key (row 0 before the log), tried first at the helper's row.
		/// </summary>
		internal int rowAt(int keyIdx, float key, SeekHelper seek = null)
		{
			int n = data.Count;
			int i = -1;
			if (seek != null) {
				for (int j = Math.Max(0, Math.Min(seek.idx, n - 1)), e = Math.Min(j + 2, n); j < e; ++j) {
					if (data[j][keyIdx] <= key && (j + 1 == n || key < data[j + 1][keyIdx])) {
						i = j;
						break;
					}
				}
			}
			if (i < 0) {
				int lo = 0, hi = n - 1;
				while (lo < hi) {
					int mid = (lo + hi + 1) / 2;
					if (data[mid][keyIdx] <= key) {
						lo = mid;
					}
					else {
						hi = mid - 1;
					}
				}
				i = lo;
			}
			if (seek != null) {
				seek.idx = i;
			}
			return i;
		}

		/// <summary>
		/// GX: change of speed over the neighbouring rows, in G.
		/// </summary>
		public void calcLonxAcc()
		{
			int t = getIndex(IBinary.L_ProgtimeMs), s = getIndex(IBinary.L_GpsSpd), g = getIndex(IBinary.L_GX);
			if (t < 0 || s < 0 || g < 0) {
				return;
			}
			for (int i = 0; i < data.Count; ++i) {
				int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, data.Count - 1);
				double dt = (data[b][t] - data[a][t]) / 1000.0;
				data[i][g] = dt > 0 ? (float)((data[b][s] - data[a][s]) / 3.6 / dt / G) : 0f;
			}
		}

		/// <summary>
		/// From the turn rate of the heading over the neighbouring rows: GY (to the right positive, in G)
		/// and the turn radius R (0 when going straight). Row 0 has no heading of its own and is left 0.
		/// </summary>
		public void calcRadiusAndLatyAcc()
		{
			int t = getIndex(IBinary.L_ProgtimeMs), s = getIndex(IBinary.L_GpsSpd), h = getIndex(IBinary.L_HeadingDir);
			int gy = getIndex(IBinary.L_GY), r = getIndex(IBinary.L_R);
			if (t < 0 || s < 0 || h < 0 || gy < 0 || r < 0) {
				return;
			}
			for (int i = 1; i < data.Count; ++i) {
				int a = Math.Max(i - 1, 1), b = Math.Min(i + 1, data.Count - 1);
				double dt = (data[b][t] - data[a][t]) / 1000.0;
				double w = dt > 0 ? ((data[b][h] - data[a][h]) % 360 + 540) % 360 - 180 : 0;
				w = w * Math.PI / 180 / (dt > 0 ? dt : 1);
				double v = data[i][s] / 3.6;
				data[i][gy] = (float)(v * w / G);
				data[i][r] = w != 0 ? (float)(v / Math.Abs(w)) : 0f;
			}
		}

		/// <summary>
		/// The table as a .mivalia (DP3) file, the form Dp3Binary reads: progtime, speed, the azimuth or
		/// altitude column, and x/y turned back into 1/128 arc-second.
		/// </summary>
		public byte[] ToDp3Bin()
		{
			int t = getIndex(IBinary.L_ProgtimeMs), s = getIndex(IBinary.L_GpsSpd);
			int x = getIndex(IBinary.L_xMetric), y = getIndex(IBinary.L_yMetric);
			int alt = getIndex(IBinary.L_GpsAltitude), c2 = alt >= 0 ? alt : getIndex(IBinary.L_GpsAzimuth);
			var dates = new List<int[]>();
			using (var body = new MemoryStream()) {
				foreach (var row in data) {
					double ms = orgUnixtimeMs + row[t];
					// The inverse of Dp3Binary's getLineLength128 per axis; x is measured at the row's latitude.
					double lat128 = orgLaty128 + row[y] * 128.0 / 31.0;
					double lon128 = orgLonx128 + row[x] * 128.0 / (30.92 * Math.Cos(lat128 / 460800.0 * Math.PI / 180.0));
					int ymd = dp3Ymd(ms);
					if (dates.Count == 0 || dates[dates.Count - 1][0] != ymd) {
						dates.Add(new int[] { ymd, 0x100 + (int)body.Length });
					}
					byte[] rec = dp3Record(ms, lon128, lat128, row[s], c2 < 0 ? 0 : row[c2]);
					body.Write(rec, 0, rec.Length);
				}
				byte[] head = dp3Header(alt >= 0, mac, dates, 0x100 + (int)body.Length);
				byte[] ans = new byte[head.Length + body.Length];
				head.CopyTo(ans, 0);
				body.ToArray().CopyTo(ans, head.Length);
				return ans;
			}
		}

		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Japan wall-clock time (UTC+9) of a unix time, to the 0.1 s a record holds.
		/// </summary>
		private static DateTime dp3Jst(double unixtimeMs)
		{
			return epoch.AddMilliseconds(Math.Round(unixtimeMs / 100.0) * 100.0).AddHours(9);
		}

		internal static int dp3Ymd(double unixtimeMs)
		{
			var j = dp3Jst(unixtimeMs);
			return j.Year * 10000 + j.Month * 100 + j.Day;
		}

		/// <summary>
		/// The 256-byte header, little-endian: format (0x1100 with altitude), size, MAC at 32, data
		/// origin at 128, up to 15 (yyyymmdd, address of its first record) from 136.
		/// </summary>
		internal static byte[] dp3Header(bool isHeight, string mac, List<int[]> dates, int size)
		{
			using (var mem = new MemoryStream())
			using (var w = new BinaryWriterEx(mem)) {
				w.setEndian(false);
				w.Write(isHeight ? 0x1100 : 0x100);
				w.Write(0);
				w.Write(0);
				w.Write(size);
				w.Write(Encoding.ASCII.GetBytes("0000000000000000"));
				byte[] m = new byte[96];
				byte[] mb = Encoding.UTF8.GetBytes(mac ?? "");
				Array.Copy(mb, m, Math.Min(12, mb.Length));
				w.Write(m);
				w.Write(0x100);
				w.Write(size);
				for (int i = 0; i < 15; i++) {
					w.Write(i < dates.Count ? dates[i][0] : 0);
					w.Write(i < dates.Count ? dates[i][1] : 0);
				}
				w.Flush();
				return mem.ToArray();
			}
		}

		/// <summary>
		/// One 16-byte record, big-endian: hmss (HHMMSS x10 + tenths, Japan time), lon128, lat128,
		/// speed x10, azimuth or altitude.
		/// </summary>
		internal static byte[] dp3Record(double unixtimeMs, double lon128, double lat128, double spdKmh, double col2)
		{
			var j = dp3Jst(unixtimeMs);
			using (var mem = new MemoryStream())
			using (var w = new BinaryWriterEx(mem)) {
				w.setEndian(true);
				w.Write(j.Hour * 100000 + j.Minute * 1000 + j.Second * 10 + j.Millisecond / 100);
				w.Write((int)Math.Round(lon128));
				w.Write((int)Math.Round(lat128));
				w.Write((short)Math.Round(spdKmh * 10));
				w.Write((short)Math.Round(col2));
				w.Flush();
				return mem.ToArray();
			}
		}
	}
}
