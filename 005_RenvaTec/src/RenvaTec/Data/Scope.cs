using QuavoZa;
using RenvaTec.AppVm;
using RenvaTec.Data.Binary;
using System;
using System.Collections.Generic;

namespace RenvaTec.Data
{
	/// <summary>
	/// A stretch of one log (the whole log, a lap, the recent part), drawn and played from its own
	/// start. A stretch made of sectors is played sector after sector.
	/// </summary>
	public class Scope
	{
		public InnerDataList inner;
		public FromToInfo fromToInfo;
		public bool isChecked = false;
		internal SeekHelper seek = new SeekHelper();

		// Rows of this scope matched against a live feed: the current match and the last row.
		private int liveRow = -1;
		private int liveEnd = -1;

		/// <summary>
		/// A null fromToInfo means the whole log.
		/// </summary>
		public Scope(InnerDataList inner, FromToInfo fromToInfo)
		{
			this.inner = inner;
			if (fromToInfo == null) {
				int t = inner.getIndex(IBinary.L_ProgtimeMs);
				var d = inner.data;
				fromToInfo = d.Count == 0 ? new FromToInfo(0, 0, inner) : new FromToInfo(d[0][t], d[d.Count - 1][t], inner);
			}
			this.fromToInfo = fromToInfo;
			fromToInfo.setScope(this);
		}

		/// <summary>
		/// One lap between two crossings of the line: one sector, as getLaptimeScopeList gives it.
		/// </summary>
		public Scope(InnerDataList inner, float fromMs, float toMs)
			: this(inner, new FromToInfo(new List<FromToInfo> { new FromToInfo(fromMs, toMs, inner) }))
		{
		}

		public float getTripTimeMs()
		{
			return fromToInfo.tripTimeMs;
		}

		public float getTripDistanceMetric()
		{
			return fromToInfo.tripDistanceMetric;
		}

		/// <summary>
		/// Forgets the live match; getProgTimeMsByLive is NaN until prepareProgTimeMsByLive.
		/// </summary>
		public void clearRuntime()
		{
			liveRow = -1;
		}

		/// <summary>
		/// Starts matching a live lap against this scope from its first row.
		/// </summary>
		public void prepareProgTimeMsByLive(InnerDataList live)
		{
			if (inner.data.Count == 0) {
				return;
			}
			int t = inner.getIndex(IBinary.L_ProgtimeMs);
			liveRow = inner.rowAt(t, fromToInfo.fromTimeMs);
			liveEnd = Math.Min(inner.rowAt(t, fromToInfo.toTimeMs) + 1, inner.data.Count - 1);
		}

		/// <summary>
		/// The time from this scope's start at the place of the newest live row: the nearest point,
		/// walking forward from the last match, projected onto the path. NaN when not prepared.
		/// </summary>
		public float getProgTimeMsByLive(InnerDataList live)
		{
			if (liveRow < 0 || live.data.Count == 0) {
				return float.NaN;
			}
			int t = inner.getIndex(IBinary.L_ProgtimeMs), x = inner.getIndex(IBinary.L_xMetric), y = inner.getIndex(IBinary.L_yMetric);
			float[] p = live.data[live.data.Count - 1];
			double px = p[live.getIndex(IBinary.L_xMetric)], py = p[live.getIndex(IBinary.L_yMetric)];
			Func<int, double> d2 = k => Math.Pow(inner.data[k][x] - px, 2) + Math.Pow(inner.data[k][y] - py, 2);
			while (liveRow < liveEnd && d2(liveRow + 1) <= d2(liveRow)) {
				liveRow++;
			}
			float[] a = inner.data[liveRow], b = inner.data[Math.Min(liveRow + 1, liveEnd)];
			double ex = b[x] - a[x], ey = b[y] - a[y], len = ex * ex + ey * ey;
			double f = len > 0 ? Math.Max(0, Math.Min(1, ((px - a[x]) * ex + (py - a[y]) * ey) / len)) : 0;
			return (float)(a[t] + f * (b[t] - a[t]) - fromToInfo.fromTimeMs);
		}

		public float getIntermidiateValue(float pos, int idx, SeekHelper seekHelper, bool interpolate, bool isAngle)
		{
			return lookup(pos, idx, seekHelper, interpolate, isAngle, 0);
		}

		/// <summary>
		/// Time (idx: the progtime column) from the scope's start at pos.
		/// </summary>
		public float getIntermidiProgTimeValue(float pos, int idx, SeekHelper seekHelper)
		{
			return lookup(pos, idx, seekHelper, true, false, 1);
		}

		/// <summary>
		/// Distance (idx: the Distance column) from the scope's start at pos.
		/// </summary>
		public float getIntermidiProgDistanceValue(float pos, int idx, SeekHelper seekHelper)
		{
			return lookup(pos, idx, seekHelper, true, false, 2);
		}

		/// <summary>
		/// pos is ms or m from the scope's start, by the search mode; it stays within the scope. prog 0
		/// gives the column's value, 1 and 2 the time or distance from the scope's start.
		/// </summary>
		private float lookup(float pos, int idx, SeekHelper seekHelper, bool interpolate, bool isAngle, int prog)
		{
			bool byTime = inner.searchMode == AnalyzeVm.SearchMode.TIME;
			int t = inner.getIndex(IBinary.L_ProgtimeMs), dist = inner.getIndex(IBinary.L_DistanceMetric);
			var spans = fromToInfo.subInfo.Count > 0 ? fromToInfo.subInfo : new List<FromToInfo> { fromToInfo };
			float doneT = 0, doneD = 0;
			for (int k = 0; ; ++k) {
				var s = spans[k];
				float d0 = inner.valueAt(t, s.fromTimeMs, dist, null, true, false);
				float d1 = inner.valueAt(t, s.toTimeMs, dist, null, true, false);
				float len = byTime ? s.toTimeMs - s.fromTimeMs : d1 - d0;
				if (pos <= len || k == spans.Count - 1) {
					float key = (byTime ? s.fromTimeMs : d0) + Math.Max(0, Math.Min(pos, len));
					float v = inner.valueAt(inner.keyIndex(), key, idx, seekHelper, interpolate, isAngle);
					return prog == 1 ? doneT + v - s.fromTimeMs : prog == 2 ? doneD + v - d0 : v;
				}
				pos -= len;
				doneT += s.toTimeMs - s.fromTimeMs;
				doneD += d1 - d0;
			}
		}
	}
}
