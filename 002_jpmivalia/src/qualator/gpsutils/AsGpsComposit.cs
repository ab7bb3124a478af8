/*
 * Turns NMEA RMC sentences into fixed-size binary records kept in a work file, then writes them
 * out as one stream behind a 256-byte header. reserveWorkFile must run first, because
 * parseNMEA0183 filters each fix by speed and RmcArray_add writes it through the static RecordFile
 * at slot m_current_pos - 1. Outside live mode, slow fixes wait in m_zeroOrgRmcAry and reach the
 * file only when a faster fix follows. ToDp3Binary reads the records back in two passes, one for
 * the header's date table and one for the record bodies, then calls dispose to close and delete
 * the work file.
 */
using System;
using System.Linq;
using java.io;

namespace jp.mivalia.qualator.gpsutils
{
    using System.Runtime.CompilerServices;
    using IKVM.Attributes;
    using IKVM.Runtime;



    #region Imports

    using ArrayList = java.util.ArrayList;
    using ByteArrayOutputStream = java.io.ByteArrayOutputStream;
    using DataOutputStream = java.io.DataOutputStream;
    using File = java.io.File;
    using FileNotFoundException = java.io.FileNotFoundException;
    using IOException = java.io.IOException;
    using RandomAccessFile = java.io.RandomAccessFile;
    using ByteBuffer = java.nio.ByteBuffer;
    using Integer = java.lang.Integer;
    using Long = java.lang.Long;

    #endregion

    public class AsGpsComposit : AutoStatus
    {

        /// <summary>
        /// Both statics start null. Every instance shares RecordFile, so opening or disposing it
        /// through one instance affects all of them.
        /// </summary>
        static AsGpsComposit()
        {
            AsGpsComposit.m_bytes = null;
            AsGpsComposit.RecordFile = null;
        }

        public virtual void setLoggerMacAddress(String mac)
        {
            m_LoggerMacAddress = mac;
        }


