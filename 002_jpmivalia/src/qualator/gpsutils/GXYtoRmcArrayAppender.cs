/*
 * Derives a longitudinal and a lateral acceleration, in units of g, for each GPS fix in a list and
 * writes them into the fix's mGx and mGy fields. setCarStatusArray stores the list and then runs
 * updateGX and updaetGY over it. updateGX takes speed differences between consecutive fixes.
 * updaetGY calls getYG for each inner fix: it fits a circle through three fixes, turns speed and
 * radius into v²/R, and takes the sign from the change in heading. Exponential smoothing runs
 * through every stage, carried in locals, fields and the GxyOutParam passed to getYG.
 */
namespace jp.mivalia.qualator.gpsutils;

using System;
using IKVM.Runtime;

public class GXYtoRmcArrayAppender : java.lang.Object
{
    public GXYtoRmcArrayAppender()
    {
        m_filter = 0.4;
        m_RLimit = 200.0;
        m_ofs = 2;
        m_preSpd = -1.0;
        m_preTime = -1.0;
        preR = 0.0;
        m_ary = null;
    }

    /// <summary>
    /// The list is expected to hold AsGpsRmcLeaf items and at least one element, because both
    /// passes read element 0.
    /// </summary>
    public virtual void setCarStatusArray(java.util.ArrayList ary)
    {
        m_ary = ary;
        updateGX();
        updaetGY();
    }

    /// <summary>
    /// Writes mGx for every element, in list order. m_preSpd and m_preTime hold the previous fix's
    /// speed and time. While m_preSpd is still -1, no previous fix exists, so the fix gets 0.
    /// </summary>
    protected internal virtual void updateGX()
    {
        var n = m_ary.size();
        var preGx = 0.0;
        var preRmc = (AsGpsRmcLeaf)m_ary.get(0);
        for (var i = 0; i < n; i++)
        {
            var rmc = (AsGpsRmcLeaf)m_ary.get(i);
            var spd = rmc.getSpdKmh();
            var tim = rmc.getGpsMillis() / 1000.0;
            if (m_preSpd == -1.0)
            {
                rmc.mGx = 0.0f;
            }
            else
            {
                var dt = tim - m_preTime;
                // Guards against division by zero when two fixes share a timestamp; 0.2 s is then
                // used as the interval.
                if (tim - m_preTime == 0.0)
                {
                    dt = 0.2;
                }
                // km/h to m/s, then per second, then in g. For example, 36 to 43.2 km/h over 0.2 s
                // is 2 m/s / 0.2 = 10 m/s², which is about 1.02 g.
                var gx = (spd - m_preSpd) / 3.6 / dt;
                gx = gx / 9.8;
                // With m_filter 0.4, the new value weighs 1/3 and the previous one 2/3. From preGx
                // 0, the 1.02 g above becomes about 0.34 g.
                gx = (0.2 * gx + m_filter * preGx) / (m_filter + 0.2);
                preGx = gx;
                rmc.mGx = (float) gx;
            }
            m_preSpd = spd;
            m_preTime = tim;
        }
    }

    protected internal virtual void updaetGY()
    {
        var n = m_ary.size();
        var UnUserd = (AsGpsRmcLeaf)m_ary.get(0);
        var preRr = 0.0;
        var preRRForDeltaT = 1.0;
        var myOut = new GxyOutParam(this);
        for (var i = 0; i < n; i++)
        {
            var rmc = (AsGpsRmcLeaf)m_ary.get(i);
            // The first and last m_ofs fixes have no neighbours at ±m_ofs, so they get 0. The
            // fixed i-2 and i+2 lookups in getYG stay in range only while m_ofs is at least 2.
            if (i < m_ofs || i >= n - m_ofs)
            {
                rmc.mGy = 0.0f;
            }
            else
            {
                myOut.spd = 0.0f;
                myOut.LateralG = 0.0f;
                myOut.tmpdeg = 0.0f;
                preRRForDeltaT = getYG(preRr, preRRForDeltaT, i, rmc, myOut);
                // The sign is flipped before it is stored.
                rmc.mGy = (float) (-1.0 * myOut.LateralG);
                preRr = myOut.spd;
            }
        }
    }

