using System;

namespace FensaTo.net
{
	/// <summary>
	/// Lateral G from the turning radius through each record and its neighbours (getYG, the rule
	/// of 002's GXYtoRmcArrayAppender.updaetGY); 0 for the m_ofs records at each end.
	/// </summary>
	class YGGraphConverter : BetaAngleGraphConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			init(ary);
			int n = ary.getLength();
			double preSpd = 0, preRR = 1;
			for (int i = 0; i < n; i++)
			{
				CarStatusRmc rmc = (CarStatusRmc)ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				if (i < m_ofs || i >= n - m_ofs)
				{
					m_vals.Add(0.0);
					continue;
				}
				double spd, g, deg;
				preRR = getYG(preSpd, preRR, i, rmc, ary, out spd, out g, out deg);
				m_vals.Add(-g);
				preSpd = spd;
			}
		}

		public override String getName()
		{
			return "[G]" + m_ary.getName();
		}
	}
}
