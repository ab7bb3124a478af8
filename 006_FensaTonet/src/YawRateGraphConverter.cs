using System;

namespace FensaTo.net
{
	/// <summary>
	/// Yaw rate [deg/s]: change of the GPS heading across each record (legs to the records m_ofs
	/// before and after) over the time it takes.
	/// </summary>
	class YawRateGraphConverter : GraphDataConverter
	{
		protected int m_ofs = 2;

		/// <summary>Heading from a to b in degrees, 0 = north, 90 = east.</summary>
		internal static double getDeg(Dp3Rmc a, Dp3Rmc b)
		{
			double x = WorldSingleton.getLineLength128(a.m_lon, b.m_lat, b.m_lon, b.m_lat);
			double y = WorldSingleton.getLineLength128(a.m_lon, a.m_lat, a.m_lon, b.m_lat);
			if (a.m_lon > b.m_lon) x = -x;
			if (a.m_lat > b.m_lat) y = -y;
			return Math.Atan2(x, y) * 180 / Math.PI;
		}

		/// <summary>Heading change from (a→b) to (b→c), folded into -180..180; 0 when a leg has no length.</summary>
		internal static double getTurn(Dp3Rmc a, Dp3Rmc b, Dp3Rmc c)
		{
			if ((a.m_lon == b.m_lon && a.m_lat == b.m_lat) || (b.m_lon == c.m_lon && b.m_lat == c.m_lat)) return 0;
			double d = getDeg(b, c) - getDeg(a, b);
			return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
		}

		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			int n = ary.getLength();
			for (int i = 0; i < n; i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				double v = 0.0;
				if (i >= m_ofs && i < n - m_ofs)
				{
					Dp3Rmc p = ary.atProgRmc(i - m_ofs), q = ary.atProgRmc(i + m_ofs);
					double dt = (q.getTime() - p.getTime()) / 2;
					if (dt > 0) v = getTurn(p, rmc, q) / dt;
				}
				m_vals.Add(v);
			}
		}

		public override String getName()
		{
			return "[deg/s]" + base.getName();
		}
	}
}
