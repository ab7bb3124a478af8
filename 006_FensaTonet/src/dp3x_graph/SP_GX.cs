using System;

namespace FensaTo.net.dp3x_graph
{
    /// <summary>
    /// Phone GX channel; also the base of the other channel series, whose records must be Dp3xRmc.
    /// </summary>
    class SP_GX : GraphDataConverter
    {
        /// <summary>Fresh series for the run; returns the record count, or -1 when it has no channel records.</summary>
        protected int prepare(CarStatusArray ary)
        {
            base.setCarStatusArray(ary);
            if (ary.getLength() <= 0 || !(ary.atProgRmc(0).m_rmc is Dp3xRmc))
            {
                m_meters.Clear();
                return -1;
            }
            return ary.getLength();
        }

        public override void setCarStatusArray(CarStatusArray ary)
        {
            int aryNum = prepare(ary);
            if (aryNum < 0)
            {
                return;
            }
            for (int i = 0; i < aryNum; i++)
            {
                Dp3Rmc rmc = m_ary.atProgRmc(i);
                m_times.Add(rmc.getTime());
                m_vals.Add(((Dp3xRmc)rmc.m_rmc).sp_gx);
            }
        }
    }
}
