using System;

namespace FensaTo.net
{
	/// <summary>Gradient [%]: height change over distance between the neighbours of each record.</summary>
	class GPS_Gradient : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			int n = ary.getLength();
			double pre = 0.0;
			for (int i = 0; i < n; i++)
			{
				m_times.Add(ary.atProgRmc(i).getTime());
				if (i > 0 && i < n - 1)
				{
					double dd = ary.getMeter(i + 1) - ary.getMeter(i - 1);
					// Under half a metre (standing) the last gradient is kept.
					if (dd >= 0.5) pre = 100 * (ary.atProgRmc(i + 1).m_height - ary.atProgRmc(i - 1).m_height) / dd;
				}
				m_vals.Add(pre);
			}
		}

		public override String getName()
		{
			return "[%]" + base.getName();
		}
	}
}
