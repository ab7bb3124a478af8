namespace jp.mivalia {
    using java.lang;
    using java.lang.reflect;
    using java.io;
    using java.util;
    public class Dp3BinParser : java.lang.Object
    {
        
        internal java.io.InputStream mIs;
        
        protected internal int m_stat;
        
        public const int ST_ERROR_IOEXCEPTION = -1;
        
        public const int ST_NO_OP = 0;
        
        protected internal string m_error_msg;
        
        public const int BUFF_SIZE = 1024;
        
        protected internal string mMacAddress;
        
        protected internal byte[] mBuffer;
        
        private bool isDpr;

        public virtual void close() {
            if (mIs == null) {
                return ;
            }
            try {
                mIs.close();
                mIs = null;
            }
            catch (java.io.IOException ex) {
                catchIOException(ex);
            }
        }
        
        protected internal long m_eof_address;
        
        protected internal long m_current_pos;
        
        protected internal long m_data_origin;
        
        protected internal Dp3BinParser.DateOffsetMgr mDateMgr;

        protected internal virtual void init() {
            this.m_eof_address = 0L;
            this.m_current_pos = 0L;
            this.m_data_origin = 0L;
            this.m_error_msg = "";
            this.m_stat = 0;
        }

        private void catchIOException(java.io.IOException ex) {
            this.m_error_msg = java.lang.Throwable.instancehelper_toString(((System.Exception)(ex)));
            this.m_stat = -1;
        }

        /// <summary>
        /// The stream only moves forward. A position behind m_current_pos is refused and nothing is
        /// read.
        /// </summary>
        public virtual bool seek(long pos) {
            if (pos < this.m_current_pos) {
                return false;
            }
            return skip((pos - this.m_current_pos));
        }

        public virtual long read4AsIntel() {
            if (mIs == null) {
                return -1L;
            }
            int byte0;
            int byte1;
            int byte2;
            int byte3;
            try {
                byte0 = mIs.read();
                byte1 = mIs.read();
                byte2 = mIs.read();
                byte3 = mIs.read();
            }
            catch (java.io.IOException e) {
                catchIOException(e);
                return -1L;
            }
            // Only the last byte is checked for end of stream. A read cut short in the middle
            // returns -1, and m_current_pos is left unchanged.
            if (byte3 == -1) {
                return -1L;
            }
            this.m_current_pos += 4L;
            // The result is built in an int before it is widened to long, so a value with the top
            // bit of byte3 set comes out negative.
            return (((byte3 << 24) + (byte2 << 16)) + (byte1 << 8)) + byte0;
        }

        public virtual long read4AsMotorola() {
            if (mIs == null) {
                return -1L;
            }
            int byte0;
            int byte1;
            int byte2;
            int byte3;
            try {
                byte0 = mIs.read();
                byte1 = mIs.read();
                byte2 = mIs.read();
                byte3 = mIs.read();
            }
            catch (java.io.IOException e) {
                catchIOException(e);
                return -1L;
            }
            if (byte3 == -1) {
                return -1L;
            }
            this.m_current_pos += 4L;
            return (((byte0 << 24) + (byte1 << 16)) + (byte2 << 8)) + byte3;
        }

        public virtual long read2AsMotorola() {
            if (mIs == null) {
                return -1L;
            }
            int byte0;
            int byte1;
            try {
                byte0 = mIs.read();
                byte1 = mIs.read();
            }
            catch (java.io.IOException e) {
                catchIOException(e);
                return -1L;
            }
            if (byte1 == -1) {
                return -1L;
            }
            this.m_current_pos += 2L;
            return (byte0 << 8) + byte1;
        }

        /// <summary>
        /// The checksum is the XOR of every char code in msg, written as two uppercase hex digits.
        /// An empty msg gives "00".
        /// </summary>
        public static string GetCheckSum(string msg) {
            int sum = 0;
            for (int index = 0; index < java.lang.String.instancehelper_length(msg); index++) {
                int ch = java.lang.String.instancehelper_charAt(msg, index);
                sum = ((ushort)(sum ^ ch));
            }
            return java.lang.String.format("%02X", new object[] {
                        java.lang.Integer.valueOf(sum)});
        }

        /// <summary>
        /// The loop keeps calling until size bytes have been skipped, because InputStream.skip may
        /// skip fewer. If the stream has ended, skip keeps returning 0 and this loop never exits.
        /// </summary>
        public virtual bool skip(long size) {
            int num = 0;
            while (num < size) {
                try {
                    num = ((int)((num + mIs.skip(size - num))));
                }
                catch (java.io.IOException ex) {
                    catchIOException(ex);
                    return false;
                }
            }
            this.m_current_pos += size;
            return true;
        }

        public Dp3BinParser(java.io.InputStream @is) : 
                this(@is, false) {
        }

        public Dp3BinParser(java.io.InputStream @is, bool isDpr) {
            this.mIs = null;
            this.m_stat = 0;
            this.m_error_msg = "";
            this.mMacAddress = "";
            this.mBuffer = null;
            this.isDpr = false;
            this.m_eof_address = 0L;
            this.m_current_pos = 0L;
            this.m_data_origin = 0L;
            this.mDateMgr = null;
            this.close();
            // The stream is attached only after close() and init(). At that point mIs is still
            // null, so close() does nothing here.
            this.init();
            this.mIs = @is;
            this.isDpr = isDpr;
        }

        /// <summary>
        /// In DPR mode there is no header. Data starts at 0, and every point is dated today through
        /// a single table entry at address 0.
        /// </summary>
        public virtual bool parseHeader() {
            int YYYYMMDD;
            if (this.isDpr) {
                this.mMacAddress = "ffffffffffff";
                this.m_data_origin = 0L;
                this.seek(this.m_data_origin);
                this.mDateMgr = new Dp3BinParser.DateOffsetMgr(this);
                java.util.Calendar now = java.util.Calendar.getInstance();
                YYYYMMDD = ((((now.get(1) * 10000)) + (((now.get(2) + 1)) * 100)) + now.get(5));
                this.mDateMgr.appendDateOffset(YYYYMMDD, 0);
                return true;
            }
            // The device address is 12 ASCII characters at offset 32.
            this.seek(32L);
            byte[] buf = new byte[13];
            try {
                // m_current_pos is advanced by 12 even if read() returns fewer bytes. After that,
                // later seeks are counted from that assumed position.
                this.mIs.read(buf, 0, 12);
                buf[12] = ((byte)(0));
                this.m_current_pos += 12L;
                this.mMacAddress = java.lang.String.newhelper(buf, 0, 12);
            }
            catch (java.io.IOException) {
            }
            this.seek(128L);
            this.m_data_origin = this.read4AsIntel();
            // When the stored data start is 0, it is read as the default of 256.
            if (this.m_data_origin == 0L) {
                this.m_data_origin = 256L;
            }
            this.m_eof_address = this.read4AsIntel();
            this.mDateMgr = new Dp3BinParser.DateOffsetMgr(this);
            // The header holds 15 pairs of date and start address directly after the EOF address.
            // Pairs with a date of 0 or below are dropped by appendDateOffset.
            for (int index = 0; index < 15; index++) {
                int yyymmdd = ((int)(this.read4AsIntel()));
                int adr = ((int)(this.read4AsIntel()));
                this.mDateMgr.appendDateOffset(yyymmdd, adr);
            }
            this.seek(this.m_data_origin);
            return true;
        }

        public virtual string getMacAddressString() {
            return this.mMacAddress;
        }

        public virtual string readPoint() {
            long n1 = this.read4AsMotorola();
            long n2 = this.read4AsMotorola();
            long n3 = this.read4AsMotorola();
            long n4 = this.read2AsMotorola();
            long n5 = this.read2AsMotorola();
            if (n5 == -1L) {
                return "";
            }
            return java.lang.String.format("%d,%d,%d,%d,%d", new object[] {
                        java.lang.Long.valueOf(n1),
                        java.lang.Long.valueOf(n2),
                        java.lang.Long.valueOf(n3),
                        java.lang.Long.valueOf(n4),
                        java.lang.Long.valueOf(n5)});
        }

        public virtual string readPointAsRmc() {
            
            long lng = this.read4AsMotorola();
            long lat = this.read4AsMotorola();
            long d_lng = this.read4AsMotorola();
            long spd = this.read2AsMotorola();
            long hdg = this.read2AsMotorola();
            if (hdg == -1L) {
                return "";
            }
            // Each record is 16 bytes: three big-endian 4-byte values, then two big-endian 2-byte
            // values (speed, heading). The second 4-byte value goes into longitude and the third
            // into latitude; the first holds the time of day.
            double longitude_dd = ((double)((lat / 460800.0d)));
            // Minutes are the remainder after whole degrees, with 7680 units per minute (460800 /
            // 60). Example: 16128000 gives 35 degrees and 0.0 minutes.
            double longitude_mm = ((double)((((lat / 7680.0d) - (60.0d * ((long)(longitude_dd)))))));
            double latitude_dd = ((double)((d_lng / 460800.0d)));
            double latitude_mm = ((double)((((d_lng / 7680.0d) - (60.0d * ((long)(latitude_dd)))))));
            // The date is looked up by the stream position after the record has been read, so a
            // record belongs to the last table entry whose address is below that position.
            int YYYYMMDD = this.mDateMgr.getYYYYMMDD(((int)(this.m_current_pos)));
            int YYYY = YYYYMMDD / 10000;
            int MM = (YYYYMMDD - (10000 * YYYY)) / 100;
            int DD = YYYYMMDD - (10000 * YYYY) - (100 * MM);
            // The time is packed as decimal digits hhmmss plus tenths. Example: 1234567 gives
            // hh=12, mm=34, ss=56 and sss=700 ms.
            int hh = ((int)((lng / 10L / 10000L)));
            int mm = ((int)(((lng - (100000 * hh)) / 10L / 100L)));
            int ss = ((int)((((((lng - (100000 * hh)) - (1000 * mm))) / 10L))));
            int sss = 100 * ((int)((((lng - (100000 * hh)) - (1000 * mm)) - (10 * ss))));
            java.util.Calendar cal = java.util.Calendar.getInstance();
            // When no date-table entry precedes this position, the date stays at today's date and
            // only the time is replaced.
            if (YYYYMMDD != 0) {
                cal.set(1, YYYY);
                cal.set(2, (MM - 1));
                cal.set(5, DD);
            }
            cal.set(11, hh);
            cal.set(12, mm);
            cal.set(13, ss);
            cal.set(14, sss);
            // The device records Japan local time (UTC+9). Subtracting 9 hours through Calendar
            // also rolls the day, month and year back when the time falls before 09:00.
            cal.add(11, -9);
            
            string str = "RMC,";
            // The hours are written with %d, so hours below 10 come out as one digit and are not
            // zero-padded.
            str = java.lang.String.valueOf(str) + java.lang.String.format("%d%02d%02d.%d,A,", new object[] {
                        java.lang.Integer.valueOf(cal.get(11)),
                        java.lang.Integer.valueOf(cal.get(12)),
                        java.lang.Integer.valueOf(cal.get(13)),
                        java.lang.Integer.valueOf(cal.get(14) / 100)});
            str = java.lang.String.valueOf(str) + java.lang.String.format("%d%013.10f,N,", new object[] {
                        java.lang.Long.valueOf(((long)(latitude_dd))),
                        java.lang.Double.valueOf(latitude_mm)});
            str = java.lang.String.valueOf(str) + java.lang.String.format("%d%013.10f,E,", new object[] {
                        java.lang.Long.valueOf(((long)(longitude_dd))),
                        java.lang.Double.valueOf(longitude_mm)});
            // Speed is stored in tenths of km/h and converted to knots. Example: 1000 gives 100
            // km/h, which is 54.0 knots.
            str = java.lang.String.valueOf(str) + java.lang.String.format("%.1f,%d,", new object[] {
                        java.lang.Double.valueOf((0.539956803 * spd / 10.0d)),
                        java.lang.Long.valueOf(hdg)});
            // The year is written as two digits counted from 2000, so this field is only correct
            // for years 2000 to 2099.
            str = java.lang.String.valueOf(str) + java.lang.String.format("%02d%02d%02d,,,A", new object[] {
                        java.lang.Integer.valueOf(cal.get(5)),
                        java.lang.Integer.valueOf(((cal.get(2) + 1))),
                        java.lang.Integer.valueOf(((cal.get(1) - 2000)))});
            // The checksum covers only the text between '$' and '*', which matches how str is
            // built here.
            return (("$" + str) + "*") + Dp3BinParser.GetCheckSum(str);
        }

        public virtual long read2AsIntel() {
            if (mIs == null) {
                return -1L;
            }
            int byte0;
            int byte1;
            try {
                byte0 = mIs.read();
                byte1 = mIs.read();
            }
            catch (java.io.IOException e) {
                catchIOException(e);
                return -1L;
            }
            if (byte1 == -1) {
                return -1L;
            }
            this.m_current_pos += 2L;
            return (byte1 << 8) + byte0;
        }
        
        public class DateOffset : java.lang.Object
        {
            internal Dp3BinParser OwnerParser;

            public int NODEF;

            private int mDateYYYYMMDD;

            private int mAddress;

            public DateOffset(Dp3BinParser dbp, int yyyymmdd, int adr) {
                this.OwnerParser = dbp;
                this.NODEF = -1;
                this.mDateYYYYMMDD = -1;
                this.mAddress = -1;
                this.mDateYYYYMMDD = yyyymmdd;
                this.mAddress = adr;
            }

            public virtual int getDateYYYYMMDD() {
                return this.mDateYYYYMMDD;
            }

            public virtual void setDateYYYYMMDD(int mDateYYMMDD) {
                this.mDateYYYYMMDD = mDateYYMMDD;
            }

            public virtual int getAddress() {
                return this.mAddress;
            }

            public virtual void setAddress(int mAddress) {
                this.mAddress = mAddress;
            }
        }
        
        public class DateOffsetMgr : java.lang.Object
        {
            internal Dp3BinParser OwnerParser;

            internal java.util.ArrayList mAry;

            public DateOffsetMgr(Dp3BinParser dbp) {
                this.OwnerParser = dbp;
                this.mAry = null;
                this.mAry = new java.util.ArrayList();
            }

            /// <summary>
            /// Entries keep their append order, and getYYYYMMDD expects them to be in ascending
            /// address order.
            /// </summary>
            public virtual void appendDateOffset(int yyyymmdd, int adr) {
                if (yyyymmdd <= 0) {
                    return ;
                }
                this.mAry.add(new Dp3BinParser.DateOffset(this.OwnerParser, yyyymmdd, adr));
            }

            /// <summary>
            /// This returns the date of the last entry before the first entry whose address is at
            /// or beyond adr. It returns 0 when the table is empty or the first address is already
            /// at or beyond adr.
            /// </summary>
            public virtual int getYYYYMMDD(int adr) {
                int yyyymmdd = 0;
                for (int index = 0; index < this.mAry.size(); index++) {
                    Dp3BinParser.DateOffset doff = ((Dp3BinParser.DateOffset)(this.mAry.get(index)));
                    if (doff.getAddress() >= adr) {
                        break;
                    }
                    yyyymmdd = doff.getDateYYYYMMDD();
                }
                return yyyymmdd;
            }
        }
    }
}
