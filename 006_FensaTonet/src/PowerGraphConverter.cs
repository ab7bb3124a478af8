/*
 * Turns a recorded run into a series of power estimates. Each row's speed is smoothed against the
 * previous smoothed speed, its rate of change is scaled by mass and speed, and negative results
 * are clamped to zero. setKg and setHz only change fields that setCarStatusArray reads, so they
 * must be called before it to affect the series. getValByTime then reads the filled m_times and
 * m_vals lists.
 */
using System.Collections;
using System.Windows.Forms;
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
    internal class PowerGraphConverter : GraphDataConverter
    {
        double m_preSpd = -1;
        double m_preTime = -1;
        double m_kg = 1300;
        double m_Hz = 0.5;
        double m_filter = 2;

        public PowerGraphConverter()
        {

        }

        public void setKg(int kg)
        {
            m_kg = kg;
        }

        public void setHz(double Hz)
        {
			m_Hz = Hz;
			m_filter = 1 / m_Hz;
        }

        public override object getValByTime(float time)
        {
            object val = 0.0f;

            // search val
            for (int j = 0; j < m_times.Count; j++)
            {
                if (j > m_vals.Count + 1 || time < (float)m_times[j])
                {
                    // Step back from the first sample later than the query time, to the sample at
                    // or before it.
                    if (j > 0)
                        j--;

                    val = m_vals[j];
                    if (j > 1 && m_times.Count > j - 1)
                    {
                        double diftime = (float)m_times[j + 1] - (float)m_times[j];
                        if (diftime > 0)
                        {
                            double curdif = 0;
                            
							// Gaps of 0.4 or more leave curdif at 0, so the earlier value is held
							// instead of interpolated; if no sample is later than the query, the
							// float 0 is returned.
							if (diftime < 0.4)
                                curdif = (time - (float)m_times[j]) / diftime;

                            val = (double)m_vals[j] + ((double)m_vals[j + 1] - ((double)m_vals[j])) * curdif;
                        }
                    }
                    break;
                }
            }
            return val;
        }

        public override void setCarStatusArray(CarStatusArray ary)
        {
            base.setCarStatusArray(ary);
            m_times = new ArrayList();
            m_vals = new ArrayList();
            int nrow = m_ary.getLength();
            m_times.Capacity = nrow;    // たくさん作ることになるので、最初にまとめて、あてがっておく。
            m_vals.Capacity = nrow;     // たくさん作ることになるので、最初にまとめて、あてがっておく。
            m_preSpd = -1;

            CarStatusRmc raw0 = (CarStatusRmc)this.m_ary.atProgRmc(0);

            for (int i = 0; i < nrow; i++)
            {
                CarStatusRmc rmc = (CarStatusRmc)m_ary.atProgRmc(i);
                m_times.Add(rmc.getTime());
                double spd = rmc.getSpdKmh();
                double time = rmc.getTime();
                if (m_preSpd != -1)
                {
                    double deltaTime = time - m_preTime;
                    // Repeated timestamps fall back to 0.2 s so the rate below never divides by
                    // zero.
                    if (time - m_preTime == 0)
                        deltaTime = 0.2;

                    // Smoothing against the previous smoothed speed, weighted by m_filter
                    // (1/m_Hz): with m_filter 2, previous 50 and raw 60 km/h, spd = (12 + 100) /
                    // 2.2 ≈ 50.91.
                    spd = ((0.2 * spd) + m_filter * m_preSpd) / (m_filter + 0.2);
                    double deltaSpd = (spd - m_preSpd) / 3.6 / deltaTime;

                    // Continuing the example over 0.2 s, deltaSpd ≈ 0.909 / 3.6 / 0.2 ≈ 1.26 and
                    // with 1300 kg kW ≈ 0.4914 × 50.91 × 1.26 ≈ 31.6.
                    double kW = 0.000378 * m_kg * spd * deltaSpd;
                    
                    if (kW < 0)
                        kW = 0.0;
                    m_vals.Add(kW);
                }
                else
                {
                    m_vals.Add(0.0);
                }
                m_preSpd = spd;
                m_preTime = time;

            }
        }
        public override string getName()
        {
            return "[ps]" + base.getName();
        }
    }
}
