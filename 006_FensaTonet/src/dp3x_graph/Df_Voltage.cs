/*
 * Plots df_voltage over time; prepare must return a non-negative count, and every record's m_rmc
 * must be a Dp3xRmc or the cast throws.
 */
using FensaTo.net;

namespace FensaTo.net.dp3x_graph
{
	/// <summary>
	/// Df_Voltage の概要の説明です。
	/// </summary>
	internal class Df_Voltage : SP_GX
	{
		public Df_Voltage()
		{}

		public override void setCarStatusArray(CarStatusArray ary)
		{
			// 共通変数の設定
			int size = base.prepare(ary);
			if(size < 0) return;

			// Rmc配列を作る
			for(int i=0; i<size ; i++ ){
				Dp3Rmc rmc = m_ary.atProgRmc(i);
				m_times.Add(rmc.getTime());
				m_vals.Add(((Dp3xRmc)rmc.m_rmc).df_voltage);
			}
		}
		public override string getName()
		{ return "[v]"+base.getName(); }
	}
}
