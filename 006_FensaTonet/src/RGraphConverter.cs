/*
 * Turns a run of position fixes into a smoothed turning-radius series capped at m_RLimit, with
 * parallel time and value lists that getValByTime reads back. Each interior sample takes the
 * circle through the fixes m_ofs samples before and after it, and setHz sets the smoothing weight.
 */
using System;

namespace FensaTo.net
{
    class RGraphConverter : GraphDataConverter
    {
        double m_filter = 0.2;
        double m_RLimit = 200;
        int m_ofs = 5;
        public RGraphConverter()
        {

        }
        /// <summary>
        /// An hz of 0 is ignored; otherwise the previous value's weight becomes 1/hz. Example: 10
        /// gives 0.1, so the new radius gets 0.2/0.3, two thirds of the weight.
        /// </summary>
        public void setHz(double hz)
        {
            if (hz != 0)
                m_filter = 1.0 / hz;
        }
        public void setRLimit(double r)
        {
            this.m_RLimit = r;
        }
        /// <summary>
        /// Returns the value of the last sample at or before time, interpolated linearly toward the
        /// next sample when the index is at least 2 and the gap is under 0.4. A time at or past the
        /// last sample gives the boxed float 0.
        /// </summary>
        public override Object getValByTime(float time)
        {
            Object valByTime = (float)0;
            for (int i = 0; i < m_times.Count; i++)
            {
                
                if (i <= m_vals.Count+ 1 && time >= (float)m_times[i])
                    continue;
                //(time ≧ m_times[i])なら次に進む
                //(time <m_times[i])そこでブレイク
                
                if (i > 0)
                    i--;
                valByTime = m_vals[i];

                if (i > 1 && m_times.Count > i - 1 && (float)m_times[i + 1] - (float)m_times[i] > 0)
                {


                    double ws = (float)m_times[i + 1] - (float)m_times[i];
                    double p = 0;

                    if (ws < 0.4)
                         p = (time - (float)m_times[i]) / ws;
                    valByTime =
                       (double)m_vals[i] + ((double)m_vals[i + 1] - (double)m_vals[i]) * p;



                }
               break;
            }
            return valByTime;
        }
        public override void setCarStatusArray(CarStatusArray ary)
        {
            base.setCarStatusArray(ary);

            m_times = new System.Collections.ArrayList();
            m_vals = new System.Collections.ArrayList();
            int len = m_ary.getLength();
            m_times.Capacity = len;
            m_vals.Capacity = len;


						CarStatusRmc preRmc = (CarStatusRmc)m_ary.atProgRmc(0);

						for (int i = 0; i < len; i++)
						{
							CarStatusRmc rmc = (CarStatusRmc)m_ary.atProgRmc(i);
							m_times.Add(rmc.getTime());
							// The first and last m_ofs samples get 0 because the triangle needs
							// fixes m_ofs samples away on both sides.
							if (i < m_ofs || i >= len - m_ofs)
							{
								m_vals.Add(0.0);
							}
							else
							{
			
								//ここで半径を計算する
								double r;
            
								double a, b, c, d;
								CarStatusRmc rmc0 = ((CarStatusRmc)m_ary.atProgRmc(i - m_ofs));
								CarStatusRmc rmc2 = ((CarStatusRmc)m_ary.atProgRmc(i + m_ofs));
            
								a = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
								b = WorldSingleton.getLineLength128(rmc2.getLongtitude128(), rmc2.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
								c = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());
								// d is four times the triangle's area by Heron's formula, so
								// a·b·c/d is the circle's radius; collinear fixes give d = 0 and r
								// = 0.
								d = Math.Sqrt(Math.Abs((a + b + c) * (b + c - a) * (a - b + c) * (a + b - c)));
            
								if (d == 0)
									r = 0;
								else
									r = a * b * c / d;
								if (r > m_RLimit)
									r = m_RLimit;
								// Smoothed against the previous stored value, which is the padded
								// 0 for the first interior sample. Example: with the default 0.2
								// weight, r = 100 after a 0 stores 50.
								double preR = (double)m_vals[i - 1];
								r = (0.2 * r + (m_filter) * preR) / ((m_filter)+0.2);

								m_vals.Add(r);
								preRmc = rmc;
							}

						}

		}

		public override String getName()
		{
			return "[m]" + base.getName();
		}

    }
}
