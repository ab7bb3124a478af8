/*
 * Builds a series labelled in degrees from the sp_orien_pitch field: after prepare, each row's
 * time and that field of its Dp3xRmc record are appended in row order.
 */
namespace FensaTo.net.dp3x_graph
{
	/// <summary>
	/// SP_Orien_Pitch の概要の説明です。
	/// </summary>
	internal class SP_Orien_Pitch : SP_GX
	{
		public override void setCarStatusArray(CarStatusArray ary)
		{
            int nrow = prepare(ary);
            // A negative count from prepare ends setup without adding samples.
            if (nrow < 0)
                return;

            // 「本数」（m_ary のサイズ）と同じだけ配列を用意する。
            for ( int i=0; i<nrow; i++ )
            {
                Dp3Rmc rmc = m_ary.atProgRmc(i);

                m_times.Add(rmc.getTime());
                m_vals.Add(((Dp3xRmc)rmc.m_rmc).sp_orien_pitch);
            }
		}

		public override string getName()
		{
			return "[deg]" + base.getName();
		}
	}
}
