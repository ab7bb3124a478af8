/*
 * Fills its series by running two other converters over the same run and adopting their lists:
 * times and vals from YGGraphConverter, vals2 from XGGraphConverter.
 */
using System;

namespace FensaTo.net
{
	/// <summary>Friction circle: vals = lateral G, vals2 = longitudinal G.</summary>
	class FrictionCircleGraphConverter : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			YGGraphConverter yg = new YGGraphConverter();
			yg.setCarStatusArray(ary);
			XGGraphConverter xg = new XGGraphConverter();
			xg.setCarStatusArray(ary);
			m_times = yg.getTimes();
			m_vals = yg.getVals();
			m_vals2 = xg.getVals();
		}

		public override String getName()
		{
			return "[G]" + base.getName();
		}
	}
}
