/*
 * Reads a binary GPS log from a forward-only Java input stream and turns its fixed 16-byte records
 * into either a plain comma-separated line or an NMEA-style RMC sentence. parseHeader must run
 * first. It reads an address string and a table of date/address pairs from the header, or uses
 * fixed values in DPR mode, then fills a DateOffsetMgr and leaves the stream at the first record.
 * The parser updates m_current_pos on each read or skip, so seek can move forward to an absolute
 * offset and readPointAsRmc can look up a record's date by its offset. The helpers catch I/O
 * errors and record them in m_stat and m_error_msg instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using java.util;
using System.Text;

namespace jp.mivalia.qualator.gpsutils
{
	public class Dp3BinParser
	{
		/// <summary>
		/// Holds 0 after init and is set to ST_ERROR_IOEXCEPTION (-1) by catchIOException; only
		/// init clears it again.
		/// </summary>
		protected internal int m_stat;
		public const int ST_ERROR_IOEXCEPTION = -1;
		public const int ST_NO_OP = 0;
		protected internal string m_error_msg;
		protected internal string mMacAddress;
		protected internal byte[] mBuffer;
		protected internal long m_eof_address;
		/// <summary>
		/// Absolute byte offset, counted by the parser because the stream cannot report or rewind
		/// it; seek computes forward skips from it.
		/// </summary>
		protected internal long m_current_pos;
		protected internal long m_data_origin;
		internal java.io.InputStream mIs;
		public const int BUFF_SIZE = 1024;
		protected internal Dp3BinParser.DateOffsetMgr mDateMgr;
		private bool isDpr;

		public Dp3BinParser(java.io.InputStream @is) {
			mIs = null;
			m_stat = 0;
			m_error_msg = "";
			mMacAddress = "";
			mBuffer = null;
			isDpr = false;
			m_eof_address = 0L;
			m_current_pos = 0L;
			m_data_origin = 0L;
			mDateMgr = null;
			// mIs is still null here, so close does nothing; the new stream is stored only after
			// init, so it is never closed by this call.
			close();
			init();
			mIs = @is;
		}

		public Dp3BinParser(java.io.InputStream @is, bool isDpr) {
			mIs = null;
			m_stat = 0;
			m_error_msg = "";
			mMacAddress = "";
			mBuffer = null;
			this.isDpr = false;
			m_eof_address = 0L;
			m_current_pos = 0L;
			m_data_origin = 0L;
			mDateMgr = null;
			close();
			init();
			mIs = @is;
			this.isDpr = isDpr;
		}

		public virtual bool parseHeader() {
			if (isDpr) {
				// DPRはヘッダーが異なるのですべて決め打ち
				mMacAddress = "ffffffffffff";
				m_data_origin = 0L;
				seek(m_data_origin);
				mDateMgr = new Dp3BinParser.DateOffsetMgr(this);
				// With no header dates, today's date is registered at address 0, so getYYYYMMDD
				// maps every record offset above 0 to today.
				Calendar now = Calendar.getInstance();
				int now_yyyyMMdd = now.get(Calendar.YEAR) * 10000 + (now.get(Calendar.MONTH) + 1) * 100 + now.get(Calendar.DATE);
				mDateMgr.appendDateOffset(now_yyyyMMdd, 0);
				return true;
			}
			// seek only moves forward, so the header is read in offset order: 12 bytes at 32, then
			// two 4-byte offsets and the date table at 128.
			seek(32L);
			byte[] mac_str = new byte[13];
			try {
				mIs.read(mac_str, 0, 12);
				mac_str[12] = 0;
				m_current_pos += 12L;
				// On an IOException the address stays the empty string and no error is recorded.
				mMacAddress = Encoding.Default.GetString(mac_str, 0, 12);
			}
			catch (java.io.IOException) {
			}
			seek(128L);
			m_data_origin = read4AsIntel();
			// A zero origin falls back to 256, the offset just past the header: 128 plus two
			// 4-byte fields plus 15 eight-byte date entries.
			if (m_data_origin == 0L) {
				m_data_origin = 256L;
			}
			m_eof_address = read4AsIntel();
			mDateMgr = new Dp3BinParser.DateOffsetMgr(this);
			// Fifteen little-endian pairs of yyyymmdd date and start address; appendDateOffset
			// drops pairs whose date is 0 or negative.
			for (int i = 0; i < 15; i++) {
				int yyyymmdd = (int)read4AsIntel();
				int adr = (int)read4AsIntel();
				mDateMgr.appendDateOffset(yyyymmdd, adr);
			}
			seek(m_data_origin);
			return true;
		}

		public virtual string getMacAddressString() {
			return mMacAddress;
		}

		/// <summary>
		/// Reads one big-endian record of three signed 4-byte fields and two unsigned 2-byte
		/// fields; a satellite field of -1 arises only when a read helper fails, and the empty
		/// string then marks the end.
		/// </summary>
		public virtual string readPoint() {
			long lon = read4AsMotorola();
			long lat = read4AsMotorola();
			long hei = read4AsMotorola();
			long speed = read2AsMotorola();
			long num_sat = read2AsMotorola();
			if (num_sat == -1) { return ""; }
			return java.lang.String.format("%d,%d,%d,%d,%d", new object[] {
				java.lang.Long.valueOf(lon), java.lang.Long.valueOf(lat), java.lang.Long.valueOf(hei), java.lang.Long.valueOf(speed), java.lang.Long.valueOf(num_sat) });
		}

		public virtual string readPointAsRmc() {
			long lon = read4AsMotorola();
			long lat = read4AsMotorola();
			long hei = read4AsMotorola();
			long speed = read2AsMotorola();
			long num_sat = read2AsMotorola();
			if (num_sat == -1) { return ""; }
			// Coordinates are in 1/7680 minute: x is fractional degrees and y the leftover
			// minutes. For 62438400, that is 8130 minutes, x1 = 135.5 and y1 = 8130 - 8100 = 30,
			// written as 13530.0000000000.
			double x1 = lat / 7680.0 / 60.0;
			double y1 = lat / 7680.0 - (60 * (long)x1);
			double x2 = hei / 7680.0 / 60.0;
			double y2 = hei / 7680.0 - (60 * (long)x2);
			// m_current_pos now points just past this record, and that offset selects the date
			// from the header table.
			int yyyymmdd = this.mDateMgr.getYYYYMMDD((int)this.m_current_pos);
			int yyyy = yyyymmdd / 10000;
			int mm = (yyyymmdd - 10000 * yyyy) / 100;
			int dd = yyyymmdd - 10000 * yyyy - 100 * mm;
			// The first field holds the time as HHMMSS plus a tenths digit: 1234567 gives HH 12,
			// MM 34, SS 56 and dss 700 ms.
			int hhmmss = (int)lon;
			int HH = (int)(hhmmss / 10L / 10000L);
			int MM = (int)((hhmmss - 100000 * HH) / 10L / 100L);
			int SS = (int)((hhmmss - 100000 * HH - 1000 * MM) / 10L);
			int dss = 100 * (int)(hhmmss - 100000 * HH - 1000 * MM - 10 * SS);
			Calendar cal = Calendar.getInstance();
			// With no matching date the Calendar keeps the current day, and only the time is
			// replaced.
			if (yyyymmdd != 0) {
				cal.set(Calendar.YEAR, yyyy);
				cal.set(Calendar.MONTH, mm - 1);
				cal.set(Calendar.DATE, dd);
			}
			cal.set(Calendar.HOUR_OF_DAY, HH);
			cal.set(Calendar.MINUTE, MM);
			cal.set(Calendar.SECOND, SS);
			cal.set(Calendar.MILLISECOND, dss);
			// Calendar carries the nine-hour shift into the date, so 03:00 becomes 18:00 of the
			// previous day before either is formatted.
			cal.add(Calendar.HOUR_OF_DAY, -9);
			string body = "RMC,";
			body = body + java.lang.String.format("%02d%02d%02d.%d,A,", new object[] {
				java.lang.Integer.valueOf(cal.get(Calendar.HOUR_OF_DAY)), java.lang.Integer.valueOf(cal.get(Calendar.MINUTE)),
				java.lang.Integer.valueOf(cal.get(Calendar.SECOND)), java.lang.Integer.valueOf(cal.get(Calendar.MILLISECOND) / 100) });
			// Latitude comes from hei and longitude from lat. Negative values are written unsigned,
			// as S and W.
			body = body + java.lang.String.format("%d%013.10f," + (hei < 0 ? "S," : "N,"), new object[] { java.lang.Long.valueOf((long)java.lang.Math.abs(x2)), java.lang.Double.valueOf(java.lang.Math.abs(y2)) });
			body = body + java.lang.String.format("%d%013.10f," + (lat < 0 ? "W," : "E,"), new object[] { java.lang.Long.valueOf((long)java.lang.Math.abs(x1)), java.lang.Double.valueOf(java.lang.Math.abs(y1)) });
			// Speed is scaled by 0.1 and by 0.539956803, the knots-per-km/h factor, so 1000
			// becomes 54.0; the satellite count fills the next field.
			body = body + java.lang.String.format("%.1f,%d,", new object[] { java.lang.Double.valueOf(0.539956803 * speed / 10.0), java.lang.Long.valueOf(num_sat) });
			// Date is written as ddmmyy with the year less 2000, taken after the shift.
			body = body + java.lang.String.format("%02d%02d%02d,,,A", new object[] {
				java.lang.Integer.valueOf(cal.get(Calendar.DATE)), java.lang.Integer.valueOf(cal.get(Calendar.MONTH) + 1), java.lang.Integer.valueOf(cal.get(Calendar.YEAR) - 2000) });
			// The checksum is taken over the text between $ and *.
			return "$" + body + "*" + GpsMessageManager.GetCheckSum(body);
		}

		public virtual void close() {
			// If closing throws, the error is recorded and mIs stays set.
			if (mIs != null) {
				try {
					mIs.close();
					mIs = null;
				}
				catch (java.io.IOException e) {
					catchIOException(e);
				}
			}
		}

		protected internal virtual void init() {
			m_eof_address = 0L;
			m_current_pos = 0L;
			m_data_origin = 0L;
			m_stat = 0;
			m_error_msg = "";
		}

		private void catchIOException(java.io.IOException e) {
			m_error_msg = @e.toString();
			m_stat = -1;
		}

		/// <summary>
		/// A target before m_current_pos returns false and leaves the stream where it is.
		/// </summary>
		public virtual bool seek(long pos) {
			if (pos < m_current_pos) {
				return false;
			}
			return skip(pos - m_current_pos);
		}

		/// <summary>
		/// Little-endian read done in int arithmetic, so a top byte of 0x80 or more gives a
		/// negative value: bytes FE FF FF FF give -2. Only the last byte is checked for end of
		/// data, and the position advances only on success.
		/// </summary>
		public virtual long read4AsIntel() {
			if (mIs == null) {
				return -1L;
			}
			int a;
			int b;
			int c;
			int d;
			try {
				a = mIs.read();
				b = mIs.read();
				c = mIs.read();
				d = mIs.read();
			}
			catch (java.io.IOException e) {
				catchIOException(e);
				return -1L;
			}
			if (d == -1) { return -1L; }
			m_current_pos += 4L;
			return (d << 24) + (c << 16) + (b << 8) + a;
		}

		/// <summary>
		/// Big-endian counterpart of read4AsIntel, with the same signed result and the same -1 on
		/// failure.
		/// </summary>
		public virtual long read4AsMotorola() {
			if (mIs == null) {
				return -1L;
			}
			int a;
			int b;
			int c;
			int d;
			try {
				a = mIs.read();
				b = mIs.read();
				c = mIs.read();
				d = mIs.read();
			}
			catch (java.io.IOException e) {
				catchIOException(e);
				return -1L;
			}
			if (d == -1) { return -1L; }
			m_current_pos += 4L;
			return (a << 24) + (b << 16) + (c << 8) + d;
		}

		/// <summary>
		/// The result ranges from 0 to 65535, so -1 can only mean failure.
		/// </summary>
		public virtual long read2AsMotorola() {
			if (mIs == null) { return -1L; }
			int a;
			int b;
			try {
				a = mIs.read();
				b = mIs.read();
			}
			catch (java.io.IOException e) {
				catchIOException(e);
				return -1L;
			}
			if (b == -1) { return -1L; }
			m_current_pos += 2L;
			return (a << 8) + b;
		}

		/// <summary>
		/// Little-endian counterpart of read2AsMotorola, with the same range and failure rule.
		/// </summary>
		public virtual long read2AsIntel() {
			if (mIs == null) { return -1L; }
			int a;
			int b;
			try {
				a = mIs.read();
				b = mIs.read();
			}
			catch (java.io.IOException e) {
				catchIOException(e);
				return -1L;
			}
			if (b == -1) { return -1L; }
			m_current_pos += 2L;
			return (b << 8) + a;
		}

		public virtual bool skip(long size) {
			long total_size = 0;
			// Skip may return fewer bytes than asked, so it loops; a skip of 0 means the end of the
			// data, and the target cannot be reached.
			while (total_size < size) {
				try {
					long skipped = mIs.skip(size - total_size);
					if (skipped <= 0) {
						return false;
					}
					total_size = total_size + skipped;
				}
				catch (java.io.IOException e) {
					catchIOException(e);
					return false;
				}
			}
			// The position is advanced only after the full span has been skipped.
			m_current_pos += size;
			return true;
		}

		/// <summary>
		/// One header entry: the date that begins at a given byte address.
		/// </summary>
		public class DateOffset
		{
			internal Dp3BinParser Parser;
			public int NODEF = -1;
			private int mDateYYYYMMDD = -1;
			private int mAddress = -1;

			public DateOffset(Dp3BinParser dbp, int yyyymmdd, int adr) {
				this.Parser = dbp;
				mDateYYYYMMDD = yyyymmdd;
				mAddress = adr;
			}

			public virtual int getDateYYYYMMDD() {
				return mDateYYYYMMDD;
			}

			public virtual void setDateYYYYMMDD(int mDateYYMMDD) {
				mDateYYYYMMDD = mDateYYMMDD;
			}

			public virtual int getAddress() {
				return mAddress;
			}

			public virtual void setAddress(int mAddress) {
				this.mAddress = mAddress;
			}
		}

		/// <summary>
		/// Keeps entries in append order, which getYYYYMMDD treats as ascending by address.
		/// </summary>
		public class DateOffsetMgr
		{
			internal Dp3BinParser Parser;
			internal ArrayList Offsets = null;

			public DateOffsetMgr(Dp3BinParser dbp) {
				this.Parser = dbp;
				Offsets = new ArrayList();
			}

			public virtual void appendDateOffset(int yyyymmdd, int adr) {
				if (yyyymmdd <= 0) { return; }
				Offsets.add(new Dp3BinParser.DateOffset(Parser, yyyymmdd, adr));
			}

			/// <summary>
			/// Returns the date of the last entry before the first one at or past adr, or 0 if
			/// there is none. With entries A at 256 and B at 5000, adr 300 or 5000 gives A, 5001
			/// gives B, and 100 gives 0.
			/// </summary>
			public virtual int getYYYYMMDD(int adr) {
				int d = 0;
				for (int i = 0; i < Offsets.size(); i++) {
					Dp3BinParser.DateOffset t = (Dp3BinParser.DateOffset)Offsets.get(i);
					if (t.getAddress() >= adr) {
						break;
					}
					d = t.getDateYYYYMMDD();
				}
				return d;
			}
		}
	}
}
