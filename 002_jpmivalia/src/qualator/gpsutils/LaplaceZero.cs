/*
 * Reads a binary GPS track into a list of point records, then shifts those points so the track
 * agrees with reference lines read from a CSV file. For each pair of consecutive points that
 * crosses a reference line, it finds the nearest listed crossing time, interpolates the track
 * position at that time, and takes the offset from a reference point on the line to that position.
 * The offsets are spread over the points between crossings by linear interpolation, and the last
 * offset is carried forward. Calls go in order: the constructor checks the files, then doZero or
 * doZeroCircuit parses the track and edits m_RmcArray in place, then saveCalibratedData writes it
 * out. The calibration steps share preCalibrateIndex and the post offsets as running state.
 */
using IKVM.Runtime;
using java.io;
using java.lang;
using java.nio;
using java.util;
using JavaSystem = java.lang.System;
using Math = System.Math;

namespace jp.mivalia.qualator.gpsutils
{
    /// <summary>
    /// Holds the track (m_RmcArray), the parsed reference lines (pecAry) and the running
    /// calibration state; its methods are meant to run once per instance, in the order constructor,
    /// zeroing pass, save.
    /// </summary>
    public class LaplaceZero : Object
    {

        /// <summary>
        /// One crossing found by doZeroCircuit: the index i of the first point of the crossing pair
        /// in m_RmcArray, the offset measured there, and its own copy of the reference line. The
        /// outer class reads and writes it through the static Read/Write helpers, and
        /// updateDiffHolderByHelperInfo changes the offset in place.
        /// </summary>
        public class DiffHolder : Object
        {
            private int diffLonX128;
            private int diffLatY128;

            internal LaplaceZero owner;
            private Pec pec;
            private int i;


            public DiffHolder(LaplaceZero lz, int i, int diffLonX128, int diffLatY128, Pec pec)
            {
                owner = lz;
                this.pec = null;
                this.i = 0;
                this.diffLonX128 = 0;
                this.diffLatY128 = 0;
                this.i = i;
                this.diffLonX128 = diffLonX128;
                this.diffLatY128 = diffLatY128;
                this.pec = pec;
            }

            public virtual Pec getPec()
            {
                return pec;
            }

            internal static Pec ReadPec(DiffHolder diffHolder)
            {
                return diffHolder.pec;
            }

            internal static int ReadDiffLonX128(DiffHolder diffHolder)
            {
                return diffHolder.diffLonX128;
            }

            internal static int ReadDiffLatY128(DiffHolder diffHolder)
            {
                return diffHolder.diffLatY128;
            }

            internal static int ReadIndex(DiffHolder diffHolder)
            {
                return diffHolder.i;
            }

            internal static void WriteDiffLonX128(DiffHolder diffHolder, int value)
            {
                diffHolder.diffLonX128 = value;
            }

            internal static void WriteDiffLatY128(DiffHolder diffHolder, int value)
            {
                diffHolder.diffLatY128 = value;
            }

            public virtual int getDiffLonX128()
            {
                return diffLonX128;
            }

            public virtual void setDiffLonX128(int diffLonX128)
            {
                this.diffLonX128 = diffLonX128;
            }

            public virtual int getDiffLatY128()
            {
                return diffLatY128;
            }

            public virtual void setDiffLatY128(int diffLatY128)
            {
                this.diffLatY128 = diffLatY128;
            }

            public virtual void setI(int i)
            {
                this.i = i;
            }

            public virtual int getI()
            {
                return i;
            }

            public virtual void setPec(Pec pec)
            {
                this.pec = pec;
            }
        }

        /// <summary>
        /// One reference line from the CSV, built from a row whose first field is not "0", plus the
        /// crossing times from the "0" rows that follow it, stored as hhmmss.sss numbers.
        /// </summary>
        internal sealed class PecCalibrateData : Object
        {
            public Pec pec;
            internal LaplaceZero owner;

            private ArrayList timeAry;

            /// <summary>
            /// Same value that isExistNearCrossTime returns when no stored time is in range.
            /// </summary>
            public const double NOHIT = -1.0;

            public PecCalibrateData(LaplaceZero owner, string line)
            {
                this.owner = owner;
                pec = new Pec(line, true);
                timeAry = new ArrayList();
            }

            /// <summary>
            /// Parses "h:m:s" (seconds may have a fraction), adds 0.6 s, and stores the result as
            /// one number hhmmss.sss; "12:34:56.5" gives 45296.5 + 0.6 = 45297.1 s, stored as
            /// 123457.1. A string with fewer than three colon-separated parts throws.
            /// </summary>
            public void appendTimeWithTimeShift(string time)
            {
                var array = String.instancehelper_split(time, ":");
                var num = Integer.parseInt(array[0]);
                var num2 = Integer.parseInt(array[1]);
                var num3 = Double.parseDouble(array[2]);
                var @double =
                    Double.valueOf(num * 3600.0 + num2 * 60.0 + num3 + 0.6);
                // Wraps past midnight only when strictly above 86400, so exactly 86400.0 stays and
                // yields hour 24.
                if (@double.doubleValue() > 86400.0)
                {
                    @double = Double.valueOf(@double.doubleValue() - 86400.0);
                }

                // Hours and minutes are truncated: 45297.1 / 3600 gives 12; (45297.1 - 43200)
                // truncates to 2097 and 2097 / 60 is integer division giving 34; seconds keep the
                // fraction, 2097.1 - 2040 = 57.1.
                num = ByteCodeHelper.d2i(@double.doubleValue() / 3600.0);
                num2 = ByteCodeHelper.d2i(@double.doubleValue() - 3600.0 * num) / 60;
                num3 = @double.doubleValue() - 3600.0 * num -
                       60.0 * num2;
                var value = Double.valueOf(num * 10000 + num2 * 100 +
                                           num3);
                timeAry.add(value);
            }

