using System;

namespace FensaTo.net
{
	/// <summary>
	/// Angular velocity [deg/s] = speed / turning radius, the radius being the circumradius of each
	/// record and its neighbours two records away; signed by the turning direction.
	/// </summary>
	class AngularVelocityGraphConverter : GraphDataConverter
	{
		protected int m_ofs = 2;

		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			int n = ary.getLength();
			for (int i = 0; i < n; i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				double w = 0.0;
				if (i >= m_ofs && i < n - m_ofs)
				{
					Dp3Rmc p = ary.atProgRmc(i - m_ofs), q = ary.atProgRmc(i + m_ofs);
					double a = WorldSingleton.getLineLength128(p.m_lon, p.m_lat, rmc.m_lon, rmc.m_lat);
					double b = WorldSingleton.getLineLength128(rmc.m_lon, rmc.m_lat, q.m_lon, q.m_lat);
					double c = WorldSingleton.getLineLength128(p.m_lon, p.m_lat, q.m_lon, q.m_lat);
					double d = Math.Sqrt(Math.Abs((a + b + c) * (b + c - a) * (a - b + c) * (a + b - c)));
					if (d > 0)
						w = Math.Sign(YawRateGraphConverter.getTurn(p, rmc, q)) * (rmc.getSpdKmh() / 3.6) / (a * b * c / d) * 180 / Math.PI;
				}
				m_vals.Add(w);
			}
		}

		public override String getName()
		{
			return "[deg/s]" + base.getName();
		}
	}
}
