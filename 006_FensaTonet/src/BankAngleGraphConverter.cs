using System;

namespace FensaTo.net
{
	/// <summary>Bank (lean) angle [deg] that balances the lateral G: atan(G).</summary>
	class BankAngleGraphConverter : GraphDataConverter
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			YGGraphConverter yg = new YGGraphConverter();
			yg.setCarStatusArray(ary);
			m_times = yg.getTimes();
			foreach (double g in yg.getVals()) m_vals.Add(Math.Atan(g) * 180 / Math.PI);
		}

		public override String getName()
		{
			return "[deg]" + base.getName();
		}
	}
}
