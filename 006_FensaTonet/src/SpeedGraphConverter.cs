/*
 * Emits one time and one km/h value per record in record order; the base call must run first,
 * since it replaces the lists.
 */
using System;

namespace FensaTo.net
{
	/// <summary>Speed in km/h (boxed float).</summary>
	class SpeedGraphConverter : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			for (int i = 0; i < ary.getLength(); i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add(rmc.getSpdKmh());
			}
		}

		public override String getName()
		{
			return "[km/h]" + base.getName();
		}
	}
}
