using System;

namespace FensaTo.net.dp3x_graph
{
    /// <summary>
    /// Builds a series of c_gx values. prepare returns the record count, and a negative count adds
    /// nothing. Each record's time and its Dp3xRmc c_gx value are appended at matching indexes. The
    /// name is prefixed with "[G]".
    /// </summary>
    class C_GX : SP_GX
    {
        public override void setCarStatusArray(
            CarStatusArray ary
        )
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
                // The cast throws InvalidCastException if the record's m_rmc is not a Dp3xRmc.
                m_vals.Add(((Dp3xRmc)rmc.m_rmc).c_gx);
            }
        }
        
        public override String getName()
        {
            return "[G]" + base.getName();
        }
    }
}