    protected internal virtual double getYG(double preSpd, double preRR, int i, AsGpsRmcLeaf rmc, GxyOutParam @out)
    {
        @out.spd = rmc.getSpdKmh() * (1000.0 / 3600.0);
        @out.LateralG = 0.0f;
        {
            var p1 = (AsGpsRmcLeaf)m_ary.get(i - m_ofs);
            var p2 = (AsGpsRmcLeaf)m_ary.get(i + m_ofs);
            var p12 = FLSingleton.getLineLength128(p1.getLongtitude128(), p1.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
            var p13 = FLSingleton.getLineLength128(p2.getLongtitude128(), p2.getLatitude128(), rmc.getLongtitude128(), rmc.getLatitude128());
            var p23 = FLSingleton.getLineLength128(p1.getLongtitude128(), p1.getLatitude128(), p2.getLongtitude128(), p2.getLatitude128());
            // Heron's product under the root gives 4 × the triangle's area. For sides 3, 4, 5:
            // sqrt(12·6·4·2) = 24.
            var r = java.lang.Math.sqrt(java.lang.Math.abs((p12 + p13 + p23) * (p13 + p23 - p12) * (p12 - p13 + p23) * (p12 + p13 - p23)));
            var sumDistance = 0.0;
            var myRmcI = (AsGpsRmcLeaf)m_ary.get(i);
            var myRmcII = (AsGpsRmcLeaf)m_ary.get(i + 1);
            sumDistance += FLSingleton.getLineLength128(myRmcI.getLongtitude128(), myRmcI.getLatitude128(), myRmcII.getLongtitude128(), myRmcII.getLatitude128());
            var deltaT = 0.2;
            // The speed is overwritten with the distance to the next fix over a fixed 0.2 s.
            var spdTmp = sumDistance / deltaT;
            @out.spd = spdTmp;
            if (r == 0)
            {
                @out.LateralG = 0.0f;
            }
            else
            {
                // Circumradius abc / (4·area). For 3, 4, 5 this is 60 / 24 = 2.5.
                @out.LateralG = p12 * p13 * p23 / r;
            }
            if (@out.LateralG == 0)
            {
                // Collinear fixes give r = 0. A radius of 100000 m then stands in for an almost
                // straight path, which gives near-zero lateral g.
                @out.LateralG = 100000.0;
            }
            @out.LateralG = (0.2 * @out.LateralG + 0.02 * preRR) / 0.22;
            preRR = @out.LateralG;
            @out.spd = (0.2 * @out.spd + m_filter * preSpd) / (m_filter + 0.2);
            // v² / R in m/s², divided by 9.8 to give g.
            @out.LateralG = @out.spd * @out.spd / @out.LateralG / 9.8;
            var p20 = (AsGpsRmcLeaf)m_ary.get(i - 2);
            var p22 = (AsGpsRmcLeaf)m_ary.get(i + 0);
            @out.tmpdeg = 0.0f;
            var r20 = FLSingleton.getLineLength128(p20.getLongtitude128(), p20.getLatitude128(), p22.getLongtitude128(), p22.getLatitude128());
            // Uses p22's latitude at both ends, so this measures only the east–west distance.
            var dx20 = FLSingleton.getLineLength128(p20.getLongtitude128(), p22.getLatitude128(), p22.getLongtitude128(), p22.getLatitude128());
            if (p20.getLongtitude128() > p22.getLongtitude128())
            {
                dx20 = dx20 * -1.0;
            }
            if (p20.getLatitude128() > p22.getLatitude128())
            {
                dx20 = dx20 * -1.0;
            }
            p20 = p22;
            p22 = (AsGpsRmcLeaf)m_ary.get(i + 2);
            var angle20 = java.lang.Math.asin(dx20 / r20);
            var r22 = FLSingleton.getLineLength128(p20.getLongtitude128(), p20.getLatitude128(), p22.getLongtitude128(), p22.getLatitude128());
            var dx22 = FLSingleton.getLineLength128(p20.getLongtitude128(), p22.getLatitude128(), p22.getLongtitude128(), p22.getLatitude128());
            if (p20.getLongtitude128() > p22.getLongtitude128())
            {
                dx22 = dx22 * -1.0;
            }
            if (p20.getLatitude128() > p22.getLatitude128())
            {
                dx22 = dx22 * -1.0;
            }
            var angle22 = java.lang.Math.asin(dx22 / r22);
            // Heading change in degrees. Values beyond ±100° are folded by 180°.
            @out.tmpdeg = 360.0 * ((angle22 - angle20) / 2 / Math.PI);
            if (@out.tmpdeg < -100.0)
            {
                @out.tmpdeg = @out.tmpdeg + 180.0;
            }
            if (@out.tmpdeg > 100.0)
            {
                @out.tmpdeg = @out.tmpdeg - 180.0;
            }
            // A negative (or NaN) heading change makes the g negative.
            if (!(@out.tmpdeg >= 0.0f))
            {
                @out.LateralG = -1.0 * java.lang.Math.abs(@out.LateralG);
            }
            if (@out.LateralG > 2.0)
            {
                @out.LateralG = 2.0;
            }
            if (@out.LateralG < -2.0)
            {
                @out.LateralG = -2.0;
            }
            // With m_filter 0.4, this is an equal-weight average with the previous result held in
            // preR.
            @out.LateralG = (0.2 * @out.LateralG + 0.5 * m_filter * preR) / (0.5 * m_filter + 0.2);
            preR = @out.LateralG;
        }
        return preRR;
    }

    public sealed class GxyOutParam : java.lang.Object
    {
        internal GXYtoRmcArrayAppender Owner;

        internal GxyOutParam(GXYtoRmcArrayAppender owner)
        {
            Owner = owner;
        }

        internal double spd;
        internal double LateralG;
        internal double tmpdeg;
    }

    protected internal double m_filter;
    protected internal double m_RLimit;
    protected internal int m_ofs;
    private double m_preSpd;
    private double m_preTime;
    /// <summary>
    /// The last lateral g from getYG, kept between calls for smoothing.
    /// </summary>
    private double preR;
    internal java.util.ArrayList m_ary;
}