            /// <summary>
            /// Returns the stored time closest to time whose distance is below |range|, or -1.0 if
            /// none is. Distances are taken on the hhmmss.sss numbers, so 123459.0 and 123501.0 are
            /// 42 apart here, not 2 seconds.
            /// </summary>
            public double isExistNearCrossTime(Double time, Double range)
            {
                var num = -1.0;
                if (timeAry == null)
                {
                    return num;
                }

                var num2 = Math.Abs(range.doubleValue());
                for (var i = 0; i < timeAry.size(); i++)
                {
                    var num3 = Math.Abs(time.doubleValue() -
                                        ((Double)timeAry.get(i)).doubleValue());
                    // The bound shrinks to each closer hit, and the test is strict, so of two
                    // equally close times the first one stored wins.
                    if (num3 >= num2)
                    {
                        continue;
                    }

                    num2 = num3;
                    num = ((Double)timeAry.get(i)).doubleValue();
                }

                return num;
            }
        }

        /// <summary>
        /// Values of stat: negative values mean a missing file, 2 means the constructor succeeded,
        /// and only 2 lets doZero and doZeroCircuit run.
        /// </summary>
        public const int STAT_ERR_INPUT_FILE_NOT_EXIST = -1;
        public const int STAT_ERR_PEC_FILE_NOT_EXIST = -2;
        public const int STAT_NO_INIT = 0;
        public const int STAT_OK = 1;
        public const int STAT_INIT = 2;
        private string input;
        private string output;
        private string peccsv;
        private int stat;
        private bool isModified;

        /// <summary>
        /// DiffHolder entries added by doZeroCircuit in the order the track is scanned; doZero does
        /// not use it.
        /// </summary>
        private ArrayList diffArray;
        /// <summary>
        /// Index of the last point calibrate reached (its toIndex), or -1 before any calibrate
        /// call; postCalibrate only runs once this is set.
        /// </summary>
        private int preCalibrateIndex;
        /// <summary>
        /// Offsets at the end of the last calibrated segment; postCalibrate adds them to the points
        /// that follow.
        /// </summary>
        private int postDlonX128;
        private int postDlatY128;

        private ArrayList pecAry;
        /// <summary>
        /// Track points as AsGpsRmcLeaf objects, filled by parseDp3File and changed in place by
        /// calibrate and postCalibrate.
        /// </summary>
        private ArrayList m_RmcArray;
        private string fileNameNoExt;
        private string macAddress;



