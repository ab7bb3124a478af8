/*
 * Turns a recorded run of position fixes into a time series of an angle, held as parallel m_times
 * and m_vals lists that getValByTime reads back with linear interpolation. setCarStatusArray walks
 * the samples once in index order. For each sample, getYG supplies a smoothed turning radius, a
 * signed lateral acceleration and a track heading change, and the speed difference between the
 * primary and alternate status arrays gives a rotation rate. That rate is cut into segments, and
 * each finished segment is rescaled so its integral matches the track heading change over large
 * turns. A final pass integrates the difference between the two rates, and the result is all zeros
 * when no alternate array is enabled.
 */
using System;

namespace FensaTo.net
{
    class BetaAngleGraphConverter : GraphDataConverter
    {
        /// <summary>
        /// Last smoothed signed lateral value from getYG and the memory of its final filter;
        /// nothing here resets it when setCarStatusArray runs again.
        /// </summary>
        double preR = 0.0;
        /// <summary>
        /// Weight of the previous value in getYG's filters. For speed the new sample gets
        /// 0.2/(0.2+0.4), one third; for the lateral value half of this weight, 0.2, is used, so
        /// new and old values are averaged.
        /// </summary>
        protected double m_filter = 0.4;
        protected double m_RLimit = 200;
        /// <summary>
        /// Number of samples left uncomputed at each end of the run, because getYG reads fixes this
        /// many samples before and after the current one.
        /// </summary>
        protected int m_ofs = 2;
        public BetaAngleGraphConverter()
        {

        }
        /// <summary>
        /// Finds the last sample whose time is at or before time and returns its value,
        /// interpolated toward the next sample when that index is at least 2. Example: times 0.0,
        /// 0.2, 0.4, 0.6 and time 0.5 stop the loop at index 3, step back to 2, and give p = 0.5,
        /// the midpoint of m_vals[2] and m_vals[3]. A time at or past the last sample, or an empty
        /// list, returns the boxed float 0; other results are boxed doubles.
        /// </summary>
        public override Object getValByTime(float time)
        {
            Object valByTime = (float)0;
            for (int i = 0; i < m_times.Count; i++)
            {

                if (i <= m_vals.Count + 1 && time >= (float)m_times[i])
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

                    // A gap of 0.4 or more leaves p at 0, so the earlier sample's value is held
                    // across long gaps.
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
            double spd = WorldSingleton.getInstance().getDualGpsLen() / 100.0;
            // spd is the divisor that turns the speed difference in m/s into a rate in radians per
            // second below; this fixed 1.2 takes the place of the value read on the line above.
            spd = 1.2;
            double preSpd = 0;
            // Start values for getYG's radius filter; each call's return value is fed back in on
            // the next call.
            double preYG = 1;
            double preAltSpd = 0;
            double preYGalt = 1;
            // Scale applied to each finished segment. It starts at 1 and changes only in segments
            // whose accumulated track heading change reaches 60 degrees; otherwise the last value
            // is reused.
            double preRR = 1;

            // Index of the first sample of the segment still open, which runs up to the sample
            // before the current one.
            int preAry = 0;



            Dp3Rmc preRmc = (CarStatusRmc)m_ary.atProgRmc(0);
            if(m_ary.isEnableAltCarStatusAry())
            {
                 CarStatusRmc preRmcAlt = (CarStatusRmc)m_ary.atProgRmc(0);
            }
            System.Collections.ArrayList tmpdeg_ary = new System.Collections.ArrayList();
            System.Collections.ArrayList r_ary = new System.Collections.ArrayList();
            // Segment start indices where the two speeds differ by less than 5 km/h; the final
            // pass restarts its integration at some of them.
            System.Collections.ArrayList permit_ary = new System.Collections.ArrayList();

            // Every pass adds exactly one entry to m_times, m_vals, r_ary and tmpdeg_ary, so all
            // four stay index-aligned with the input samples, and later steps rewrite m_vals in
            // place by index.
            for (int i = 0; i < len; i++)
            {
                CarStatusRmc rmc = (CarStatusRmc)m_ary.atProgRmc(i);
                m_times.Add(rmc.getTime());

                // getYG reads fixes up to two and m_ofs samples away on both sides, plus the next
                // fix. The first and last m_ofs samples are therefore padded with 0 in every list
                // instead of computed.
                if (i < m_ofs || i >= len - m_ofs)
                {
                    m_vals.Add(0.0);
                    r_ary.Add(0.0);
                    tmpdeg_ary.Add(0.0);
                    continue;
                }
                {

                    Double deg = 0;
                    double spdrmc = 0;
                    double rrrmc = 0;

                    double tmpdegrmc = 0;
                     
                    // Sets spdrmc to the smoothed speed, rrrmc to the signed lateral acceleration
                    // in g, and tmpdegrmc to the track heading change; the returned smoothed
                    // radius is kept for the next call.
                    preYG = getYG (preSpd, preYG, i, rmc, m_ary, out spdrmc, out rrrmc, out tmpdegrmc);
                    double deg2 = 0;
                    double spdDiff = 0;
                    double spdaltrmc = 0;
                    double rraltrmc = 0;
					double tmpdegaltrmc =0;
				// With an alternate array, getYG runs on that array's fix i with its own radius
				// and speed history, and the two speeds give the rotation rate.
				if (m_ary.isEnableAltCarStatusAry())
					{
                        CarStatusArray csaryalt = m_ary.getAltCarStatusAry();
                        CarStatusRmc rmcalt = (CarStatusRmc)csaryalt.atProgRmc(i);
                        preYGalt = getYG(preAltSpd, preYGalt, i, rmcalt, csaryalt, out spdaltrmc, out rraltrmc, out tmpdegaltrmc);


                        // The speed difference in km/h becomes m/s, and the next two lines reduce
                        // to difference / spd in radians per second. Example: 36 and 35.1 km/h
                        // give 0.25 m/s, 2π·1.2/0.25 = 30.16, then 2π/30.16 = 0.208 rad/s, which
                        // becomes about 11.9 degrees per second further down. Equal speeds divide
                        // by zero to infinity and end as 0.
                        deg = (double)rmc.getSpdKmh() - (double)rmcalt.getSpdKmh();
                        spdDiff = deg;
                        deg = deg* 1000 / 3600;
                        deg =  (2 * Math.PI * spd) / deg;
                        deg = 1 / ((deg + 0.0000000001) / (2 * Math.PI));
                    }
                    else
                    {
                        // Without an alternate array, the alternate quantities come from the
                        // primary fixes, so the averaged heading equals the primary one and deg
                        // stays 0.
                        preYGalt =  getYG(preAltSpd, preYGalt, i, rmc, m_ary, out spdaltrmc, out rraltrmc, out tmpdegaltrmc);
                    }

                    //屈曲部の立ち上がりを計算する
                    double yg1 = tmpdegrmc * ((2 * Math.PI) / 360.0) * (5) / 2;
                    // Multiplying the heading change in radians by 5/2 divides it by 0.4 s, the
                    // span of two samples at the 0.2 s spacing getYG assumes. This gives a rate
                    // that is turned back into degrees when it is stored in tmpdeg_ary.
                    double yg2 = tmpdegaltrmc * ((2 * Math.PI) / 360.0) * (5) / 2;
                    double yg = (yg1 + yg2) / 2.0;
                    
                    
                    //旋回部の立ち上がりを探索する
                    deg = deg * (360.0 / (2 * Math.PI));
                    if (r_ary.Count > 0) {
                        // A new segment starts when the rotation rate changes sign against the
                        // previous sample's rate, or when the lateral acceleration lies within
                        // ±0.3 g.
                        if ((deg > 0 && (double)r_ary[r_ary.Count - 1] <= 0)
                            || (deg <= 0 && (double)r_ary[r_ary.Count - 1] > 0 
                                || (((rrrmc < 0.3 && rrrmc > -0.3))
                                ))

                            )
                        {
                            if ((spdDiff < 5) && (spdDiff > -5))
                                permit_ary.Add(i);
                            
                            double dix = 0;//分子
                            double dit = 0;//分母
                            double p = 1;
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                dix += (double)tmpdeg_ary[i2];
                                dit += (double)r_ary[i2];
                            }
                            p = dix / (dit + 0.00000001);
                            if (p > 2.0)
                                p = 1;
                            if (p < -2.0)
                                p = -1;
                            if (p < 0)
                                p *= 1.0;
                            p = 1.0;
                            // With p at 1, the segment's m_vals entries, which held 0 or the start
                            // marker 1, are replaced by the raw rotation rates from r_ary.
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                m_vals[i2] = (p * 1.0 + 0.0) * (double)r_ary[i2];
                            }


                            double my1 = 0;
                            double my2 = 0;

                            // my1 and my2 integrate the absolute track heading rate and the
                            // absolute rotation rate over the segment, at 0.2 s per sample, giving
                            // angles in degrees.
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                my1 += Math.Abs((double)tmpdeg_ary[i2]*0.2);
                                my2 += Math.Abs((double)r_ary[i2] * 0.2);
                            }
                            // Segments that turn less than 60 degrees leave preRR unchanged.
                            // Example: my1 = 90 and my2 = 60 give preRR = 1.5, while my2 = 200
                            // gives 0.45, which is raised to the 0.5 floor. An my2 of 0 also keeps
                            // the previous preRR.
                            if (my1 < 60)//60度
                            {
                                my1 = 0;//分子
                                my2 = 0;//分母
                            }
                            else
                            {
                                if (my2 > 0)
                                    preRR = my1 / my2;
                                if (preRR > 2.0)
                                    preRR = 2.0;
                                if (preRR < 0.5)
                                    preRR = 0.5;


                            }
                            //古い要素に対する分子/分母に記録されている分子/分母が掛けられている。
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                m_vals[i2] = preRR * (double)m_vals[i2];
                            }
                            
                            
                            
                            // r_ary.Count equals i here, so the loops above covered samples preAry
                            // to i-1, and the next segment starts at i.
                            preAry = i;
                            // Marks the segment's first sample with 1 in m_vals until a later
                            // boundary rewrites the segment.
                            deg2 = 1;
                        }
                    }
                    //立ち上がった部分
                    m_vals.Add(deg2);
                    deg2 = 0;


