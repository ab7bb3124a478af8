/*
 * Turns one GPS RMC fix into fixed-point fields and moves it between two forms: an NMEA sentence,
 * parsed by the string constructor or rebuilt by toAsRmcString, and a 28-byte record. Records are
 * read from AsGpsComposit.RecordFile when that is set, and otherwise from AsGpsComposit.m_bytes.
 * Parsing fills in position, speed, course and a time of day moved forward nine hours.
 * gps_convYYMMDDlong then reorders the date and builds mMillis from date and time together, so it
 * must run after m_timex10 and m_dayShift are set. getIntermidiate makes a new fix between two
 * others by linear interpolation, using the static converters between hhmmss and seconds since
 * midnight.
 */
using System;
using System.Runtime.CompilerServices;

namespace jp.mivalia.qualator.gpsutils
{
    public class AsGpsRmcLeaf : AsGpsCommonLeaf
    {
        /// <summary>
        /// Time of day as hhmmss times ten, so 10:30:15.5 is 1030155. The parser stores it nine
        /// hours later than the time in the sentence.
        /// </summary>
        public int m_timex10;
        /// <summary>
        /// Longitude in units of 1/128 arc second (degrees times 460800), negative for west;
        /// m_LatY128 uses the same units, negative for south.
        /// </summary>
        public int m_LonX128;
        public int m_LatY128;
        /// <summary>
        /// Read as ddmmyy from the sentence, then rewritten as yymmdd by gps_convYYMMDDlong. Loaded
        /// records keep whatever value was stored.
        /// </summary>
        public long m_date;
        /// <summary>
        /// Zero after construction from a sentence or record. This code only copies them and
        /// interpolates them.
        /// </summary>
        public float mGy;
        public float mGx;
        /// <summary>
        /// -1 until a record is loaded, so the first loadFromRandomAccessFile call never takes the
        /// early return.
        /// </summary>
        private int m_index;
        /// <summary>
        /// Milliseconds since the epoch from java.util.Calendar, or the stored value when loaded
        /// from a record.
        /// </summary>
        public long mMillis;
        /// <summary>
        /// Speed in km/h times ten, truncated.
        /// </summary>
        public short m_SpdKmhx10;
        public short m_DirectionDeg;
        /// <summary>
        /// 1 when adding nine hours to the parsed time passed midnight, which tells
        /// gps_convYYMMDDlong to move the date forward one day.
        /// </summary>
        public int m_dayShift;

        public virtual int getIndex()
        {
            return m_index;
        }
        
