using System;

namespace FensaTo.net
{
	/// <summary>
	/// Longitudinal G from the speed change between records, smoothed against the previous value
	/// (the rule of 002's GXYtoRmcArrayAppender.updateGX).
	/// </summary>
	class XGGraphConverter : GraphDataConverter
	{
		protected double m_filter = 0.4;

		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			double preGx = 0, preSpd = -1, preTime = -1;
			for (int i = 0; i < ary.getLength(); i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				double spd = rmc.getSpdKmh();
				double tim = rmc.getTime();
				m_times.Add(rmc.getTime());
				if (preSpd == -1)
				{
					m_vals.Add(0.0);
				}
				else
				{
					// Same timestamps would divide by zero; 0.2 s is taken instead.
					double dt = tim - preTime;
					if (dt == 0) dt = 0.2;
					double g = (spd - preSpd) / 3.6 / dt / 9.8;
					g = (0.2 * g + m_filter * preGx) / (m_filter + 0.2);
					preGx = g;
					m_vals.Add(g);
				}
				preSpd = spd;
				preTime = tim;
			}
		}

		public override String getName()
		{
			return "[G]" + base.getName();
		}
	}
}
