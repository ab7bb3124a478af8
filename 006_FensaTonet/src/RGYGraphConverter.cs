using System;

namespace FensaTo.net
{
	/// <summary>
	/// R–GY scatter: vals = turning radius [m], vals2 = lateral G (both boxed double). Records the
	/// R–GY filter leaves out become (0, 0), which the regression skips.
	/// </summary>
	class RGYGraphConverter : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			RGraphConverter r = new RGraphConverter();
			r.setRLimit(WorldSingleton.getInstance().getCournerRLimit());
			r.setCarStatusArray(ary);
			YGGraphConverter yg = new YGGraphConverter();
			yg.setCarStatusArray(ary);
			m_times = r.getTimes();
			for (int i = 0; i < ary.getLength(); i++)
			{
				double rr = (double)r.getVals()[i];
				double g = Math.Abs((double)yg.getVals()[i]);
				bool keep = ary.atProgRmc(i).getSpdKmh() >= Form_SetRGYFilter.s_minKmh && rr > 0 && rr < Form_SetRGYFilter.s_maxR;
				m_vals.Add(keep ? rr : 0.0);
				m_vals2.Add(keep ? g : 0.0);
			}
		}

		public override String getName()
		{
			return "[m-G]" + base.getName();
		}
	}
}