        /// <summary>
        /// Loads the track named by input into a fresh m_RmcArray and records the file name without
        /// its extension, used later in the header that ToDp3Binary writes. An empty string from
        /// readPointAsRmc ends the read. FileNotFoundException and IOException are swallowed, so
        /// m_RmcArray keeps whatever points were read before the failure, possibly none.
        /// </summary>
        private void parseDp3File()
        {
            var file = new File(input);
            var name = file.getName();
            name = String.instancehelper_replaceAll(name, ".mivalia$", "");
            name = String.instancehelper_replaceAll(name, ".MIVALIA$", "");
            fileNameNoExt = name;
            m_RmcArray = new ArrayList();
            try
            {
                var fileInputStream = new FileInputStream(file);
                var dp3BinParser = new Dp3BinParser(fileInputStream);
                dp3BinParser.parseHeader();
                macAddress = dp3BinParser.getMacAddressString();
                var text = dp3BinParser.readPointAsRmc();
                while (text.Length > 0)
                {
                    m_RmcArray.add(new AsGpsRmcLeaf(text));
                    text = dp3BinParser.readPointAsRmc();
                }

                fileInputStream.close();
            }


            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Adds to points fromIndex through toIndex-1 an offset that moves linearly from the from
        /// values to the to values; toIndex itself is left for the next segment or postCalibrate.
        /// Example: fromIndex 10, toIndex 14, lon 0 to 8 gives a step of 2, so points 10 to 13 get
        /// +0, +2, +4, +6. If toIndex is not above fromIndex, nothing changes, and the state is not
        /// updated either.
        /// </summary>
        private void calibrate(int fromIndex, int toIndex, int fromDLonX128, int fromDLatY128, int toDLonX128, int toDLatY128)
        {
            var num = toIndex - fromIndex;
            if (num <= 0)
            {
                return;
            }

            // Step per point, kept as a double so steps smaller than one unit still add up over
            // the segment.
            var num2 = (toDLonX128 - (double)fromDLonX128) / num;
            var num3 = (toDLatY128 - (double)fromDLatY128) / num;
            JavaSystem.@out.println(new StringBuilder("calibrate:").append(fromIndex).append("-").append(toIndex).append("  ").append(
                    fromDLonX128)
                .append(",").append(fromDLatY128).append(" // ").append(toDLonX128).append(",")
                .append(toDLatY128).append(" // ").append(num2).append(",").append(num3)
                .toString());
            // When more than 25 points separate this segment from the previous one, the points
            // just before fromIndex also get the starting offset. Going back, this stops at a
            // point more than 5 time units from fromIndex (measured from fromIndex, not from the
            // point after it), at index preCalibrateIndex+1 (which is itself left alone), or at
            // index 0, which the loop never reaches.
            if (fromIndex - preCalibrateIndex > 25)
            {
                var num4 =
                    (double)AsGpsRmcLeaf.convTimex10ToAbsSec(((AsGpsRmcLeaf)m_RmcArray.get(fromIndex)).getTimeX10());
                for (var num5 = fromIndex - 1; num5 > 0; num5 += -1)
                {
                    if (num5 <= preCalibrateIndex + 1)
                    {
                        break;
                    }

                    var num6 =
                        (double)AsGpsRmcLeaf.convTimex10ToAbsSec(((AsGpsRmcLeaf)m_RmcArray.get(num5)).getTimeX10());
                    if (Math.Abs(num6 - num4) > 5.0)
                    {
                        break;
                    }

                    var asGpsRmcLeaf = (AsGpsRmcLeaf)m_RmcArray.get(num5);
                    asGpsRmcLeaf.m_LonX128 += fromDLonX128;
                    asGpsRmcLeaf.m_LatY128 += fromDLatY128;
                }
            }

            // Each result is truncated toward zero by d2i after adding the interpolated offset.
            for (var j = fromIndex; j < toIndex; j++)
            {
                var asGpsRmcLeaf2 = (AsGpsRmcLeaf)m_RmcArray.get(j);
                asGpsRmcLeaf2.m_LonX128 =
                    ByteCodeHelper.d2i(asGpsRmcLeaf2.m_LonX128 + (fromDLonX128 + num2 * (j - (double)fromIndex)));
                asGpsRmcLeaf2.m_LatY128 =
                    ByteCodeHelper.d2i(asGpsRmcLeaf2.m_LatY128 + (fromDLatY128 + num3 * (j - (double)fromIndex)));
            }

            // Records where this segment ended and its final offsets for the next back-fill test
            // and for postCalibrate.
            preCalibrateIndex = toIndex;
            postDlonX128 = toDLonX128;
            postDlatY128 = toDLatY128;
        }

        /// <summary>
        /// Adds the final offsets to preCalibrateIndex and the points after it. The point at
        /// preCalibrateIndex is included because calibrate stops one point short of toIndex. The
        /// walk ends at the first pair of consecutive points more than 5 time units apart, so
        /// points after such a gap keep their position.
        /// </summary>
        private void postCalibrate()
        {
            var num =
                (double)AsGpsRmcLeaf.convTimex10ToAbsSec(((AsGpsRmcLeaf)m_RmcArray.get(preCalibrateIndex)).getTimeX10()
                );
            for (var i = preCalibrateIndex; i < m_RmcArray.size(); i++)
            {
                var num2 = ((AsGpsRmcLeaf)m_RmcArray.get(i)).getTimeX10();
                var num3 = (double)AsGpsRmcLeaf.convTimex10ToAbsSec(num2);
                if (Math.Abs(num3 - num) > 5.0)
                {
                    break;
                }

                var asGpsRmcLeaf = (AsGpsRmcLeaf)m_RmcArray.get(i);
                asGpsRmcLeaf.m_LonX128 += postDlonX128;
                asGpsRmcLeaf.m_LatY128 += postDlatY128;
                // The reference time moves forward with each point, so the 5-unit limit applies to
                // each step and not to the total span.
                num = num3;
            }
        }

        /// <summary>
        /// Combines two offsets using the direction of holder's reference line. The part of
        /// holder's offset across the line is kept, and the part along the line is taken from
        /// helper. θ is the line's angle from the lon axis, negative for a line falling to the
        /// right; the terms do not change when θ turns by π, so either end may come first. sin²θ,
        /// cos²θ and ½·sin2θ are the terms of the projection onto the unit vector (cosθ, sinθ).
        /// Example: θ = 0 keeps holder's lat offset and helper's lon offset.
        /// </summary>
        private DiffHolder updateDiffHolderByHelperInfo(DiffHolder holder, DiffHolder helper)
        {
            if (helper == null)
            {
                return holder;
            }

            // Angle of the line from its second end to its first end; atan2 handles a vertical
            // line, where the lon difference is zero.
            var num3 = Math.Atan2(
                DiffHolder.ReadPec(holder).mLatY1_128 -
                DiffHolder.ReadPec(holder).mLatY2_128,
                DiffHolder.ReadPec(holder).mLonX1_128 -
                DiffHolder.ReadPec(holder).mLonX2_128);
            var num4 = DiffHolder.ReadDiffLonX128(holder) * Math.Pow(Math.Sin(num3), 2.0) -
                       0.5 * DiffHolder.ReadDiffLatY128(holder) * Math.Sin(2.0 * num3);
            var num5 = DiffHolder.ReadDiffLatY128(holder) * Math.Pow(Math.Cos(num3), 2.0) -
                       0.5 * DiffHolder.ReadDiffLonX128(holder) * Math.Sin(2.0 * num3);
            var num6 = DiffHolder.ReadDiffLonX128(helper) * Math.Pow(Math.Cos(num3), 2.0) +
                       0.5 * DiffHolder.ReadDiffLatY128(helper) * Math.Sin(2.0 * num3);
            var num7 = DiffHolder.ReadDiffLatY128(helper) * Math.Pow(Math.Sin(num3), 2.0) +
                       0.5 * DiffHolder.ReadDiffLonX128(helper) * Math.Sin(2.0 * num3);
            // holder is changed in place and is the same object held in diffArray, so a later
            // neighbour lookup in doZeroCircuit sees the blended values; d2i truncates toward
            // zero, e.g. -3.9 becomes -3.
            DiffHolder.WriteDiffLonX128(holder,
                ByteCodeHelper.d2i(num4 * 1.0 + num6));
            DiffHolder.WriteDiffLatY128(holder,
                ByteCodeHelper.d2i(num5 * 1.0 + num7));
            return holder;
        }

        /// <summary>
        /// Writes points org through dst-1 as one file: a 256-byte header followed by each point's
        /// own record. The offsets in the header count 16 bytes per point. An exception while
        /// writing the header is printed and the points are still written after it.
        /// </summary>
        public virtual void ToDp3Binary(DataOutputStream bw, int org, int dst)
        {
            var array = new ArrayList();
            var array2 = new ArrayList();
            array.add(Long.valueOf(((AsGpsRmcLeaf)m_RmcArray.get(org)).m_date));
            array2.add(Integer.valueOf(0));
            // Collects each date that appears and the index, relative to org, of its first point;
            // the first entry is org's date at index 0.
            var i = org;
            while (i < dst - 1)
            {
                var asGpsRmcLeaf = (AsGpsRmcLeaf)m_RmcArray.get(i);
                var asGpsRmcLeaf2 = (AsGpsRmcLeaf)m_RmcArray.get(i + 1);
                if (asGpsRmcLeaf.m_date != asGpsRmcLeaf2.m_date)
                {
                    array.add(Long.valueOf(asGpsRmcLeaf2.m_date));
                    array2.add(Integer.valueOf(i + 1 - org));
                }

                i++;
            }

            try
            {
                i = 0;
                // Each int in the header goes through flip4, so it is written in little-endian
                // order; the counter i tracks the header length so the name can be padded to 128
                // bytes.
                bw.write(flip4(256));
                i += 4;
                bw.write(flip4(0));
                i += 4;
                bw.write(flip4(0));
                i += 4;
                // Total length is 256 header bytes plus 16 per point; 100 points give 1856.
                bw.write(flip4(16 * (dst - org) + 256));
                i += 4;
                // Two runs of eight bytes, each of value 48.
                for (var j = 0; j < 8; j++)
                {
                    bw.write(48);
                }

                i += 8;
                for (var k = 0; k < 8; k++)
                {
                    bw.write(48);
                }

                i += 8;
                // At most 13 characters (indices 0 to 12) of the name are written, each as the low
                // byte of its char.
                var array3 = fileNameNoExt.ToCharArray();
                for (var l = 0; l < array3.Length; l++)
                {
                    if (l > 12)
                    {
                        break;
                    }

                    bw.write(array3[l]);
                    i++;
                }

                // Pads with zeros up to byte 128; with a 13-character name, i is 45 here and 83
                // zero bytes follow.
                for (var m = i; m < 128; m++)
                {
                    bw.write(0);
                    i++;
                }

                // Bytes 128 to 135: the header length, then the total length again.
                bw.write(flip4(256));
                i += 4;
                var num = 256 + 16 * (dst - org);
                bw.write(flip4(num));
                i += 4;
                var size = array.size();
                var num2 = 0;
                // The table has 15 slots; with more dates, only the last 15 are written.
                if (size > 15)
                {
                    num2 = size - 15;
                }

                // Each slot takes 8 bytes, so 15 slots fill bytes 136 to 255 and the header comes
                // to exactly 256 bytes.
                int n;
                for (n = num2; n < size; n++)
                {
                    // Each entry is the date plus 20000000, then the byte position of its first
                    // point: 256 plus 16 bytes per point before it.
                    var num3 = 20000000 +
                               (int)((Long)array.get(n)).longValue();
                    bw.write(flip4(num3));
                    i += 4;
                    bw.write(flip4(256 +
                                   16 * ((Integer)array2.get(n)).intValue()));
                    i += 4;
                }

                // Unused slots are filled with zeros; writeInt is big-endian, which gives the same
                // bytes for zero.
                n = size;
                while (n < 15)
                {
                    bw.writeInt(0);
                    i += 4;
                    bw.writeInt(0);
                    i += 4;
                    n++;
                }
            }
            catch (Exception e)
            {
                e.printStackTrace();
            }

            i = org;
            while (i < dst)
            {
                ((AsGpsRmcLeaf)m_RmcArray.get(i)).ToDp3BinaryByMemberVals(bw);
                i++;
            }
        }

        /// <summary>
        /// Returns the big-endian bytes of value in reverse order, i.e. its little-endian form; 256
        /// becomes 00 01 00 00.
        /// </summary>
        private byte[] flip4(int value)
        {
            var array = new byte[4];
            var byteBuffer = ByteBuffer.allocate(4);
            byteBuffer.putInt(value);
            array[0] = (byte)byteBuffer.array()[3];
            array[1] = (byte)byteBuffer.array()[2];
            array[2] = (byte)byteBuffer.array()[1];
            array[3] = (byte)byteBuffer.array()[0];
            return array;
        }

        /// <summary>
        /// Sets stat to -1 if the input track is missing (this check comes first), to -2 if the
        /// reference CSV is missing, and otherwise to 2. On failure, input, output and peccsv stay
        /// as empty strings.
        /// </summary>
        public LaplaceZero(string input, string output, string peccsv)
        {
            this.input = "";
            this.output = "";
            this.peccsv = "";
            stat = 0;
            isModified = false;
            diffArray = new ArrayList();
            preCalibrateIndex = -1;
            postDlonX128 = 0;
            postDlatY128 = 0;
            var file = new File(input);
            if (!file.exists())
            {
                stat = -1;
                return;
            }

            file = new File(peccsv);
            if (!file.exists())
            {
                stat = -2;
                return;
            }

            this.input = input;
            this.output = output;
            this.peccsv = peccsv;
            stat = 2;
        }

        /// <summary>
        /// Zeroing mode in which each crossing with a listed time is matched to the line's centre
        /// point. The offsets between consecutive crossings are interpolated by calibrate, and the
        /// last one is carried forward by postCalibrate. isModified is set as soon as a point pair
        /// around a listed time is found.
        /// </summary>
        public virtual void doZero()
        {
            if (stat != 2)
            {
                return;
            }

            parseDp3File();
            var file = new File(peccsv);
            pecAry = new ArrayList();
            PecCalibrateData pecCalibrateData = null;
            try
            {
                var fileReader = new FileReader(file);
                var bufferedReader = new BufferedReader(fileReader);
                // A row whose first field is not "0" starts a new reference line, built from the
                // whole row; a "0" row adds its second field as a time to the current line. "0"
                // rows that come before any line are dropped.
                var text = bufferedReader.readLine();
                while (text != null)
                {
                    var array = String.instancehelper_split(text, ",");
                    if (String.instancehelper_compareTo(array[0], "0") != 0)
                    {
                        if (pecCalibrateData != null)
                        {
                            pecAry.add(pecCalibrateData);
                        }

                        pecCalibrateData = new PecCalibrateData(this, text);
                    }
                    else if (pecCalibrateData != null)
                    {
                        pecCalibrateData.appendTimeWithTimeShift(array[1]);
                    }

                    text = bufferedReader.readLine();
                }

                if (pecCalibrateData != null)
                {
                    pecAry.add(pecCalibrateData);
                }

                bufferedReader.close();
                fileReader.close();
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }

            var num = -1;
            var num2 = 0.0;
            var num3 = 0;
            var num4 = 0;
            // Every consecutive point pair is tested against every reference line, so one pair can
            // yield several crossings.
            for (var i = 0; i < m_RmcArray.size() - 1; i++)
            {
                var asGpsRmcLeaf = (AsGpsRmcLeaf)m_RmcArray.get(i);
                var asGpsRmcLeaf2 =
                    (AsGpsRmcLeaf)m_RmcArray.get(i + 1);
                if (asGpsRmcLeaf == null)
                {
                    continue;
                }

                if (asGpsRmcLeaf2 == null)
                {
                    continue;
                }

                for (var j = 0; j < pecAry.size(); j++)
                {
                    pecCalibrateData = (PecCalibrateData)pecAry.get(j);
                    // A positive result counts as a crossing; zero or negative means none.
                    var crossTime =
                        (double)pecCalibrateData.pec.getCrossTime(asGpsRmcLeaf, asGpsRmcLeaf2);
                    if (!(crossTime > 0.0))
                    {
                        continue;
                    }

                    JavaSystem.@out.println(
                        new StringBuilder(String.valueOf(asGpsRmcLeaf.getTimeX10())
                            ).append("\t")
                            .append(crossTime).append("\t")
                            .append(Pec.getCrossHHMMSSString(
                                crossTime)).toString());
                    // Turns the crossing time in milliseconds into the hhmmss.sss form used by
                    // timeAry: HOUR_OF_DAY, MINUTE and SECOND in the default time zone, plus the
                    // fractional part of crossTime.
                    var instance = Calendar.getInstance();
                    instance.setTimeInMillis(
                        ByteCodeHelper.d2l(crossTime));
                    var @string = String.format("%02d%02d%06.3f", new object[]
                    {
                        Integer.valueOf(instance.get(11)), Integer.valueOf(
                            instance.get(12)), Double.valueOf(
                            instance.get(13) + (crossTime -
                                                ByteCodeHelper.d2l(crossTime)))
                    });

                    var d = Double.valueOf(Double.parseDouble(@string));
                    // Nearest listed time within 2.0 of the computed one, or -1.0; with -1.0 the
                    // backward search below cannot match any point.
                    var num5 = pecCalibrateData.isExistNearCrossTime(d,
                        Double.valueOf(2.0));
                    AsGpsRmcLeaf asGpsRmcLeaf3 = null;
                    AsGpsRmcLeaf asGpsRmcLeaf4 = null;
                    // If the reference time is at or after the computed crossing, the search goes
                    // forward from i. Otherwise it goes backward from i, since a reference time
                    // before the crossing cannot lie after point i+1. Either way it looks for the
                    // pair of points whose times, divided by 10, enclose the reference time. If no
                    // pair is found, both stay null.
                    if (num5 >= d.doubleValue())
                    {
                        for (var k = i; k < m_RmcArray.size() - 1; k++)
                        {
                            asGpsRmcLeaf3 = (AsGpsRmcLeaf)m_RmcArray.get(k);
                            asGpsRmcLeaf4 = (AsGpsRmcLeaf)m_RmcArray.get(k + 1);
                            if (asGpsRmcLeaf4.getTimeX10() / 10.0 >= num5 &&
                                asGpsRmcLeaf3.getTimeX10() / 10.0 <= num5)
                            {
                                break;
                            }

                            asGpsRmcLeaf3 = null;
                            asGpsRmcLeaf4 = null;
                        }
                    }
                    else
                    {
                        for (var num6 = i; num6 > 0; num6 += -1)
                        {
                            asGpsRmcLeaf3 = (AsGpsRmcLeaf)m_RmcArray.get(num6);
                            asGpsRmcLeaf4 = (AsGpsRmcLeaf)m_RmcArray.get(num6 + 1);
                            if (asGpsRmcLeaf4.getTimeX10() / 10.0 >= num5 &&
                                asGpsRmcLeaf3.getTimeX10() / 10.0 <= num5)
                            {
                                break;
                            }

                            asGpsRmcLeaf3 = null;
                            asGpsRmcLeaf4 = null;
                        }
                    }

                    // Prints the computed and matched times; the line is completed below with
                    // either the point pair or an empty line.
                    JavaSystem.@out.print(
                        new StringBuilder().append(d).append("\t")
                            .append(num5)
                            .toString());
                    if (asGpsRmcLeaf4 != null)
                    {
                        isModified = true;
                        JavaSystem.@out.println(
                            new StringBuilder("\t").append(
                                    asGpsRmcLeaf3.getTimeX10())
                                .append(" - ")
                                .append(asGpsRmcLeaf4.getTimeX10()).toString());
                        // Track position interpolated at the matched time between the two
                        // enclosing points; a null result skips this crossing.
                        var intermidiate = AsGpsRmcLeaf.getIntermidiate(
                            num5, asGpsRmcLeaf3, asGpsRmcLeaf4);
                        if (intermidiate != null)
                        {
                            JavaSystem.@out.println(
                                new StringBuilder(
                                        String.valueOf(pecCalibrateData.pec.mLonXC_128))
                                    .append(",")
                                    .append(pecCalibrateData.pec.mLatYC_128)
                                    .toString());
                            JavaSystem.@out.println(
                                new StringBuilder(
                                        String.valueOf(pecCalibrateData.pec.mLonXCross_128))
                                    .append(",")
                                    .append(pecCalibrateData.pec.mLatYCross_128)
                                    .toString());
                            JavaSystem.@out.println(
                                new StringBuilder(String.valueOf(
                                        intermidiate.getLonX128())).append(",")
                                    .append(intermidiate.getLatY128()).toString());
                            // Converted matched time, compared with the previous crossing's value
                            // in the 300 limit below.
                            var num7 =
                                (double)AsGpsRmcLeaf.convHHMMSS_msToAbsSec(num5);
                            // Offset that moves the interpolated position onto the line's centre
                            // point; calibrate adds it to the points.
                            var num8 = (int)(pecCalibrateData.pec.mLonXC_128 -
                                             intermidiate.getLonX128());
                            var num9 =
                                (int)(pecCalibrateData.pec.mLatYC_128 -
                                      intermidiate.getLatY128());
                            // Offsets are interpolated only between crossings less than 300 s
                            // apart. Otherwise, and at the first crossing, this crossing only
                            // becomes the new starting point.
                            if (num != -1 && num7 - num2 < 300.0)
                            {
                                calibrate(num, i, num3, num4, num8, num9);
                            }

                            // Even without a calibrate call, this crossing replaces the previous
                            // one, so a long gap starts a new chain.
                            num2 = num7;
                            num = i;
                            num3 = num8;
                            num4 = num9;
                        }
                    }
                    else
                    {
                        JavaSystem.@out.println("");
                    }
                }
            }

            // Runs only if at least one segment was calibrated.
            if (preCalibrateIndex != -1)
            {
                postCalibrate();
            }
        }

        /// <summary>
        /// Zeroing mode that first records every crossing as a DiffHolder, with its offset measured
        /// to the line's cross point rather than its centre. Then only crossings of lines with
        /// mPecId 1 drive the calibration, each blended with whichever neighbouring crossing is
        /// nearer in time. Unlike doZero, it leaves isModified unchanged.
        /// </summary>
        public virtual void doZeroCircuit()
        {
            if (stat != 2)
            {
                return;
            }

            parseDp3File();
            var file = new File(peccsv);
            pecAry = new ArrayList();
            PecCalibrateData pecCalibrateData = null;
            try
            {
                var fileReader = new FileReader(file);
                var bufferedReader = new BufferedReader(fileReader);
                var text = bufferedReader.readLine();
                while (text != null)
                {
                    var array = String.instancehelper_split(text, ",");
                    if (String.instancehelper_compareTo(array[0], "0") != 0)
                    {
                        if (pecCalibrateData != null)
                        {
                            pecAry.add(pecCalibrateData);
                        }

                        pecCalibrateData = new PecCalibrateData(this, text);
                    }
                    else if (pecCalibrateData != null)
                    {
                        pecCalibrateData.appendTimeWithTimeShift(array[1]);
                    }

                    text = bufferedReader.readLine();
                }

                if (pecCalibrateData != null)
                {
                    pecAry.add(pecCalibrateData);
                }

                bufferedReader.close();
                fileReader.close();
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }

            // Running offsets; the second pass overwrites them at its first used crossing.
            var num = 0;
            var num2 = 0;
            for (var i = 0; i < m_RmcArray.size() - 1; i++)
            {
                var asGpsRmcLeaf = (AsGpsRmcLeaf)m_RmcArray.get(i);
                var asGpsRmcLeaf2 =
                    (AsGpsRmcLeaf)m_RmcArray.get(i + 1);
                if (asGpsRmcLeaf == null)
                {
                    continue;
                }

                if (asGpsRmcLeaf2 == null)
                {
                    continue;
                }

                for (var j = 0; j < pecAry.size(); j++)
                {
                    pecCalibrateData = (PecCalibrateData)pecAry.get(j);
                    var crossTime =
                        (double)pecCalibrateData.pec.getCrossTime(asGpsRmcLeaf, asGpsRmcLeaf2);
                    if (!(crossTime > 0.0))
                    {
                        continue;
                    }

                    JavaSystem.@out.println(
                        new StringBuilder(String.valueOf(asGpsRmcLeaf.getTimeX10())
                            ).append("\t")
                            .append(crossTime).append("\t")
                            .append(Pec.getCrossHHMMSSString(
                                crossTime)).toString());
                    var instance = Calendar.getInstance();
                    instance.setTimeInMillis(
                        ByteCodeHelper.d2l(crossTime));
                    var @string = String.format("%02d%02d%06.3f", new object[]
                    {
                        Integer.valueOf(instance.get(11)), Integer.valueOf(
                            instance.get(12)), Double.valueOf(
                            instance.get(13) + (crossTime -
                                                ByteCodeHelper.d2l(crossTime)))
                    });

                    var d = Double.valueOf(Double.parseDouble(@string));
                    var num3 = pecCalibrateData.isExistNearCrossTime(d,
                        Double.valueOf(2.0));
                    AsGpsRmcLeaf asGpsRmcLeaf3 = null;
                    AsGpsRmcLeaf asGpsRmcLeaf4 = null;
                    if (num3 >= d.doubleValue())
                    {
                        for (var k = i; k < m_RmcArray.size() - 1; k++)
                        {
                            asGpsRmcLeaf3 = (AsGpsRmcLeaf)m_RmcArray.get(k);
                            asGpsRmcLeaf4 = (AsGpsRmcLeaf)m_RmcArray.get(k + 1);
                            if (asGpsRmcLeaf4.getTimeX10() / 10.0 >= num3 &&
                                asGpsRmcLeaf3.getTimeX10() / 10.0 <= num3)
                            {
                                break;
                            }

                            asGpsRmcLeaf3 = null;
                            asGpsRmcLeaf4 = null;
                        }
                    }
                    else
                    {
                        for (var num4 = i; num4 > 0; num4 += -1)
                        {
                            asGpsRmcLeaf3 = (AsGpsRmcLeaf)m_RmcArray.get(num4);
                            asGpsRmcLeaf4 = (AsGpsRmcLeaf)m_RmcArray.get(num4 + 1);
                            if (asGpsRmcLeaf4.getTimeX10() / 10.0 >= num3 &&
                                asGpsRmcLeaf3.getTimeX10() / 10.0 <= num3)
                            {
                                break;
                            }

                            asGpsRmcLeaf3 = null;
                            asGpsRmcLeaf4 = null;
                        }
                    }

                    JavaSystem.@out.print(
                        new StringBuilder().append(d).append("\t")
                            .append(num3)
                            .toString());
                    if (asGpsRmcLeaf4 != null)
                    {
                        JavaSystem.@out.println(
                            new StringBuilder("\t").append(
                                    asGpsRmcLeaf3.getTimeX10())
                                .append(" - ")
                                .append(asGpsRmcLeaf4.getTimeX10()).toString());
                        var intermidiate = AsGpsRmcLeaf.getIntermidiate(
                            num3, asGpsRmcLeaf3, asGpsRmcLeaf4);
                        if (intermidiate != null)
                        {
                            JavaSystem.@out.println(
                                new StringBuilder(
                                        String.valueOf(pecCalibrateData.pec.mLonXC_128))
                                    .append(",")
                                    .append(pecCalibrateData.pec.mLatYC_128)
                                    .toString());
                            JavaSystem.@out.println(
                                new StringBuilder(
                                        String.valueOf(pecCalibrateData.pec.mLonXCross_128))
                                    .append(",")
                                    .append(pecCalibrateData.pec.mLatYCross_128)
                                    .toString());
                            JavaSystem.@out.println(
                                new StringBuilder(String.valueOf(
                                        intermidiate.getLonX128())).append(",")
                                    .append(intermidiate.getLatY128()).toString());
                            var num5 =
                                (double)AsGpsRmcLeaf.convHHMMSS_msToAbsSec(num3);
                            var num6 =
                                (int)(pecCalibrateData.pec.mLonXCross_128 -
                                          intermidiate.getLonX128());
                            var num7 =
                                (int)(pecCalibrateData.pec.mLatYCross_128 -
                                          intermidiate.getLatY128());
                            // Each DiffHolder gets its own copy of the line, so that each crossing
                            // keeps its own line data, such as mCrossTimeMillis, which the second
                            // pass compares.
                            var pec =
                                new Pec(pecCalibrateData.pec);
                            diffArray.add(new DiffHolder(this, i, num6, num7,
                                pec));
                            num = num6;
                            num2 = num7;
                        }
                    }
                    else
                    {
                        JavaSystem.@out.println("");
                    }
                }
            }

            // Index where the next segment starts; -1 until the first crossing used.
            var num8 = -1;
            for (var l = 0; l < diffArray.size(); l++)
            {
                var diffHolder = (DiffHolder)diffArray.get(l);
                // Crossings of other lines are skipped here but can still serve as neighbours,
                // since neighbours are the adjacent entries of diffArray.
                if (diffHolder.getPec().mPecId != 1)
                {
                    continue;
                }

                // A large default, so a missing side never counts as the nearer one.
                var num9 = 86400000.0;
                var num10 = 86400000.0;
                DiffHolder diffHolder2 = null;
                DiffHolder diffHolder3 = null;
                if (l > 0)
                {
                    diffHolder2 = (DiffHolder)diffArray.get(l - 1);
                    num9 = Math.Abs(
                        DiffHolder.ReadPec(diffHolder).mCrossTimeMillis -
                        DiffHolder.ReadPec(diffHolder2).mCrossTimeMillis);
                }

                if (l < diffArray.size() - 1)
                {
                    diffHolder3 = (DiffHolder)diffArray.get(l + 1);
                    num10 = Math.Abs(
                        DiffHolder.ReadPec(diffHolder).mCrossTimeMillis -
                        DiffHolder.ReadPec(diffHolder3).mCrossTimeMillis);
                }

                // The nearer neighbour's offset supplies the part along the line. With equal
                // distances, including a lone entry with both sides missing, no blending happens.
                // Example: 3000 ms to the previous entry and 5000 ms to the next selects the
                // previous one.
                if (num9 < num10)
                {
                    diffHolder =
                        updateDiffHolderByHelperInfo(diffHolder, diffHolder2);
                }

                if (num10 < num9)
                {
                    diffHolder =
                        updateDiffHolderByHelperInfo(diffHolder, diffHolder3);
                }

                // The first crossing used starts the chain at point 0 with its own offset, so
                // points 0 up to its index get that constant offset.
                if (num8 == -1)
                {
                    num8 = 0;
                    num = DiffHolder.ReadDiffLonX128(diffHolder);
                    num2 = DiffHolder.ReadDiffLatY128(diffHolder);
                }

                // Interpolates from the previous used crossing to this one; an index equal to the
                // previous one changes nothing, because calibrate returns early.
                calibrate(num8, DiffHolder.ReadIndex(diffHolder), num,
                    num2, DiffHolder.ReadDiffLonX128(diffHolder),
                    DiffHolder.ReadDiffLatY128(diffHolder));
                num8 = DiffHolder.ReadIndex(diffHolder);
                num = DiffHolder.ReadDiffLonX128(diffHolder);
                num2 = DiffHolder.ReadDiffLatY128(diffHolder);
            }

            if (preCalibrateIndex != -1)
            {
                postCalibrate();
            }
        }

        /// <summary>
        /// Writes the whole track to output, replacing any existing file. IOException is swallowed,
        /// so a failed save is not reported.
        /// </summary>
        public virtual void saveCalibratedData()
        {
            try
            {
                var fileOutputStream = new FileOutputStream(output, false);
                var bw = new DataOutputStream(fileOutputStream);
                ToDp3Binary(bw, 0, m_RmcArray.size());
                bw.close();
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// True after doZero has found a point pair around at least one listed time, whether or not
        /// an offset was then applied.
        /// </summary>
        public virtual bool getIsModified()
        {
            return isModified;
        }

        /// <summary>
        /// One of the STAT_ constants set by the constructor.
        /// </summary>
        public virtual int getStat()
        {
            return stat;
        }
    }
}
