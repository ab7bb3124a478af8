/*
 * Emits one time and one height per record, in record order, after the base call has reset the
 * lists and stored distances.
 */
using System;

namespace FensaTo.net
{
	/// <summary>GPS height [m] of each record.</summary>
	class GPS_Height : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			for (int i = 0; i < ary.getLength(); i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add((double)rmc.m_height);
			}
		}

		public override String getName()
		{
			return "[m]" + base.getName();
		}
	}
}
