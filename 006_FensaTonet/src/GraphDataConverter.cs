using System;
using System.Collections;
using System.Drawing;

namespace FensaTo.net
{
	/// <summary>
	/// Turns one run into a graph series: m_times (boxed float seconds), m_vals (and m_vals2 for
	/// scatter panels) and m_meters (boxed double metres), one entry per record.
	/// </summary>
	public class GraphDataConverter
	{
		protected ArrayList m_times = new ArrayList();
		protected ArrayList m_vals = new ArrayList();
		protected ArrayList m_vals2 = new ArrayList();
		protected ArrayList m_meters = new ArrayList();
		protected CarStatusArray m_ary;
		/// <summary>Offset of the run when m_times were made, and as last re-read.</summary>
		private double m_ofsBuilt;
		private double m_ofs;

		public virtual void setCarStatusArray(CarStatusArray ary)
		{
			init(ary);
		}

		/// <summary>Takes the run and starts fresh series, with the distances of its records.</summary>
		protected void init(CarStatusArray ary)
		{
			m_ary = ary;
			m_times = new ArrayList();
			m_vals = new ArrayList();
			m_vals2 = new ArrayList();
			int n = ary.getLength();
			m_meters = new ArrayList(n);
			for (int i = 0; i < n; i++) m_meters.Add(ary.getMeter(i));
			m_ofsBuilt = m_ofs = ary.getOffsetTime();
		}

		/// <summary>Index of the last sample at or before key in a sorted list, 0 before the first, -1 when empty.</summary>
		private static int indexOf(ArrayList keys, double key, int count)
		{
			int lo = 0, hi = Math.Min(keys.Count, count) - 1, found = hi < 0 ? -1 : 0;
			while (lo <= hi)
			{
				int mid = (lo + hi) / 2;
				if (Convert.ToDouble(keys[mid]) <= key) { found = mid; lo = mid + 1; }
				else hi = mid - 1;
			}
			return found;
		}

		private static object at(ArrayList keys, ArrayList vals, double key)
		{
			int i = indexOf(keys, key, vals.Count);
			return i < 0 ? (object)0f : vals[i];
		}

		public virtual Object getValByTime(float time)
		{
			return at(m_times, m_vals, time);
		}

		public virtual Object getValByTime2(float time)
		{
			return at(m_times, m_vals2, time);
		}

		/// <summary>Value at a time on the current time shift, for series made before it changed.</summary>
		public virtual Object getValByTimeWithOfs(float time)
		{
			return getValByTime(time + (float)(m_ofs - m_ofsBuilt));
		}

		public virtual Object getValByTime2WithOfs(float time)
		{
			return getValByTime2(time + (float)(m_ofs - m_ofsBuilt));
		}

		public virtual Object getValByMeter(float meter)
		{
			return at(m_meters, m_vals, meter);
		}

		public virtual Object getValByMeter2(float meter)
		{
			return at(m_meters, m_vals2, meter);
		}

		/// <summary>Re-reads the run's time-shift offset.</summary>
		public void updateFromRepository()
		{
			m_ofs = m_ary.getOffsetTime();
		}

		public double getOffsetTime()
		{
			return m_ofs;
		}

		public ArrayList getTimes()
		{
			return m_times;
		}

		public ArrayList getVals()
		{
			return m_vals;
		}

		public ArrayList getVals2()
		{
			return m_vals2;
		}

		public ArrayList getMeters()
		{
			return m_meters;
		}

		public bool getIsVisible()
		{
			return m_ary == null || m_ary.isVisible();
		}

		public Color getColor()
		{
			return m_ary == null ? Color.Black : m_ary.getColor();
		}

		public virtual String getName()
		{
			return m_ary == null ? "" : m_ary.getName();
		}
	}
}