        /// <exception cref="java.io.FileNotFoundException"></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         160, 76, 167, 144, 159, 7, 161
        })]
        public virtual void reserveWorkFile(String workFilePath)
        {
            // The count is reset to zero so that the next record lands at file offset 0. If the
            // file cannot be opened, the exception is swallowed and RecordFile and m_workFileInfo
            // keep their values from before the call.
            this.m_current_pos = 0;
            try
            {
                AsGpsComposit.RecordFile = new RandomAccessFile(workFilePath, "rw");
                this.m_workFileInfo = new File(workFilePath);
            }
            catch (FileNotFoundException)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         160, 152, 191, 1, 103, 103, 139, 103, 195, 141, 
         107, 109, 129, 173, 96, 103, 167, 247, 61, 242, 
         69, 171, 236, 70, 103, 173
        })]
        public virtual void parseNMEA0183(String msg)
        {
            // Sentences without RMC are dropped. m_rmc_current is updated for every RMC fix,
            // whether or not the filter below records it.
            if (!msg.Contains("RMC"))
                return;
            AsGpsRmcLeaf asGpsRmcLeaf = new AsGpsRmcLeaf(msg);
            this.m_rmc_current = asGpsRmcLeaf;
            // Live mode records every fix and bypasses the speed filter.
            if (this.mIsLiveMode)
            {
                this.RmcArray_add(asGpsRmcLeaf);
                return;
            }
            // Speed is in tenths of km/h, so 20 means 2.0 km/h. A slower fix replaces the whole
            // buffer, so at most one slow fix is held.
            if (asGpsRmcLeaf.m_SpdKmhx10 < 20)
            {
                this.m_zeroOrgRmcAry.clear();
                this.m_zeroOrgRmcAry.add(asGpsRmcLeaf);
                return;
            }
            // Above 2.5 km/h, the buffered fixes are written ahead of this one so the file stays
            // in time order. For example, fixes at 1.5, 2.2 and 3.0 km/h arriving less than a
            // second apart give three records.
            if (asGpsRmcLeaf.m_SpdKmhx10 > 25)
            {
                this.resetIfStopOver1sec(asGpsRmcLeaf);
                for (int index = 0; index < this.m_zeroOrgRmcAry.size(); ++index)
                    this.RmcArray_add((AsGpsRmcLeaf)this.m_zeroOrgRmcAry.get(index));
                this.m_zeroOrgRmcAry.clear();
                this.RmcArray_add(asGpsRmcLeaf);
            }
            else
            {
                // A fix between 2.0 and 2.5 km/h is only held back. It reaches the file only if a
                // fix above 2.5 km/h comes before a slow fix or a time gap clears the buffer.
                this.resetIfStopOver1sec(asGpsRmcLeaf);
                this.m_zeroOrgRmcAry.add(asGpsRmcLeaf);
            }
        }

        /// <summary>
        /// Returns the number of records written to the work file, not the number of fixes parsed.
        /// </summary>
        public virtual int RmcArray_size()
        {
            return this.m_current_pos;
        }

        /// <summary>
        /// Each call builds a new leaf for record index i, so callers get a separate object every
        /// time.
        /// </summary>
        [LineNumberTable((ushort)337)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual AsGpsRmcLeaf RmcArray_get(int i)
        {
            return new AsGpsRmcLeaf(i);
        }

        /// <summary>
        /// Reverses the big-endian bytes that ByteBuffer produces, which gives little-endian order;
        /// for example, 256 comes out as 00 01 00 00.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 167, 103, 103, 104, 107, 107, 107, 139
        })]
        private byte[] flip4(int a)
        {
            byte[] numArray = new byte[4];
            ByteBuffer byteBuffer = ByteBuffer.allocate(4);
            byteBuffer.putInt(a);
            numArray[0] = (byte)byteBuffer.array()[3];
            numArray[1] = (byte)byteBuffer.array()[2];
            numArray[2] = (byte)byteBuffer.array()[1];
            numArray[3] = (byte)byteBuffer.array()[0];
            return numArray;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         160, 89, 170, 106, 127, 1, 193, 139, 108, 135
        })]
        public virtual void dispose()
        {
            // RecordFile is set to null only when close succeeds.
            if (AsGpsComposit.RecordFile != null)
            {
                try
                {
                    AsGpsComposit.RecordFile.close();
                    AsGpsComposit.RecordFile = null;
                }
                catch (IOException)
                {
                }
            }
            // Deleting the work file removes every stored record, so nothing can be read back
            // after this call.
            if (this.m_workFileInfo != null)
            {
                this.m_workFileInfo.delete();
                this.m_workFileInfo = null;
            }
        }

        /// <exception cref="java.io.IOException"></exception>
        [LineNumberTable(new byte[] { 
         160, 106, 142, 96, 96, 102, 135, 167, 102, 102, 
         103, 110, 102, 96, 102, 96, 127, 29, 98, 108, 
         98, 167
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RmcArray_add(AsGpsRmcLeaf a)
        {
            // The count is raised before the write, so record k (counting from 1) goes to offset
            // (k - 1) times the record length L; the third record starts at 2L. This needs every
            // serialized record to have the same length.
            ++this.m_current_pos;
            ByteArrayOutputStream arrayOutputStream = new ByteArrayOutputStream();
            DataOutputStream dataOutputStream = new DataOutputStream(arrayOutputStream);
            a.ToDp3BinaryAppendDate(dataOutputStream);
            try
            {
                dataOutputStream.flush();
                arrayOutputStream.flush();
                byte[] data = arrayOutputStream.toByteArray();
                // Readers seek in the same file, so the record goes to its own slot.
                AsGpsComposit.RecordFile.seek((long)(this.m_current_pos - 1) * data.Length);
                AsGpsComposit.RecordFile.write(data);
                dataOutputStream.close();
                arrayOutputStream.close();
            }
            catch (FileNotFoundException ex)
            {
                ex.printStackTrace();
            }
            catch (IOException ex)
            {
                ex.printStackTrace();
            }
        }

        [LineNumberTable(new byte[] { 
         160, 198, 145, 126, 109, 117, 122, 115, 110, 119, 
         123, 118, 140, 171
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void resetIfStopOver1sec(AsGpsRmcLeaf a)
        {
            // With an empty buffer there is nothing to compare against.
            if (this.m_zeroOrgRmcAry.size() <= 0)
                return;
            AsGpsRmcLeaf asGpsRmcLeaf1 = (AsGpsRmcLeaf)this.m_zeroOrgRmcAry.get(this.m_zeroOrgRmcAry.size() - 1);
            // Splits m_timex10 into the leading hour digits, two minute digits and the last three
            // digits (seconds in tenths), then converts it to tenths since midnight. For example,
            // 1234567 becomes 12*36000 + 34*600 + 567 = 452967.
            int num1 = asGpsRmcLeaf1.m_timex10 / 100000;
            int num2 = (asGpsRmcLeaf1.m_timex10 - num1 * 100000) / 1000;
            int num3 = asGpsRmcLeaf1.m_timex10 - 1000 * (asGpsRmcLeaf1.m_timex10 / 1000);
            int num4 = num1 * 36000 + num2 * 600 + num3;
            int num5 = a.m_timex10 / 100000;
            int num6 = (a.m_timex10 - num5 * 100000) / 1000;
            int num7 = a.m_timex10 - 1000 * (a.m_timex10 / 1000);
            int num8 = num5 * 36000 + num6 * 600 + num7;
            // The buffer is kept only if the new fix is at most 10 tenths (one second) after the
            // newest buffered fix.
            if (num8 <= num4 + 10)
                return;
            this.m_zeroOrgRmcAry.clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 156, 232, 160, 173, 231, 160, 69, 231, 69, 
         103, 103, 235, 160, 67, 103, 235, 158, 197, 107
        })]
        public AsGpsComposit()
        {
            // A new instance holds no records and is not in live mode. No work file is opened
            // here, so reserveWorkFile must be called before any fix is recorded.
            this.m_workFileInfo = null;
            this.mIsLiveMode = false;
            this.m_current_pos = 0;
            this.m_mivalia_current_pos = 0;
            this.m_zeroOrgRmcAry = new java.util.ArrayList();
            this.m_rmc_current = null;
            this.m_LoggerMacAddress = "";
            this.m_LoggerMacAddress = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 180, 96, 98, 102, 102, 104, 103, 147, 114, 
         109, 99, 136, 104, 135, 175, 137, 191, 0, 136, 
         5, 241, 69, 146, 115, 173, 167, 109, 244, 36, 
         243, 99, 99, 128, 119, 115, 115, 127, 2, 136, 
         8, 203, 102, 136, 8, 203, 166, 109, 136, 110, 
         107, 230, 60, 237, 73, 137, 103, 230, 61, 239, 
         70, 119, 113, 180, 104, 99, 137, 135, 137, 123, 
         116, 255, 11, 60, 236, 70, 137, 109, 237, 61, 
         255, 21, 71, 130, 231, 71, 105, 103, 110, 104, 
         136, 104, 135, 175, 137, 191, 1, 136, 122, 127, 
         4, 232, 60, 241, 71, 167, 110, 244, 40, 243, 
         93, 102
        })]
        public override void ToDp3Binary(DataOutputStream bw)
        {
            // The first pass groups consecutive records that share m_timex10. offset counts 16
            // bytes for each record before the current group, and a date change at a group
            // boundary stores that date with its offset. With three records on one date and two on
            // the next, the second date gets offset 48.
            int offset = 0;
            ArrayList dates = new ArrayList();
            ArrayList dateOffsets = new ArrayList();
            AsGpsRmcLeaf previous = this.RmcArray_get(0);
            ArrayList sameTimeIndexes = new ArrayList();
            sameTimeIndexes.add(Integer.valueOf(previous.getIndex()));
            dates.add(Long.valueOf(previous.m_date));
            dateOffsets.add(Integer.valueOf(offset));
            AsGpsRmcLeaf current = null;
            for (int index = 1; index < this.m_current_pos; ++index)
            {
                // This value is exposed through RmcToDp3TaskPos. It climbs to the last index once
                // in each pass.
                this.m_mivalia_current_pos = index;
                if (current == null)
                {
                    current = this.RmcArray_get(index);
                }
                else
                {
                    current.loadFromStaticBytes(index);
                }
                if (sameTimeIndexes.size() > 0 && previous.m_timex10 != current.m_timex10)
                {
                    for (int n = 0; n < sameTimeIndexes.size(); ++n)
                        offset += 16;
                    if (current.m_date != previous.m_date)
                    {
                        dates.add(Long.valueOf(current.m_date));
                        dateOffsets.add(Integer.valueOf(offset));
                    }
                    sameTimeIndexes.clear();
                }
                // previous follows the newest record, so the next time and date checks compare
                // against the record just before.
                previous.loadFromRandomAccessFile(current.getIndex());
                sameTimeIndexes.add(Integer.valueOf(current.getIndex()));
            }
            try
            {
                int written = 0;
                // Header integers go out little-endian through flip4. 256 and 16 * count + 256
                // mark where the record bodies start and end, so 100 records end at 1856.
                bw.write(this.flip4(256));
                written += 4;
                bw.write(this.flip4(0));
                written += 4;
                bw.write(this.flip4(0));
                written += 4;
                bw.write(this.flip4(16 * this.m_current_pos + 256));
                written += 4;
                // Two runs of eight bytes, each byte the value 48 (the ASCII digit zero).
                for (int n = 0; n < 8; ++n)
                    bw.write(48);
                written += 8;
                for (int n = 0; n < 8; ++n)
                    bw.write(48);
                written += 8;
                // At most 13 MAC characters are written, one low byte each. Zero bytes then pad
                // this first block to exactly 128 bytes.
                char[] chars = this.m_LoggerMacAddress.ToCharArray();
                for (int n = 0; n < chars.Length; ++n)
                {
                    if (n > 12)
                        break;
                    bw.write((int)chars[n]);
                    ++written;
                }
                for (int n = written; n < 128; ++n)
                {
                    bw.write(0);
                    ++written;
                }
                bw.write(this.flip4(256));
                written += 4;
                int dataEnd = 256 + 16 * this.m_current_pos;
                bw.write(this.flip4(dataEnd));
                written += 4;
                // Only the 15 newest dates fit; with 18 dates, the first 3 are skipped. Each entry
                // pairs m_date plus 20000000 with 256 plus the offset of that date's first record.
                int dayCount = dates.size();
                int firstDay = 0;
                if (dayCount > 15)
                    firstDay = dayCount - 15;
                for (int day = firstDay; day < dayCount; ++day)
                {
                    int date = 20000000 + (int)((Long)dates.get(day)).longValue();
                    bw.write(this.flip4(date));
                    written += 4;
                    bw.write(this.flip4(256 + ((Integer)dateOffsets.get(day)).intValue()));
                    written += 4;
                }
                // Unused slots are zero pairs, so the header always ends at 128 + 8 + 15 * 8 = 256
                // bytes, which matches the start position written above.
                for (int day = dayCount; day < 15; ++day)
                {
                    bw.writeInt(0);
                    written += 4;
                    bw.writeInt(0);
                    written += 4;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions that map to java.lang.Exception are printed, and the record bodies
                // are still written after them. Any other exception is rethrown.
                java.lang.Exception exception = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (exception == null)
                    throw;
                exception.printStackTrace();
            }
            // The second pass writes the record bodies, grouping equal m_timex10 runs again and
            // closing each group when a later record has a different time.
            AsGpsRmcLeaf groupStart = this.RmcArray_get(0);
            ArrayList groupIndexes = new ArrayList();
            groupIndexes.add(Integer.valueOf(0));
            AsGpsRmcLeaf output = new AsGpsRmcLeaf(0);
            for (int index = 1; index < this.m_current_pos; ++index)
            {
                this.m_mivalia_current_pos = index;
                if (current == null)
                {
                    current = this.RmcArray_get(index);
                }
                else
                {
                    current.loadFromStaticBytes(index);
                }
                if (groupIndexes.size() > 0 && groupStart.m_timex10 != current.m_timex10)
                {
                    for (int n = 0; n < groupIndexes.size(); ++n)
                    {
                        output.loadFromRandomAccessFile(((Integer)groupIndexes.get(n)).intValue());
                        // Records sharing one time are spread across the second in whole tenths. A
                        // group of 3 gets +0, +3 and +6; a group larger than 10 gets no change,
                        // since 10 / size is 0.
                        output.m_timex10 = output.m_timex10 + n * (10 / groupIndexes.size());
                        output.ToDp3Binary(bw);
                    }
                    groupIndexes.clear();
                }
                groupStart.loadFromRandomAccessFile(current.getIndex());
                groupIndexes.add(Integer.valueOf(current.getIndex()));
            }
            // The last time group has no later record to close it, so it is written here.
            for (int n = 0; n < groupIndexes.size(); ++n)
            {
                output.loadFromRandomAccessFile(((Integer)groupIndexes.get(n)).intValue());
                output.m_timex10 = output.m_timex10 + n * (10 / groupIndexes.size());
                output.ToDp3Binary(bw);
            }
            // Once all bodies are written, the work file is closed and deleted.
            this.dispose();
        }

        public virtual int RmcToDp3TaskPos()
        {
            return this.m_mivalia_current_pos;
        }

        public virtual void setIsLiveMode(bool isLive)
        {
            this.mIsLiveMode = isLive;
        }

        public override String ToString()
        {
            return null;
        }

        public static RandomAccessFile RecordFile;
        public static byte[] m_bytes;
        [Signature("Ljava/util/ArrayList<Ljp/mivalia/qualator/gpsutils/AsGpsRmcLeaf;>;")]
        private ArrayList m_zeroOrgRmcAry;
        public File m_workFileInfo;
        internal string m_LoggerMacAddress;
        private bool mIsLiveMode;
        /// <summary>
        /// Number of records in the work file; it also sets the slot for the next write.
        /// </summary>
        private int m_current_pos;
        /// <summary>
        /// Progress index used during ToDp3Binary.
        /// </summary>
        private int m_mivalia_current_pos;
        /// <summary>
        /// The latest parsed RMC fix, set even when the speed filter does not record it.
        /// </summary>
        internal AsGpsRmcLeaf m_rmc_current;
    }
}