                    r_ary.Add(deg);
                    tmpdeg_ary.Add(yg * (360 / (2 * Math.PI)));
           
                    // The smoothed speeds become preSpd and preAltSpd for the next sample's
                    // filter.
                    preSpd = spdrmc;
                    preAltSpd = spdaltrmc;

                    preRmc = rmc;
                }

            }

 
            //画面終了時には出図の補正をかけて終了する。屈曲部分にマイナスがついているはずなので、プラスマイナスの数を見てマイナスの数が多かったらプラスの採用をやめる
            int deg_plus_cnt = 0;
            // Votes on sign agreement. Each sample whose rotation rate and heading rate share a
            // sign adds one, and every other sample, including the zero-padded ones, subtracts
            // one.
            for (int i = 0; i < r_ary.Count; i++)
            {
                double dd;
                dd = (double)r_ary[i] * (double)tmpdeg_ary[i];
                if (dd > 0)
                    deg_plus_cnt += 1;
                else
                    deg_plus_cnt -= 1;
            }
            
            double deg_plus = 1;
            double deg_sum = 0;

           
        
            // A negative vote means the two rates disagreed in sign more often than they agreed,
            // so the rotation rate is flipped in the integration below.
            if (deg_plus_cnt < 0)
                deg_plus *= -1;

            int permit_ary_cnt = 0;
            int preP = 0;
            // deg_sum restarts at index 0 and then at permit_ary[2], permit_ary[4] and so on. Each
            // reset advances permit_ary_cnt by two and takes the next restart point only while
            // permit_ary has more than permit_ary_cnt + 1 entries. With two or fewer permitted
            // starts, the whole run is integrated as one.
            for (int i = 0; i < r_ary.Count; i++)
            {
                if (i == preP)
                {
                    deg_sum = 0;
                    permit_ary_cnt += 1;
                    if (permit_ary.Count > permit_ary_cnt + 1)
                    {
                        permit_ary_cnt += 1;
                        preP = (int)permit_ary[permit_ary_cnt];
                    }
                }
                // Each sample adds 0.2 s times the difference between the signed, scaled rotation
                // rate and the track heading rate, so m_vals ends up holding an accumulated angle
                // in degrees.
                deg_sum += 0.2 * (deg_plus * (double)m_vals[i] - (double)tmpdeg_ary[i]);
                m_vals[i] = deg_sum; 
            }
            // With no alternate array there is no speed difference, so the output is forced to
            // zeros.
            if (!m_ary.isEnableAltCarStatusAry())
            {
                for (int i = 0; i < m_vals.Count; i++)
                {
                    m_vals[i] = 0.0;
                }
            }

        }



        /// <summary>
        /// Alternative construction of the same lists. It takes spd from getDualGpsLen()/100,
        /// starts segments at lateral acceleration within ±0.1 g, scales each segment by the ratio
        /// p, and integrates within each segment instead of in a final pass.
        /// </summary>
        public void setCarStatusArray_backup20100525(CarStatusArray ary)
        {
            base.setCarStatusArray(ary);

            m_times = new System.Collections.ArrayList();
            m_vals = new System.Collections.ArrayList();
            int len = m_ary.getLength();
            m_times.Capacity = len;
            m_vals.Capacity = len;
            double spd = ((double)WorldSingleton.getInstance().getDualGpsLen() / 100);
            double preSpd = 0;
            double preYG = 1;
            double preAltSpd = 0;
            double preYGalt = 1;

            int preAry = 0;

            Dp3Rmc preRmc = (CarStatusRmc)m_ary.atProgRmc(0);
            if (m_ary.isEnableAltCarStatusAry())
            {
                CarStatusRmc preRmcAlt = (CarStatusRmc)m_ary.atProgRmc(0);
            }
            System.Collections.ArrayList tmpdeg_ary = new System.Collections.ArrayList();
            System.Collections.ArrayList r_ary = new System.Collections.ArrayList();

            for (int i = 0; i < len; i++)
            {

                if (i == 40)
                {
                    WorldSingleton.debug("test");
                }

                CarStatusRmc rmc = (CarStatusRmc)m_ary.atProgRmc(i);
                m_times.Add(rmc.getTime());

                if (i < m_ofs || i >= len - m_ofs)
                {
                    m_vals.Add(0.0);
                    r_ary.Add(0.0);
                    tmpdeg_ary.Add(0.0);
                    continue;
                }

                {

                    Double deg = 0;
                    double spdrmc = 0;
                    double rrrmc = 0;

                    double tmpdegrmc = 0;
                    preYG = getYG(preSpd, preYG, i, rmc, m_ary, out spdrmc, out rrrmc, out tmpdegrmc);
                    double deg2 = 0;

                    double spdaltrmc = 0;
                    double rraltrmc = 0;
                    double tmpdegaltrmc = 0;
                    if (m_ary.isEnableAltCarStatusAry())
                    {
                        CarStatusArray csaryalt = m_ary.getAltCarStatusAry();
                        CarStatusRmc rmcalt = (CarStatusRmc)csaryalt.atProgRmc(i);
                        preYGalt = getYG(preAltSpd, preYGalt, i, rmcalt, csaryalt, out spdaltrmc, out rraltrmc, out tmpdegaltrmc);


                        deg = (double)rmc.getSpdKmh() - (double)rmcalt.getSpdKmh();
                        deg = deg * 1000 / 3600;
                        deg = (2 * Math.PI * spd) / deg;
                        deg = 1 / ((deg + 0.0000000001) / (2 * Math.PI));
                    }
                    else
                    {
                        preYGalt = getYG(preAltSpd, preYGalt, i, rmc, m_ary, out spdaltrmc, out rraltrmc, out tmpdegaltrmc);
                    }

                    //屈曲部の立ち上がりを計算する
                    double yg1 = tmpdegrmc * ((2 * Math.PI) / 360.0) * (5) / 2;
                    double yg2 = tmpdegaltrmc * ((2 * Math.PI) / 360.0) * (5) / 2;
                    double yg = (yg1 + yg2) / 2.0;

                    deg = deg * (360.0 / (2 * Math.PI));
                    if (r_ary.Count > 0)
                    {
                        if ((deg > 0 && (double)r_ary[r_ary.Count - 1] <= 0)
                            || (deg <= 0 && (double)r_ary[r_ary.Count - 1] > 0
                                || (((rrrmc < 0.1 && rrrmc > -0.1))
                                ))

                            )
                        {
                            double dix = 0;//分子
                            double dit = 0;//分母
                            double p = 1;
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                dix += (double)tmpdeg_ary[i2];
                                dit += (double)r_ary[i2];
                            }
                            // p is the summed heading rate over the summed rotation rate for the
                            // segment, and a ratio beyond ±2 is replaced by ±1. Example: sums 30
                            // and 20 give 1.5, which is kept, while 100 and 20 give 5, which is
                            // replaced by 1.
                            p = dix / (dit + 0.00000001);
                            if (p > 2.0)
                                p = 1;
                            if (p < -2.0)
                                p = -1;
                            if (p < 0)
                                p *= 1.0;
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                m_vals[i2] = p * (double)r_ary[i2];
                            }


                            // Integrates the difference at 0.2 s per sample and restarts at 0
                            // whenever the running sum takes the sign opposite to a nonzero scaled
                            // rate. As a result, each stored value never has the opposite sign to
                            // that sample's rate.
                            double sum = 0;
                            for (int i2 = preAry; i2 < r_ary.Count; i2++)
                            {
                                sum += ((double)m_vals[i2] - (double)tmpdeg_ary[i2]) * 0.2;
                                if ((double)m_vals[i2] > 0 && sum < 0)
                                    sum = 0;
                                if ((double)m_vals[i2] < 0 && sum > 0)
                                    sum = 0;
                                m_vals[i2] = sum;
                            }
                            preAry = i;
                            deg2 = 1;
                        }
                    }
                    m_vals.Add(deg2);
                    deg2 = 0;


                    r_ary.Add(deg);
                    tmpdeg_ary.Add(yg * (360 / (2 * Math.PI)));

                    preSpd = spdrmc;
                    preAltSpd = spdaltrmc;

                    preRmc = rmc;
                }

            }
        }

        /// <summary>
        /// Alternative construction where each interior sample's value is the horizontal distance
        /// between the primary and alternate fixes; it is 0 when no alternate array is enabled.
        /// </summary>
        public void setCarStatusArray_backup(CarStatusArray ary)
        {
            base.setCarStatusArray(ary);

            m_times = new System.Collections.ArrayList();
            m_vals = new System.Collections.ArrayList();

            System.Collections.ArrayList h_ary = new System.Collections.ArrayList();

            int len = m_ary.getLength();
            m_times.Capacity = len;
            m_vals.Capacity = len;

            for (int i = 0; i < len; i++)
            {
                CarStatusRmc rmc = (CarStatusRmc)m_ary.atProgRmc(i);
                m_times.Add(rmc.getTime());
                if (i < m_ofs || i >= len - m_ofs)
                {
                    m_vals.Add(0.0);
                    h_ary.Add(0.0);
                    continue;
                }
                CarStatusArray csaryalt = m_ary.getAltCarStatusAry();

                CarStatusRmc rmc1 = rmc;
                CarStatusRmc rmc2 = rmc;

                if (i < len + 1)
                {
                    rmc2 = ((CarStatusRmc)m_ary.atProgRmc(i + 1));
                }
                else if (i > 1)
                {
                    rmc2 = ((CarStatusRmc)m_ary.atProgRmc(i - 1));
                }
                double a = 0;
                double a1;
                double a2;
                if (m_ary.isEnableAltCarStatusAry())
                {

                    rmc1 = (CarStatusRmc)csaryalt.atProgRmc(i);
                    // a1 spans only the longitude difference, with both ends at the primary
                    // latitude, and a2 spans only the latitude difference; the square root below
                    // combines them as sqrt(a1² + a2²).
                    a1 = WorldSingleton.getLineLength128(rmc.getLongtitude128(), rmc.getLatitude128(), rmc1.getLongtitude128(), rmc.getLatitude128());
                    a2 = WorldSingleton.getLineLength128(rmc.getLongtitude128(), rmc.getLatitude128(), rmc.getLongtitude128(), rmc1.getLatitude128());
                    a = Math.Atan(a2 / (a1 + 0.00000001));
                    a *= 360.0 / (2.0 * Math.PI);
                    a = Math.Sqrt(a2 * a2 + a1 * a1);
                }
                double azimuth = 0;
                if (rmc2 != null)
                {
                    double b1 = WorldSingleton.getLineLength128(rmc.getLongtitude128(), rmc.getLatitude128(), rmc2.getLongtitude128(), rmc.getLatitude128());
                    double b2 = WorldSingleton.getLineLength128(rmc.getLongtitude128(), rmc.getLatitude128(), rmc.getLongtitude128(), rmc2.getLatitude128());
                    azimuth = Math.Atan(b2 / b1);
                    azimuth = azimuth * 360.0 / (2.0 * Math.PI);

                    if (rmc.getLongtitude128() < rmc2.getLongtitude128())
                    {
                        if (rmc.getLatitude128() < rmc2.getLatitude128())
                        {
                            azimuth = 90 - azimuth;
                        }
                        else
                        {
                            azimuth = 90 + azimuth;
                        }
                    }
                    else
                    {
                        if (rmc.getLatitude128() < rmc2.getLatitude128())
                        {

                            azimuth = 270 + azimuth;
                        }
                        else
                        {
                            azimuth = 270 - azimuth;
                        }
                    }
                }

                m_vals.Add(a);
            }
        }



        /// <summary>
        /// Works on one status array at sample i, which needs fixes two and m_ofs samples away on
        /// both sides plus i+1. It returns the filtered radius so the caller can pass it back as
        /// preRR on the next call.
        /// </summary>
        protected double getYG(double preSpd, double preRR, int i, CarStatusRmc rmc, CarStatusArray csary, out double spd, out double r, out double tmpdeg)
        {

            spd = rmc.getSpdKmh() * (1000.0 / 3600.0);
            r = 0;


            double a, b, c, d;
            CarStatusRmc rmc0 = ((CarStatusRmc)csary.atProgRmc(i - m_ofs));
            CarStatusRmc rmc2 = ((CarStatusRmc)csary.atProgRmc(i + m_ofs));

            //三角形の公式
            a = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
            b = WorldSingleton.getLineLength128(rmc2.getLongtitude128(), rmc2.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
            c = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());
            // d is four times the triangle's area by Heron's formula, so a·b·c/d below is the
            // radius of the circle through the three fixes; collinear fixes give d = 0.
            d = Math.Sqrt(Math.Abs((a + b + c) * (b + c - a) * (a - b + c) * (a + b - c)));
            
            double laddr = 0;
            CarStatusRmc rmc00 = ((CarStatusRmc)csary.atProgRmc(i));
            CarStatusRmc rmc02 = ((CarStatusRmc)csary.atProgRmc(i + 1));

            // Speed is the distance from fix i to i+1 divided by 0.2, the sample interval assumed
            // here, and it replaces the km/h value converted above.
            laddr += WorldSingleton.getLineLength128(rmc00.getLongtitude128(), rmc00.getLatitude128(), rmc02.getLongtitude128(), rmc02.getLatitude128());
            double hz = 0.2;
            double sps = laddr / hz;

            spd = sps;

            //半径
            if (d == 0)
                r = 0;
            else
                r = a * b * c / d;

            // A zero radius from collinear fixes becomes 100000, so straight driving gives almost
            // no lateral acceleration. The filter then gives the new radius 0.2/0.22 of the
            // weight. Example: r = 50 and preRR = 1 give (10 + 0.02)/0.22 ≈ 45.5.
            if (r == 0)
                r = 100000;
            r = (0.2 * r + (0.02) * preRR) / (0.2 + (0.02));



            // Speed is next filtered with one third of the weight on the new value, and v²/R/9.8
            // gives lateral acceleration in g. Example: a steady 10 m/s on a 50 m radius gives
            // 100/50/9.8 ≈ 0.20.
            preRR = r;

            //スピードRと横向き加速度Yに変換しておく
            spd = (0.2 * spd + m_filter * preSpd) / (m_filter + 0.2);
            //Y = v^2/R/g
            r = spd * spd / r / 9.8;

            //旋回方向
            rmc0 = ((CarStatusRmc)csary.atProgRmc(i - 2));
            // Compares the chord from two samples back to i with the chord from i to two samples
            // ahead. For each chord, a2 is the east-west leg measured at the end latitude; it is
            // made negative when longitude decreases and flipped again when latitude decreases.
            // Asin(a2/a1) then gives that chord's angle in radians.
            rmc2 = ((CarStatusRmc)csary.atProgRmc(i + 0));

            tmpdeg = 0;
            double a1 = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());
            double a2 = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc2.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());

            if (rmc0.getLongtitude128() > rmc2.getLongtitude128())
                a2 *= -1;
            if (rmc0.getLatitude128() > rmc2.getLatitude128())
                a2 *= -1;
            // The end of the first chord becomes the start of the second, so both chords share fix
            // i.
            rmc0 = rmc2;

            rmc2 = ((CarStatusRmc)csary.atProgRmc(i + 2));

            double d0 = Math.Asin(a2 / a1);


            double b1 = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc0.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());
            double b2 = WorldSingleton.getLineLength128(rmc0.getLongtitude128(), rmc2.getLatitude128(), rmc2.getLongtitude128(), rmc2.getLatitude128());

            if (rmc0.getLongtitude128() > rmc2.getLongtitude128())
                b2 *= -1;
            if (rmc0.getLatitude128() > rmc2.getLatitude128())
                b2 *= -1;

            double d2 = Math.Asin(b2 / b1);

            double deg = 360 * ((d2 - d0) / (2 * Math.PI));//方向を求める

            tmpdeg = deg;//方向を求める

            // Asin angles lie within ±90 degrees, so their difference lies within ±180, and values
            // beyond ±100 are shifted by 180. Example: -170 becomes 10, and 150 becomes -30.
            if (tmpdeg < -100)
                tmpdeg = tmpdeg + 180;
            if (tmpdeg > 100)
                tmpdeg = tmpdeg - 180;


            // Written as !(>= 0) so that a NaN heading change, such as one from Asin of 0/0, also
            // makes the lateral value negative.
            if (!(tmpdeg >= 0))
                r = (-1.0) * Math.Abs(r);


            // The signed value is clamped to ±2 g and then filtered against preR. With m_filter at
            // 0.4, 0.5·m_filter equals the new-sample weight 0.2, so the two are averaged, and the
            // result is kept in preR.
            if (r > 2.0)
                r = 2.0;
            if (r < -2.0)
                r = -2;

            r = (0.2 * r + (0.5 * m_filter) * preR) / ((0.5 * m_filter) + 0.2);
            preR = r;
            return preRR;
        }
        /// <summary>
        /// Prefixes the base name with "[m]".
        /// </summary>
        public override String getName()
        {
            return "[m]" + base.getName();
        }

    }
}
