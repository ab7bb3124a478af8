/*
 * Plots c_gy over time: a negative count from prepare aborts, otherwise each record's m_rmc, cast
 * to Dp3xRmc, supplies time and value.
 */
using FensaTo.net;

namespace FensaTo.net.dp3x_graph
{
	/// <summary>
	/// C_GY の概要の説明です。
	/// </summary>
	internal class C_GY : SP_GX
	{
		public C_GY()
		{}

		public override void setCarStatusArray(CarStatusArray ary)
		{
			int size = base.prepare(ary);
			if(size<0) return;
			for (int i=0; i<size; i++){
				Dp3Rmc rmc = m_ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add(((Dp3xRmc)rmc.m_rmc).c_gy);
			}
		}
		public override string getName()
		{ return "[G]" + base.getName(); }
	}
}
