/*
 * Plots c_brake_flag over time: when base prepare returns a non-negative count, each record's time
 * and flag go into m_times and m_vals.
 */
using FensaTo.net;

namespace FensaTo.net.dp3x_graph
{
	/// <summary>
	/// C_Brake_Flg の概要の説明です。
	/// </summary>
	internal class C_Brake_Flg : SP_GX
	{
		public C_Brake_Flg()
		{}

		public override void setCarStatusArray(CarStatusArray ary)
		{
			int size = base.prepare(ary);
			if (size < 0) return;

			for (int i=0; i<size; i++){
				Dp3Rmc rmc = m_ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add(((Dp3xRmc)rmc.m_rmc).c_brake_flag);
			}
		}
		public override string getName()
		{ return " " + base.getName(); }
	}
}