        public virtual int getTimeX10()
        {
            return m_timex10;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AsGpsRmcLeaf getIntermidiate(double hhmmss_ms, AsGpsRmcLeaf a, AsGpsRmcLeaf b)
        {
            // The fix with the smaller time of day becomes start and the other becomes end, so the
            // caller may pass them in either order.
            AsGpsRmcLeaf start = a;
            AsGpsRmcLeaf end = b;
            if (a.getTimeX10() > b.getTimeX10())
            {
                start = b;
                end = a;
            }
            // Both bounds are compared in hhmmss form, because timex10 divided by ten has the same
            // layout as hhmmss_ms. A target outside [start, end] gives null, so nothing is
            // extrapolated.
            if (start.getTimeX10() / 10d > hhmmss_ms)
            {
                return null;
            }
            if (end.getTimeX10() / 10d < hhmmss_ms)
            {
                return null;
            }
            double startSec = convTimex10ToAbsSec(start.getTimeX10());
            double targetSec = convHHMMSS_msToAbsSec(hhmmss_ms);
            double offsetSec = targetSec - startSec;
            // The span comes from the stored millis, while offsetSec comes from the time of
            // day. A span of zero or less gives null, which also prevents dividing by zero.
            double SecDiff = (end.getGpsMillis() - start.getGpsMillis()) / 1000d;
            if (SecDiff <= 0.0)
            {
                return null;
            }
            // ratio is the fraction of the way from start to end. For example, start at 10:00:00.0,
            // end at 10:00:10.0 and a target of 100005.0 give offsetSec = 5 and ratio = 0.5.
            double ratio = offsetSec / SecDiff;
            long diffLonX128 = end.m_LonX128 - start.m_LonX128;
            long diffLatY128 = end.m_LatY128 - start.m_LatY128;
            // The copy keeps start's date, direction, day shift and index. Only position, time,
            // speed, mGx, mGy and millis are moved along.
            AsGpsRmcLeaf result = new AsGpsRmcLeaf(start);
            // The product is truncated toward zero before it is added, so the result can fall
            // short by less than one unit (1/128 arc second).
            result.m_LonX128 = (int)(result.m_LonX128 + (long)(ratio * diffLonX128));
            result.m_LatY128 = (int)(result.m_LatY128 + (long)(ratio * diffLatY128));
            // The target time in tenths since midnight, written back as hhmmss times ten.
            int t = (int)Math.Round(targetSec * 10d);
            // For example, targetSec 37815.5 gives t = 378155. Ten hours give 1000000, 30 minutes
            // give 30000 and 155 tenths remain, so m_timex10 = 1030155.
            result.m_timex10 = t / 36000 * 100000 + t / 600 % 60 * 1000 + t % 600;
            result.m_SpdKmhx10 = (short)(int)(result.m_SpdKmhx10 + (end.m_SpdKmhx10 - start.m_SpdKmhx10) * ratio);
            result.mGx = (float)(result.mGx + (end.mGx - start.mGx) * ratio);
            result.mGy = (float)(result.mGy + (end.mGy - start.mGy) * ratio);
            // Millis advance by the time-of-day offset from start, so they stay on start's
            // calendar day.
            result.mMillis = (long)(result.mMillis + 1000d * offsetSec);
            return result;
        }
        public virtual int getLonX128()
        {
            return m_LonX128;
        }
        
        public virtual int getLatY128()
        {
            return m_LatY128;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double convHHMMSS_msToAbsSec(double hhmmss_ms)
        {
            // The int cast applies before the division, so the hour comes from integer division.
            // For example, 103015.5 gives hour 10, minute 30 and second 15.5, which is 37815.5
            // seconds.
            int hour = (int) hhmmss_ms / 10000;
            int minute = (int) (hhmmss_ms - (hour * 10000)) / 100;
            double second = hhmmss_ms - hour * 10000 - minute * 100;
            return hour * 3600d + minute * 60d + second;
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double convTimex10ToAbsSec(int timex10)
        {
            // For example, 1030155 gives hour 10, minute 30 and 155 tenths (15.5 seconds), which
            // is 37815.5.
            int hour = timex10 / 100000;
            int minute = (timex10 - hour * 100000) / 1000;
            double second = (timex10 - hour * 100000 - minute * 1000) / 10d;
            return hour * 3600d + minute * 60d + second;
        }
        
        /// <summary>
        /// Writes the first 16 bytes of a record (time, longitude, latitude, speed, direction) from
        /// the current fields, using build4 and build2 from the base class. Date and millis are
        /// left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public virtual void ToDp3BinaryByMemberVals(java.io.DataOutputStream bw)
        {
            int timex10 = 0;
            // The mask keeps the low 22 bits, which can hold values up to 4194303. The largest
            // time of day, 2359599, fits.
            timex10 += m_timex10 & 0x3fffff;
            int lonX128 = m_LonX128;
            int latY128 = m_LatY128;
            int spdKmhx10 = m_SpdKmhx10;
            int directionDeg = m_DirectionDeg;
            build4(bw, timex10);
            build4(bw, lonX128);
            build4(bw, latY128);
            build2(bw, (short) spdKmhx10);
            build2(bw, (short) directionDeg);
        }
        
        /// <summary>
        /// Fields start at zero and m_index at -1. If the parity check fails, or an exception is
        /// thrown while parsing, every field not yet assigned keeps that default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AsGpsRmcLeaf(string nmeaMsg)
        {
            m_index = -1;
            mMillis = 0;
            m_LonX128 = 0;
            m_LatY128 = 0;
            m_SpdKmhx10 = (short) 0;
            m_DirectionDeg = (short) 0;
            m_date = 0;
            m_timex10 = 0;
            m_dayShift = 0;
            mGx = 0.0f;
            mGy = 0.0f;
            try
            {
                // After split, fields of m_GpsSplit are read by position: 1 is time, 3 and 4 are
                // latitude and hemisphere, 5 and 6 are longitude and hemisphere, 7 is speed, 8 is
                // course and 9 is date.
                split(nmeaMsg);
                if (isParityOk(nmeaMsg))
                {
                    // 460800 is 3600 * 128, so one unit is 1/128 of an arc second. Adding 0.5
                    // rounds to the nearest unit. Field 5 is longitude and field 3 is latitude;
                    // W and S make them negative.
                    m_LonX128 = (int)(0.5 + 460800d * convGpsTxtToKmlDeg((string)m_GpsSplit.get(5)));
                    m_LatY128 = (int)(0.5 + 460800d * convGpsTxtToKmlDeg((string)m_GpsSplit.get(3)));
                    if ("W".Equals(m_GpsSplit.get(6)))
                        m_LonX128 = -m_LonX128;
                    if ("S".Equals(m_GpsSplit.get(4)))
                        m_LatY128 = -m_LatY128;
                    // Field 7 is speed in knots, and 1.852 converts it to km/h. The result is
                    // stored times ten and truncated. For example, 10.0 knots gives 185. An empty
                    // speed or course, as sent while standing, reads as 0.
                    m_SpdKmhx10 = (short) (int) (java.lang.Double.parseDouble("0" + (string)m_GpsSplit.get(7)) * 1.852 * 10d);
                    m_DirectionDeg = (short) (int) java.lang.Double.parseDouble("0" + (string)m_GpsSplit.get(8));
                    m_date = java.lang.Integer.parseInt((string)m_GpsSplit.get(9));
                    
                    double f = java.lang.Double.parseDouble((string)m_GpsSplit.get(1)) * 10d;
                    // Nine hours are 900000 in this form. For example, 183000.0 becomes 1830000,
                    // and adding gives 2730000, which is above 2400000. So 1500000 (15 hours) is
                    // taken off instead, leaving 330000 (03:30:00.0) and setting m_dayShift.
                    if (f + 9 * 100000 > 24 * 1000 * 100)
                    {
                        f = f - 15 * 1000 * 100;
                        m_dayShift = 1;
                    }
                    else
                    {
                        f = f + 9 * 100000;
                        m_dayShift = 0;
                    }
                    m_timex10 = (int) f;
                    
                    // Runs last because it reads m_date, m_dayShift and m_timex10 to build
                    // mMillis.
                    gps_convYYMMDDlong();
                }
            }
            catch (System.Exception)
            {
                return;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual float getSpdKmh()
        {
            // For example, 185 gives 18.5.
            return getSpdKmhX10() / 10f;
        }
        
        public virtual long getGpsMillis()
        {
            return mMillis;
        }
        
        public virtual int getLongtitude128()
        {
            return m_LonX128;
        }
        
        public virtual int getLatitude128()
        {
            return m_LatY128;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public virtual void loadFromRandomAccessFile(int index)
        {
            // Returns at once when this index is already loaded. m_index is set before the read,
            // so a later call with the same index returns early whatever this read did.
            if (m_index == index)
            {
                return;
            }
            m_index = index;
            int timex10 = 0;
            int LonX128 = 0;
            int LatY128 = 0;
            int SpdKmhx10 = 0;
            int DirectionDeg = 0;
            long date = 0;
            long gpsMillis = 0;
            try
            {
                {
                    // Records are 28 bytes in this order: time 4, longitude 4, latitude 4, speed
                    // 2, direction 2, date 4, millis 8. RandomAccessFile reads them big-endian.
                    AsGpsComposit.RecordFile.seek((long)(index * PRV_MIVALIA_SIZE));
                    timex10 = load4Raf();
                    LonX128 = load4Raf();
                    LatY128 = load4Raf();
                    SpdKmhx10 = load2Raf();
                    DirectionDeg = load2Raf();
                    date = load4Raf();
                    gpsMillis = load8Raf();
                }
            }
            catch (java.io.IOException b)
            {
                b.printStackTrace();
            }
            // After an IOException, fields read before it keep their values and the rest become
            // zero.
            m_timex10 = timex10;
            m_LonX128 = LonX128;
            m_LatY128 = LatY128;
            m_SpdKmhx10 = (short) SpdKmhx10;
            m_DirectionDeg = (short) DirectionDeg;
            m_date = date;
            mMillis = gpsMillis;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public virtual void loadFromStaticBytes(int index)
        {
            // RecordFileが割り当て済みの場合は、RandomAccessFileからの読み込みを行う
            if (AsGpsComposit.RecordFile != null)
            {
                loadFromRandomAccessFile(index);
                return;
            }
            // Unlike loadFromRandomAccessFile, this path has no early return for an index already
            // loaded, so it reads every time.
            m_index = index;
            int a = 0;
            // Offsets follow the same 28-byte layout, and a steps from one field to the next.
            int timex10 = load4(index * PRV_MIVALIA_SIZE + a);
            a += 4;
            int LonX128 = load4(index * PRV_MIVALIA_SIZE + a);
            a += 4;
            int LatY128 = load4(index * PRV_MIVALIA_SIZE + a);
            a += 4;
            int SpdKmhx10 = load2(index * PRV_MIVALIA_SIZE + a);
            a += 2;
            int DirectionDeg = load2(index * PRV_MIVALIA_SIZE + a);
            a += 2;
            long date = load4(index * PRV_MIVALIA_SIZE + a);
            a += 4;
            long gpsMillis = load8(index * PRV_MIVALIA_SIZE + a);
            a += 8;
            m_timex10 = timex10;
            m_LonX128 = LonX128;
            m_LatY128 = LatY128;
            m_SpdKmhx10 = (short) SpdKmhx10;
            m_DirectionDeg = (short) DirectionDeg;
            m_date = date;
            mMillis = gpsMillis;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int load4Raf()
        {
            return AsGpsComposit.RecordFile.readInt();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private short load2Raf()
        {
            return AsGpsComposit.RecordFile.readShort();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long load8Raf()
        {
            return AsGpsComposit.RecordFile.readLong();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int load4(int a)
        {
            // Bytes are joined most significant first into eight hex digits. Convert.ToInt32 with
            // base 16 reads a leading digit of 8 or more as a negative two's-complement value, so
            // negative coordinates come back negative.
            return Convert.ToInt32(
            System.String.Format("{0:x2}{1:x2}{2:x2}{3:x2}", (byte) AsGpsComposit.m_bytes[a + 0], (byte) AsGpsComposit.m_bytes[a + 1], (byte) AsGpsComposit.m_bytes[a + 2], (byte) AsGpsComposit.m_bytes[a + 3]), 16);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private short load2(int a)
        {
            // The same big-endian hex joining, for two bytes.
            return Convert.ToInt16(
            System.String.Format("{0:x2}{1:x2}", (byte) AsGpsComposit.m_bytes[a + 0], (byte) AsGpsComposit.m_bytes[a + 1]), 16);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long load8(int a)
        {
            // The same big-endian hex joining, for eight bytes.
            return Convert.ToInt64(
            System.String.Format("{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}", (byte) AsGpsComposit.m_bytes[a + 0], (byte) AsGpsComposit.m_bytes[a + 1], (byte) AsGpsComposit.m_bytes[a + 2], (byte) AsGpsComposit.m_bytes[a + 3], (byte) AsGpsComposit.m_bytes[a + 4], (byte) AsGpsComposit.m_bytes[a + 5], (byte) AsGpsComposit.m_bytes[a + 6], (byte) AsGpsComposit.m_bytes[a + 7]), 16);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double convGpsTxtToKmlDeg(string text)
        {
            // Text is degrees followed by minutes, as ddmm.mmmm. For example, 3539.1234 gives 35
            // degrees plus 39.1234/60, about 35.65206.
            double value = java.lang.Double.parseDouble(text);
            long deg = (long) (value / 100d);
            double min = value - deg * 100d;
            min = min / 60d;
            return deg + min;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual void gps_convYYMMDDlong()
        {
            sbyte[] daysInMon = new sbyte[]{31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
            // m_date still holds ddmmyy here, so long1 is the day, long2 the month and long3 the
            // two-digit year.
            long long1 = (int) (m_date / 10000);
            long long2 = (int) ((m_date - long1 * 10000) / 100);
            long long3 = m_date - long1 * 10000 - long2 * 100;
            
            /* skipping the day */
            if (m_dayShift == 1 && long2 <= daysInMon.Length)
            {
                // With the day shift set the day moves forward, and February gets 29 days when the
                // year divides by four. For example, 310124 gives day 32, which is above 31, so it
                // rolls to month 2, day 1, and m_date becomes 240201.
                long1++;
                int int1 = daysInMon[(int)(long2 - 1)];
                if (long3 % 4 == 0 && long2 == 2)
                {
                    int1++;
                }
                if (int1 < long1)
                {
                    long2++;
                    long1 = 1;

                    if (long2 > 12)
                    {
                        long2 = 1;
                        long3++;
                    }
                }
            }
            
            // From here on the date is in yymmdd order.
            m_date = ((long)long3) * 10000 + long2 * 100 + (int) long1;
            
            // getInstance uses the default time zone, so mMillis depends on it.
            java.util.Calendar cd = java.util.Calendar.getInstance();
            
            // Years below 2000 are two-digit years and are moved into the 2000s.
            if (long3 < 2000)
            {
                long3 += 2000;
            }
            
            // hh, mm and ss are hour, minute and second taken from m_timex10.
            // tsub is the tenths digit in milliseconds.
            int hh = (int) m_timex10 / 100000;
            int mm = m_timex10 - hh * 10000 * 10;
            
            mm = (int) mm / 1000;
            int ss = m_timex10 - (hh * 10000 * 10) - (mm * 100 * 10);
            ss = (int) ss / 10;
            
            // For 1030155, tsub is 5, which becomes 500 milliseconds.
            int tsub = m_timex10 - 10 * (int)((double)m_timex10 / 10d);
            tsub *= 100;
            
            // Calendar months count from zero, hence long2 - 1.
            cd.set((int)long3, (int)long2 - 1, (int)long1, hh, mm, ss);
            cd.set(java.util.Calendar.MILLISECOND, tsub);
            mMillis = cd.getTimeInMillis();
        }
        
        /// <summary>
        /// Bytes per stored record: 4+4+4+2+2+4+8.
        /// </summary>
        private static int PRV_MIVALIA_SIZE = 28;
        
        public virtual short getSpdKmhX10()
        {
            return m_SpdKmhx10;
        }
        
        /// <summary>
        /// Copies every field, including m_SystemTime from the base class, so getIntermidiate can
        /// change the copy without touching start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AsGpsRmcLeaf(AsGpsRmcLeaf rmc)
        {
            m_date = rmc.m_date;
            m_dayShift = rmc.m_dayShift;
            m_DirectionDeg = rmc.m_DirectionDeg;
            m_index = rmc.m_index;
            m_LatY128 = rmc.m_LatY128;
            m_LonX128 = rmc.m_LonX128;
            m_SpdKmhx10 = rmc.m_SpdKmhx10;
            m_SystemTime = rmc.m_SystemTime;
            m_timex10 = rmc.m_timex10;
            mMillis = rmc.mMillis;
            mGx = rmc.mGx;
            mGy = rmc.mGy;
        }
        
        /// <summary>
        /// Loads record index from whichever store is set. m_index starts at -1, so this load is
        /// never skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AsGpsRmcLeaf(int index)
        {
            m_index = -1;
            mMillis = 0;
            m_LonX128 = 0;
            m_LatY128 = 0;
            m_SpdKmhx10 = (short) 0;
            m_DirectionDeg = (short) 0;
            m_date = 0;
            m_timex10 = 0;
            
            m_dayShift = 0;
            
            mGx = 0.0f;
            mGy = 0.0f;
            if (AsGpsComposit.RecordFile != null)
            {
                loadFromRandomAccessFile(index);
            }
            else
            {
                loadFromStaticBytes(index);
            }
        }
        
        /// <summary>
        /// Copies the first 16 stored bytes of record m_index as they are, not the fields. Changes
        /// made to fields after loading are therefore not written; ToDp3BinaryByMemberVals writes
        /// the fields instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public override void ToDp3Binary(java.io.DataOutputStream bw)
        {
            try
            {
                if (AsGpsComposit.RecordFile == null)
                {
                    bw.write(AsGpsComposit.m_bytes, m_index * PRV_MIVALIA_SIZE, 16);
                }
                else
                {
                    AsGpsComposit.RecordFile.seek((long)(m_index * PRV_MIVALIA_SIZE));
                    // Reads byte by byte from the start of the record, which moves the position of
                    // the shared file.
                    for (int i = 0; i < 16; i++)
                    {
                        int ch = AsGpsComposit.RecordFile.readByte();
                        bw.write(ch);
                    }
                }
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
        }
        
        /// <summary>
        /// Writes the same 16 bytes as ToDp3BinaryByMemberVals, then date (4 bytes) and millis (8
        /// bytes), which fills the 28-byte record layout the load methods read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public virtual void ToDp3BinaryAppendDate(java.io.DataOutputStream bw)
        {
            int timex10 = 0;
            timex10 += m_timex10 & 0x3fffff;
            int lonX128 = m_LonX128;
            int latY128 = m_LatY128;
            int spdKmhx10 = m_SpdKmhx10;
            int directionDeg = m_DirectionDeg;
            build4(bw, timex10);
            build4(bw, lonX128);
            build4(bw, latY128);
            build2(bw, (short) spdKmhx10);
            build2(bw, (short) directionDeg);
            int date = (int) m_date;
            build4(bw, date);
            build8(bw, mMillis);
        }

        public virtual short getDirectionDeg()
        {
            return m_DirectionDeg;
        }
        
        public virtual long getDate()
        {
            return m_date;
        }
        
        /// <summary>
        /// Time and date in the sentence come from mMillis read in UTC, not from m_timex10 or
        /// m_date. Position comes from the fixed-point fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string toAsRmcString(AsGpsRmcLeaf rmc)
        {
            long LonX128 = rmc.m_LonX128;
            long LatY128 = rmc.m_LatY128;
            long m_SpdKmhx10 = rmc.m_SpdKmhx10;
            double a = LonX128 / 460800d;
            // 7680 is 128 times 60, so LonX128 / 7680 is total arc minutes. Taking off 60 for each
            // whole degree leaves the minutes; minn is worked out the same way.
            double b = LonX128 / 7680d - 60d * (long)a;
            double degg = LatY128 / 460800d;
            double minn = LatY128 / 7680d - (long)degg * 60d;
            java.util.Calendar calendar = java.util.Calendar.getInstance(java.util.TimeZone.getTimeZone("UTC"));
            calendar.setTimeInMillis(rmc.mMillis);
            string msg = "RMC,";
            // Only tenths of a second are printed, as milliseconds divided by 100.
            msg += java.lang.String.format("%02d%02d%02d.%d,A,", new object[]{java.lang.Integer.valueOf(calendar.get(java.util.Calendar.HOUR_OF_DAY)), java.lang.Integer.valueOf(calendar.get(java.util.Calendar.MINUTE)), java.lang.Integer.valueOf(calendar.get(java.util.Calendar.SECOND)), java.lang.Integer.valueOf(calendar.get(java.util.Calendar.MILLISECOND) / 100)});
            // The minutes field is padded to 13 characters, giving two integer digits, a point and
            // ten decimals. Negative values are printed unsigned, as S and W.
            msg += java.lang.String.format("%d%013.10f," + (LatY128 < 0 ? "S," : "N,"), new object[]{java.lang.Long.valueOf((long)java.lang.Math.abs(degg)), java.lang.Double.valueOf(java.lang.Math.abs(minn))});
            msg += java.lang.String.format("%d%013.10f," + (LonX128 < 0 ? "W," : "E,"), new object[]{java.lang.Long.valueOf((long)java.lang.Math.abs(a)), java.lang.Double.valueOf(java.lang.Math.abs(b))});
            // 0.539956803 is 1/1.852, turning km/h into knots. For example, 185 gives 18.5 km/h
            // and 10.0 knots.
            msg += java.lang.String.format("%.1f,%d,", new object[]{java.lang.Double.valueOf(0.539956803 * m_SpdKmhx10 / 10d), java.lang.Short.valueOf(rmc.m_DirectionDeg)});
            msg += java.lang.String.format("%02d%02d%02d,,,A", new object[]{java.lang.Integer.valueOf(calendar.get(java.util.Calendar.DAY_OF_MONTH)), java.lang.Integer.valueOf(calendar.get(java.util.Calendar.MONTH) + 1), java.lang.Integer.valueOf(calendar.get(java.util.Calendar.YEAR) - 2000)});
            // The checksum covers the text between $ and *.
            return "$" + msg + "*" + GpsMessageManager.GetCheckSum(msg);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double convAbsSecToHHMMSS_ms(double abssec)
        {
            // Inverse of convHHMMSS_msToAbsSec. For example, 37815.5 gives 10, 30 and 15.5, so
            // 103015.5.
            int hour = (int) (abssec / 3600);
            int minute = (int) ((abssec - 3600 * hour) / 60);
            double second = abssec - 3600 * hour - 60 * minute;
            return hour * 10000 + minute * 100 + second;
        }
    }
}
