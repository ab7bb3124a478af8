using System;

namespace FensaTo.net
{
	/// <summary>One CSV column, named by the keyword; empty for runs that are not CSV.</summary>
	class CsvGraphConverter : GraphDataConverter
	{
		private String m_key = "";

		public void setKeyword(String key)
		{
			m_key = key;
		}

		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			if (ary.getLength() <= 0 || !(ary.atProgRmc(0).m_rmc is CsvRmc))
			{
				m_meters.Clear();
				return;
			}
			for (int i = 0; i < ary.getLength(); i++)
			{
				Dp3Rmc rmc = ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add(((CsvRmc)rmc.m_rmc).getValue(m_key));
			}
		}

		public override String getName()
		{
			return "[" + m_key + "]" + base.getName();
		}
	}
}
