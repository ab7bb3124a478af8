/*
 * Keeps a list of visitors and one GPS composite; doVisit hands this object to each visitor in
 * turn, and flush replaces the composite with a new instance.
 */
using System;
using System.Collections;

namespace TellaVia
{
    class AutoStatusElements
    {
        private ArrayList m_visitors = new ArrayList();
        public AsGpsComposit m_gpsComposit = new AsGpsComposit();

        public void accept(ASVisitor visitor)
        {
            m_visitors.Add(visitor);
        }

        /// <summary>
        /// Visitors run in registration order.
        /// </summary>
        public void doVisit()
        {
            for (int i = 0; i < m_visitors.Count; i++)
            {
                ((ASVisitor)m_visitors[i]).visit(this);
            }
        }

        public void flush()
        {
            m_gpsComposit = new AsGpsComposit();
        }

        /// <summary>
        /// Sets the flag only on the composite held now, so after flush the new composite does not
        /// carry this setting.
        /// </summary>
        public void isHeightEnable(bool enable)
        {
            m_gpsComposit.heightEnable = enable;
        }
    }
}
