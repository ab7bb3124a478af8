/*
 * Stores logger output as lines of hex text in a work file, saves and restores that store together
 * with the logger's MAC and record-format header through a zip, and replays the lines to decode
 * GPS records into RMC sentences. mtkLogParseInit must run first: it resets the parse state, sets
 * the work file path and deletes any old file, and mtkLogParse stores nothing until it has run.
 * The work file is open either for writing (appending) or for reading, and each accessor closes
 * the other side before it opens its own. convertMtkToRmc reads the lines back in order. For each
 * line, parseMtk skips a fixed-length lead-in; parseMtkElement then collects each record's hex
 * digits, decodes the fields whose widths parseMtkFormatHeader took from the header bitmask, and
 * hands a built $GPRMC sentence to the shared GPS composite from FLSingleton. Read positions, the
 * record buffer and the field widths are instance state that carries across lines, so lines must
 * be fed in their stored order.
 */
using java.io;
using java.lang;
using java.util;
using java.util.zip;

namespace jp.mivalia.qualator.gpsutils
{
	public class MtkToDp3Converter : Object
	{
		/// <summary>
		/// Entry name in the zip for the key=value text holding the MAC and the format header; it
		/// is set in the static constructor.
		/// </summary>
		private static string m_mktdump_zip_inner_file;
		/// <summary>
		/// Entry name in the zip for the stored hex lines; loadMtkMsgZip matches both names by
		/// exact ordinal comparison.
		/// </summary>
		private static string m_mktdump_zip_ary_file;
		protected internal bool m_isVibrationTurnOff;
		protected internal bool m_isMtkLogParseInit;
		/// <summary>
		/// Count of hex characters consumed since mtkLogParseInit, across all lines;
		/// updateMtkParseStatus compares it against fixed offsets, so it is not reset per line.
		/// </summary>
		protected internal int m_mtkReadPos;
		/// <summary>
		/// Index into the current line; convertMtkToRmc resets it to 0 before each line while
		/// m_mtkReadPos keeps counting.
		/// </summary>
		protected internal int m_mtkReadBufPos;
		protected internal int m_mktReadPassedDataLen;
		/// <summary>
		/// The three MPS values mirror the 0, 1 and 2 that updateMtkParseStatus assigns to
		/// m_mtkParseStatus: lead-in, skipping blocks, decoding records.
		/// </summary>
		protected internal readonly int MPS_NOTSTART;
		protected internal readonly int MPS_FORMAT_PARESED;
		protected internal readonly int MPS_ENTERED_DATASECTION;
		protected internal int m_mtkParseStatus;
		/// <summary>
		/// Byte width of each record field, 4, 8 or 2 when its header bit is set and 0 when absent;
		/// a width of 0 makes getNodeField return an empty string, which each parser turns into 0.
		/// </summary>
		protected internal int m_mtk_fmt_0utc;
		protected internal int m_mtk_fmt_1valid;
		protected internal int m_mtk_fmt_2latitude;
		protected internal int m_mtk_fmt_3longitude;
		protected internal int m_mtk_fmt_4height;
		protected internal int m_mtk_fmt_5speed;
		protected internal int m_mtk_fmt_6track;
		protected internal int m_mtk_fmt_7dsta;
		protected internal int m_mtk_fmt_8dage;
		protected internal int m_mtk_fmt_9pdop;
		protected internal int m_mtk_fmt_10hdop;
		protected internal int m_mtk_fmt_11vdop;
		protected internal int m_mtk_fmt_12nsat;
		protected internal int m_mtk_fmt_13sid;
		protected internal int m_mtk_fmt_14ele;
		protected internal int m_mtk_fmt_15azi;
		protected internal int m_mtk_fmt_16snr;
		protected internal int m_mtk_fmt_17rcr;
		protected internal int m_mtk_fmt_18ms;
		/// <summary>
		/// Raw header string as given; both dump methods write it back out.
		/// </summary>
		private string m_parseMtkFormatHeaderByCmd;
		protected internal string m_macaddress;
		private string mMtkWorkFilePath;
		private FileReader mFrMtkWorkFile;
		private BufferedReader mBrMtkWorkFile;
		private FileWriter mFwMtkWorkFile;
		/// <summary>
		/// Number of lines written since the writer was last opened; reading does not change it,
		/// and it is the loop bound for every read-back.
		/// </summary>
		private long _m_msgAry_size;
		/// <summary>
		/// Progress values exposed by getArySize and getAryPos during convertMtkToRmc.
		/// </summary>
		private int m_ary_size;
		private int m_ary_pos;
		/// <summary>
		/// Hex digits of the record being assembled; they persist across lines, so a record split
		/// between lines is completed by the next one.
		/// </summary>
		protected internal string m_mtk_fmt_node_buf;
		protected internal readonly int MTKNODE_MODE_NORMAL;
		protected internal readonly int MTKNODE_MODE_EX;
		protected internal readonly int MTKNODE_MODE_EX2;
		/// <summary>
		/// NORMAL collects a record; EX skips digit pairs until eight B digits appear in the
		/// buffer.
		/// </summary>
		protected internal int m_mtk_fmt_node_mode;
		/// <summary>
		/// Sum of the enabled field widths in bytes; a record is decoded once the buffer holds
		/// (this + 2) * 2 hex digits.
		/// </summary>
		protected internal int m_mtk_fmt_node_size;
		protected internal int m_utc;
		protected internal string m_hhmmss;
		protected internal string m_ddMMyy;
		protected internal short m_valid;
		protected internal double m_latitude;
		protected internal double m_longitude;
		protected internal float m_height;
		protected internal float m_speed;
		protected internal float m_track;
		protected internal short m_dsta;
		protected internal float m_dage;
		protected internal short m_pdop;
		protected internal short m_hdop;
		protected internal short m_vdop;
		protected internal short m_nsat;
		protected internal int m_sid;
		protected internal short m_ele;
		protected internal short m_azi;
		protected internal short m_snr;
		protected internal short m_rcr;
		protected internal short m_ms;
		/// <summary>
		/// Optional debug log; each parser writes its input to it when it is non-null, and
		/// convertMtkToRmc closes it at the end.
		/// </summary>
		private FileWriter m_fw;

		public MtkToDp3Converter()
		{
			m_isVibrationTurnOff = false;
			m_isMtkLogParseInit = false;
			m_mtkReadPos = 0;
			m_mtkReadBufPos = 0;
			m_mktReadPassedDataLen = 0;
			MPS_NOTSTART = 0;
			MPS_FORMAT_PARESED = 1;
			MPS_ENTERED_DATASECTION = 2;
			m_mtkParseStatus = 0;
			m_mtk_fmt_0utc = 0;
			m_mtk_fmt_1valid = 0;
			m_mtk_fmt_2latitude = 0;
			m_mtk_fmt_3longitude = 0;
			m_mtk_fmt_4height = 0;
			m_mtk_fmt_5speed = 0;
			m_mtk_fmt_6track = 0;
			m_mtk_fmt_7dsta = 0;
			m_mtk_fmt_8dage = 0;
			m_mtk_fmt_9pdop = 0;
			m_mtk_fmt_10hdop = 0;
			m_mtk_fmt_11vdop = 0;
			m_mtk_fmt_12nsat = 0;
			m_mtk_fmt_13sid = 0;
			m_mtk_fmt_14ele = 0;
			m_mtk_fmt_15azi = 0;
			m_mtk_fmt_16snr = 0;
			m_mtk_fmt_17rcr = 0;
			m_mtk_fmt_18ms = 0;
			m_parseMtkFormatHeaderByCmd = "";
			m_macaddress = "";
			mMtkWorkFilePath = "";
			mFrMtkWorkFile = null;
			mBrMtkWorkFile = null;
			mFwMtkWorkFile = null;
			_m_msgAry_size = 0L;
			m_ary_size = 0;
			m_ary_pos = 0;
			m_mtk_fmt_node_buf = "";
			MTKNODE_MODE_NORMAL = 0;
			MTKNODE_MODE_EX = 1;
			MTKNODE_MODE_EX2 = 2;
			m_mtk_fmt_node_mode = 0;
			m_mtk_fmt_node_size = 0;
			m_utc = 0;
			m_hhmmss = "";
			m_ddMMyy = "";
			m_valid = 0;
			m_latitude = 0d;
			m_longitude = 0d;
			m_height = 0.0f;
			m_speed = 0.0f;
			m_track = 0.0f;
			m_dsta = 0;
			m_dage = 0.0f;
			m_pdop = 0;
			m_hdop = 0;
			m_vdop = 0;
			m_nsat = 0;
			m_sid = 0;
			m_ele = 0;
			m_azi = 0;
			m_snr = 0;
			m_rcr = 0;
			m_ms = 0;
			m_fw = null;
		}

		// Prints a caught exception when it is a Java exception; returns false when it must be rethrown.
		private static bool printIfException(System.Exception x)
		{
			System.Exception e = ikvm.runtime.Util.mapException(x);
			if (!(e is Exception))
				return false;
			Throwable.instancehelper_printStackTrace(e);
			return true;
		}

		/// <summary>
		/// Returns size and adds it to the record total when bit index is set; otherwise returns
		/// current unchanged and does not count it, so only mtkLogParseInit, which zeroes the
		/// widths, clears a field left over from an earlier header.
		/// </summary>
		private int formatFieldSize(long fmtBits, int index, int size, int current)
		{
			if ((fmtBits & (1L << index)) == 0L)
				return current;
			m_mtk_fmt_node_size += size;
			return size;
		}

		/// <summary>
		/// Example: hex "00000007" sets bits 0 to 2, giving UTC 4, valid 2 and latitude 8 bytes,
		/// for a record size of 14; every other width stays as it was. fmt needs at least eight
		/// characters for flip4.
		/// </summary>
		private void parseMtkFormatHeader(string fmt)
		{
			long fmtBits = Long.parseLong(flip4(fmt), 16);
			m_mtk_fmt_node_size = 0;
			m_mtk_fmt_0utc = formatFieldSize(fmtBits, 0, 4, m_mtk_fmt_0utc);
			m_mtk_fmt_1valid = formatFieldSize(fmtBits, 1, 2, m_mtk_fmt_1valid);
			m_mtk_fmt_2latitude = formatFieldSize(fmtBits, 2, 8, m_mtk_fmt_2latitude);
			m_mtk_fmt_3longitude = formatFieldSize(fmtBits, 3, 8, m_mtk_fmt_3longitude);
			m_mtk_fmt_4height = formatFieldSize(fmtBits, 4, 4, m_mtk_fmt_4height);
			m_mtk_fmt_5speed = formatFieldSize(fmtBits, 5, 4, m_mtk_fmt_5speed);
			m_mtk_fmt_6track = formatFieldSize(fmtBits, 6, 4, m_mtk_fmt_6track);
			m_mtk_fmt_7dsta = formatFieldSize(fmtBits, 7, 2, m_mtk_fmt_7dsta);
			m_mtk_fmt_8dage = formatFieldSize(fmtBits, 8, 4, m_mtk_fmt_8dage);
			m_mtk_fmt_9pdop = formatFieldSize(fmtBits, 9, 2, m_mtk_fmt_9pdop);
			m_mtk_fmt_10hdop = formatFieldSize(fmtBits, 10, 2, m_mtk_fmt_10hdop);
			m_mtk_fmt_11vdop = formatFieldSize(fmtBits, 11, 2, m_mtk_fmt_11vdop);
			m_mtk_fmt_12nsat = formatFieldSize(fmtBits, 12, 2, m_mtk_fmt_12nsat);
			m_mtk_fmt_13sid = formatFieldSize(fmtBits, 13, 4, m_mtk_fmt_13sid);
			m_mtk_fmt_14ele = formatFieldSize(fmtBits, 14, 2, m_mtk_fmt_14ele);
			m_mtk_fmt_15azi = formatFieldSize(fmtBits, 15, 2, m_mtk_fmt_15azi);
			m_mtk_fmt_16snr = formatFieldSize(fmtBits, 16, 2, m_mtk_fmt_16snr);
			m_mtk_fmt_17rcr = formatFieldSize(fmtBits, 17, 2, m_mtk_fmt_17rcr);
			m_mtk_fmt_18ms = formatFieldSize(fmtBits, 18, 2, m_mtk_fmt_18ms);
		}

		/// <summary>
		/// Switches the store to reading. It returns at once if a reader is open; otherwise it
		/// closes the writer, which flushes it, and opens a reader at the first line. A missing
		/// file leaves the reader null.
		/// </summary>
		private void _m_msgAry_swget()
		{
			if (mBrMtkWorkFile != null)
				return;
			if (mFwMtkWorkFile != null)
			{
				try
				{
					mFwMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mFwMtkWorkFile = null;
			}
			try
			{
				mFrMtkWorkFile = new FileReader(new File(mMtkWorkFilePath));
				mBrMtkWorkFile = new BufferedReader(mFrMtkWorkFile);
			}
			catch (FileNotFoundException e)
			{
				e.printStackTrace();
			}
		}

		/// <summary>
		/// Returns the next stored line; readLine yields null at end of file.
		/// </summary>
		private string m_msgAry_get()
		{
			string line = "";
			_m_msgAry_swget();
			try
			{
				line = mBrMtkWorkFile.readLine();
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			return line;
		}

		/// <summary>
		/// Calling this switches the store to read mode as a side effect, so a loop bounded by it
		/// reads from an open reader.
		/// </summary>
		private long m_msgAry_size()
		{
			_m_msgAry_swget();
			return _m_msgAry_size;
		}

		/// <summary>
		/// The first append after reading closes the reader and reopens the file with a new
		/// FileWriter, which truncates it, and restarts the count at 0; later appends reuse that
		/// writer. Each message becomes one CRLF-terminated line.
		/// </summary>
		private void m_msgAry_add(string msg)
		{
			if (mFwMtkWorkFile == null)
			{
				if (mBrMtkWorkFile != null)
				{
					try
					{
						mBrMtkWorkFile.close();
					}
					catch (IOException e)
					{
						e.printStackTrace();
					}
					mBrMtkWorkFile = null;
				}
				if (mFrMtkWorkFile != null)
				{
					try
					{
						mFrMtkWorkFile.close();
					}
					catch (IOException)
					{
					}
					mFrMtkWorkFile = null;
				}
				try
				{
					mFwMtkWorkFile = new FileWriter(new File(mMtkWorkFilePath));
					_m_msgAry_size = 0L;
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
			}
			try
			{
				_m_msgAry_size++;
				mFwMtkWorkFile.write(msg + "\r\n");
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
		}

		public virtual void setLoggerMacaddress(string mac)
		{
			m_macaddress = mac;
		}

		/// <summary>
		/// Must run before mtkLogParse or loadMtkMsgZip can store anything, since mtkLogParse
		/// returns early until the flag is set. Resets the read counters, the parse status and
		/// every field width, and deletes any existing work file at the path; the record buffer,
		/// the node mode and m_mtkReadBufPos keep their values.
		/// </summary>
		public virtual void mtkLogParseInit(string mtkWorkFilePath)
		{
			m_isMtkLogParseInit = true;
			m_mtkReadPos = 0;
			m_mktReadPassedDataLen = 0;
			m_mtkParseStatus = 0;
			m_mtk_fmt_0utc = 0;
			m_mtk_fmt_1valid = 0;
			m_mtk_fmt_2latitude = 0;
			m_mtk_fmt_3longitude = 0;
			m_mtk_fmt_4height = 0;
			m_mtk_fmt_5speed = 0;
			m_mtk_fmt_6track = 0;
			m_mtk_fmt_7dsta = 0;
			m_mtk_fmt_8dage = 0;
			m_mtk_fmt_9pdop = 0;
			m_mtk_fmt_10hdop = 0;
			m_mtk_fmt_11vdop = 0;
			m_mtk_fmt_12nsat = 0;
			m_mtk_fmt_13sid = 0;
			m_mtk_fmt_14ele = 0;
			m_mtk_fmt_15azi = 0;
			m_mtk_fmt_16snr = 0;
			m_mtk_fmt_17rcr = 0;
			m_mtk_fmt_18ms = 0;
			mMtkWorkFilePath = mtkWorkFilePath;
			File f = new File(mtkWorkFilePath);
			if (f.exists())
				f.delete();
		}

		/// <summary>
		/// Both values are set only by convertMtkToRmc, so they report its progress: the total line
		/// count and the index of the line being decoded.
		/// </summary>
		public virtual int getArySize()
		{
			return m_ary_size;
		}

		public virtual int getAryPos()
		{
			return m_ary_pos;
		}

		/// <summary>
		/// Reads a zip in the layout dumpMtkMsgZip writes and skips any entry other than the two
		/// known names. Text from the data entry is gathered whole and stored as one message after
		/// this method closes zis, so the caller must not reuse the stream. An IOException ends the
		/// load silently.
		/// </summary>
		public virtual void loadMtkMsgZip(ZipInputStream zis, string workfile)
		{
			StringBuffer sb = new StringBuffer("");
			try
			{
				for (ZipEntry ze = zis.getNextEntry(); ze != null; ze = zis.getNextEntry())
				{
					if (ze.isDirectory())
						continue;

					// 1 for the header entry, 2 for the data entry, 0 to skip.
					int mode2 = 0;
					if (string.CompareOrdinal(ze.getName(), m_mktdump_zip_inner_file) == 0)
						mode2 = 1;
					if (string.CompareOrdinal(ze.getName(), m_mktdump_zip_ary_file) == 0)
						mode2 = 2;
					if (mode2 == 0)
						continue;

					byte[] buff = new byte[2048];
					byte[] buffa = new byte[1024];
					while (true)
					{
						int readedSize;
						if (mode2 == 1)
						{
							// The buffer is cleared first because toTytesToString stops at the
							// first zero byte, so leftovers from a longer earlier read are not
							// taken as text.
							for (readedSize = 0; readedSize < buff.Length; readedSize++)
								buff[readedSize] = 0;
							readedSize = zis.read(buff);
							if (readedSize < 0)
								break;
							// A full read leaves no room for a terminator; toTytesToString then
							// stops at the array end.
							if (readedSize < buff.Length - 1)
								buff[readedSize] = 0;

							string readLines = toTytesToString(buff);
							string[] lines = String.instancehelper_split(readLines, "\r\n");
							for (int i = 0; i < lines.Length; i++)
							{
								string[] vals = String.instancehelper_split(lines[i], "=");
								// A "[DATA BODY]" line, as dumpMtkMsg writes, ends the header: the
								// last line of this chunk is stored as data and the rest of the
								// chunk is skipped.
								if (vals.Length == 1 && string.CompareOrdinal(vals[0], "[DATA BODY]") == 0)
								{
									if (lines.Length > i - 1)
										mtkLogParse(lines[lines.Length - 1]);
									break;
								}
								if (vals.Length != 2)
									continue;
								// A MAC line also passes the MAC and the workfile path to the
								// shared GPS composite.
								if (string.CompareOrdinal(vals[0], "MAC") == 0)
								{
									m_macaddress = vals[1];
									FLSingleton fl = FLSingleton.getInstance();
									AutoStatusElements autoStat = fl.getAutoStatusElements();
									autoStat.m_gpsComposit.setLoggerMacAddress(m_macaddress);
									autoStat.m_gpsComposit.reserveWorkFile(workfile);
								}
								if (string.CompareOrdinal(vals[0], "parseMtkFormatHeaderByCmd") == 0)
									parseMtkFormatHeaderByCmd(vals[1]);
							}
						}
						else
						{
							// The data entry is read in 1024-byte pieces, each cleared first and
							// appended to sb as text.
							for (readedSize = 0; readedSize < buffa.Length; readedSize++)
								buffa[readedSize] = 0;
							readedSize = zis.read(buffa);
							if (readedSize < 0)
								break;
							if (readedSize < buff.Length - 1)
								buff[readedSize] = 0;
							sb.append(toTytesToString(buffa));
						}
					}
				}
				zis.close();
				// Runs even when no data entry was found, which stores an empty line.
				mtkLogParse(sb.toString());
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Maps each byte to one character, stopping at the first zero byte or at the array end.
		/// </summary>
		public virtual string toTytesToString(byte[] bytes)
		{
			StringBuffer buff = new StringBuffer("");
			for (int i = 0; i < bytes.Length && bytes[i] != 0; i++)
			{
				buff.append(String.format("%c", Byte.valueOf(bytes[i])));
			}
			return buff.toString();
		}

		/// <summary>
		/// Uses the platform default charset of String.getBytes().
		/// </summary>
		public virtual byte[] toStrToBytes(string msg)
		{
			return String.instancehelper_getBytes(msg);
		}

		/// <summary>
		/// Closes the reader and the writer alike, so the next read opens a fresh reader at the
		/// first line.
		/// </summary>
		private void m_msgAry_reload()
		{
			if (mBrMtkWorkFile != null)
			{
				try
				{
					mBrMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mBrMtkWorkFile = null;
			}
			if (mFrMtkWorkFile != null)
			{
				try
				{
					mFrMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mFrMtkWorkFile = null;
			}
			if (mFwMtkWorkFile != null)
			{
				try
				{
					mFwMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mFwMtkWorkFile = null;
			}
		}

		/// <summary>
		/// Stores msg as one line in the work file; nothing is stored before mtkLogParseInit. Java
		/// exceptions are printed and swallowed; any other exception propagates.
		/// </summary>
		public virtual void mtkLogParse(string msg)
		{
			if (!m_isMtkLogParseInit) return;
			try
			{
				m_msgAry_add(msg);
			}
			catch (System.Exception x)
			{
				if (!printIfException(x))
					throw;
			}
		}

		/// <summary>
		/// Reverses the byte order of the first eight hex digits; parseMtkFormatHeader reverses it
		/// again through flip4, so the digits are read in their given order: "00000007" stays 0x7.
		/// </summary>
		public virtual void parseMtkFormatHeaderByCmd(string fmt)
		{
			m_parseMtkFormatHeaderByCmd = fmt;
			string tmp = "";
			tmp += fmt[6];
			tmp += fmt[7];
			tmp += fmt[4];
			tmp += fmt[5];
			tmp += fmt[2];
			tmp += fmt[3];
			tmp += fmt[0];
			tmp += fmt[1];
			parseMtkFormatHeader(tmp);
		}

		/// <summary>
		/// m_mtkReadPos counts hex digits, so the offsets are byte counts doubled. Up to 4 digits
		/// (2 bytes) is lead-in, from 12 digits (6 bytes) blocks are skipped, and from 1056 digits
		/// (0x210 bytes) records are decoded. Between 5 and 11 digits the status is left as it was.
		/// </summary>
		protected internal virtual void updateMtkParseStatus()
		{
			if (m_mtkReadPos <= Integer.parseInt("2", 16)*2)
				m_mtkParseStatus = 0;
			if (m_mtkReadPos >= Integer.parseInt("6", 16) * 2)
				m_mtkParseStatus = 1;
			if (m_mtkReadPos >= Integer.parseInt("210", 16) * 2)
				m_mtkParseStatus = 2;
		}

		/// <summary>
		/// In status 0 it takes 4, 8 and 20 digits, 32 in all, which moves the status to 1. It then
		/// consumes 16-digit blocks, 64 of them to reach 32 + 64 * 16 = 1056 and status 2; after
		/// that, parseMtkElement decodes the rest of the line. The loop ends when the line runs
		/// out.
		/// </summary>
		protected internal virtual void parseMtk(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("parseMtk %d (%d) : %s\r\n", Integer.valueOf(m_mtkReadPos),
						Integer.valueOf(msg.Length), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}

			StringBuffer work = new StringBuffer();
			if (m_mtkParseStatus == 0)
			{
				shiftString(4, msg, work);
				work = new StringBuffer();
				shiftString(8, msg, work);
				shiftString(20, msg, work);
				updateMtkParseStatus();
			}
			int readnext = 16;
			while (true)
			{
				if (m_mtkParseStatus == 2)
				{
					if (parseMtkElement(msg, work) < 0)
						break;
				}
				else if (shiftString(readnext, msg, work) < 0) break;
				work = new StringBuffer();
				updateMtkParseStatus();
			}
			m_mktReadPassedDataLen += msg.Length;
		}

		/// <summary>
		/// Closes every handle, deletes the work file if a path is set and zeroes the line count,
		/// leaving the store empty; a later mtkLogParse opens a new writer.
		/// </summary>
		public virtual void clearMtkMsg()
		{
			if (mBrMtkWorkFile != null)
			{
				try
				{
					mBrMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mBrMtkWorkFile = null;
			}
			if (mFrMtkWorkFile != null)
			{
				try
				{
					mFrMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mFrMtkWorkFile = null;
			}
			if (mFwMtkWorkFile != null)
			{
				try
				{
					mFwMtkWorkFile.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
				mFwMtkWorkFile = null;
			}
			if (mMtkWorkFilePath.Length > 0)
			{
				File f = new File(mMtkWorkFilePath);
				f.delete();
			}
			_m_msgAry_size = 0L;
		}

		/// <summary>
		/// Writes the same header lines that loadMtkMsgZip parses, then "[DATA BODY]", then every
		/// stored line with no separator between them and one CRLF at the end. It does not call
		/// m_msgAry_reload, so an already open reader continues from where it stands. IOExceptions
		/// are swallowed, and fw stays open for the caller.
		/// </summary>
		public virtual void dumpMtkMsg(FileWriter fw)
		{
			try
			{
				fw.write("MAC=" + m_macaddress + "\r\n");
				fw.write("parseMtkFormatHeaderByCmd=" + m_parseMtkFormatHeaderByCmd + "\r\n");
				fw.write("[DATA BODY]\r\n");
				for (int i = 0; i < m_msgAry_size(); i++)
					fw.write(m_msgAry_get());
				fw.write("\r\n");
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Puts the MAC and header into one entry and the stored lines, concatenated, into a
		/// second; putNextEntry closes the first entry. Reloading first makes reading start at line
		/// one. The stream and its last entry are left for the caller to close.
		/// </summary>
		public virtual void dumpMtkMsgZip(ZipOutputStream zip)
		{
			try
			{
				zip.putNextEntry(new ZipEntry(m_mktdump_zip_inner_file));
				zip.write(toStrToBytes("MAC=" + m_macaddress + "\r\n"));
				zip.write(toStrToBytes("parseMtkFormatHeaderByCmd=" + m_parseMtkFormatHeaderByCmd + "\r\n"));
				zip.putNextEntry(new ZipEntry(m_mktdump_zip_ary_file));
				m_msgAry_reload();
				for (int i = 0; i < m_msgAry_size(); i++)
					zip.write(toStrToBytes(m_msgAry_get()));
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Decodes each stored line through parseMtk, then deletes the store through clearMtkMsg,
		/// so one load can be converted only once. Java exceptions from a line are printed and the
		/// next line is tried; any other exception propagates.
		/// </summary>
		public virtual void convertMtkToRmc()
		{
			m_msgAry_reload();
			// Read once for progress reporting; this also switches the store to read mode.
			m_ary_size = (int) m_msgAry_size();
			for (int i = 0; i < m_msgAry_size(); i++)
			{
				m_ary_pos = i;
				string line = m_msgAry_get();
				// Returns without clearing the store or closing m_fw when the parser is not
				// initialised.
				if (!m_isMtkLogParseInit)
					return;
				try
				{
					// Each line is scanned from its start, while the status carries over from the
					// global digit count.
					m_mtkReadBufPos = 0;
					updateMtkParseStatus();
					parseMtk(line);
				}
				catch (System.Exception x)
				{
					if (!printIfException(x))
						throw;
				}
			}
			clearMtkMsg();
			if (m_fw != null)
			{
				try
				{
					m_fw.close();
				}
				catch (IOException e)
				{
					e.printStackTrace();
				}
			}
		}

		/// <summary>
		/// Appends up to size characters, starting at m_mtkReadBufPos, to distination. If the line
		/// ends first, the characters already copied stay appended, neither position moves and -1
		/// is returned. Otherwise both positions advance by size and the return value is the count
		/// left, which may be 0: size 2 at index 6 of an 8-digit line returns 0.
		/// </summary>
		protected internal virtual int shiftString(int size, string source, StringBuffer distination)
		{
			for (int i = m_mtkReadBufPos; i < m_mtkReadBufPos + size; i++)
			{
				try
				{
					if (i >= source.Length)
						return -1;
					distination.append(source[i]);
				}
				catch (System.Exception x)
				{
					if (!printIfException(x))
						throw;
				}
			}
			m_mtkReadBufPos += size;
			m_mtkReadPos += size;
			return source.Length - m_mtkReadBufPos;
		}

		/// <summary>
		/// Returns size bytes, that is 2 * size hex digits, of the record buffer starting at digit
		/// pos; size 0 gives "".
		/// </summary>
		private string getNodeField(int pos, int size)
		{
			string field = "";
			for (int i = pos; i < pos + size * 2; i++)
				field += m_mtk_fmt_node_buf[i];
			return field;
		}

		/// <summary>
		/// Consumes the line two hex digits at a time and returns only when the line ends, with a
		/// negative result. In NORMAL mode digits collect until the buffer holds (record size + 2)
		/// * 2 of them; fourteen A or sixteen F digits anywhere in the buffer switch to EX mode,
		/// which keeps taking pairs until eight B digits appear and then clears the buffer. A full
		/// buffer is decoded field by field in header order, and the resulting RMC sentence goes to
		/// the shared GPS composite.
		/// </summary>
		protected internal virtual int parseMtkElement(string msg, StringBuffer work)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			while (true)
			{
				StringBuffer chunk = new StringBuffer();
				int rest;
				if (m_mtk_fmt_node_mode == MTKNODE_MODE_EX || m_mtk_fmt_node_mode == MTKNODE_MODE_EX2)
				{
					rest = shiftString(2, msg, chunk);
					// On a short line a single leftover digit is still added to the buffer, so the
					// record continues with the next line.
					m_mtk_fmt_node_buf = m_mtk_fmt_node_buf + chunk.toString();
					work.append(chunk);
					if (rest < 0)
						return rest;
					if (m_mtk_fmt_node_buf.Contains("BBBBBBBB"))
					{
						m_mtk_fmt_node_mode = MTKNODE_MODE_NORMAL;
						m_mtk_fmt_node_buf = "";
					}
				}
				else if (m_mtk_fmt_node_buf.Length < (m_mtk_fmt_node_size + 2) * 2)
				{
					rest = shiftString(2, msg, chunk);
					m_mtk_fmt_node_buf = m_mtk_fmt_node_buf + chunk.toString();
					work.append(chunk);
					if (rest < 0)
						return rest;
					if (m_mtk_fmt_node_buf.Contains("AAAAAAAAAAAAAA"))
						m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
					if (m_mtk_fmt_node_buf.Contains("FFFFFFFFFFFFFFFF"))
						m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
				}
				else
				{
					// Fields lie back to back from digit 0 in bit order, and pos advances by twice
					// each width, so disabled fields take no space. The two extra bytes collected
					// are not decoded. Example: widths 4, 2 and 8 put valid at digit 8 and
					// latitude at digit 12.
					int pos = 0;
					m_utc = ParseInt32(getNodeField(pos, m_mtk_fmt_0utc));
					Calendar cal = Calendar.getInstance(TimeZone.getTimeZone("GMT+0000"));
					// The UTC field is taken as seconds since the Unix epoch; multiplying by 1000L
					// widens the value to long before scaling. The date is day, month and a
					// two-digit year counted from 2000.
					cal.setTimeInMillis(m_utc * 1000L);
					m_hhmmss = String.format("%02d%02d%02d", Integer.valueOf(cal.get(Calendar.HOUR_OF_DAY)),
						Integer.valueOf(cal.get(Calendar.MINUTE)), Integer.valueOf(cal.get(Calendar.SECOND)));
					m_ddMMyy = String.format("%02d%02d%02d", Integer.valueOf(cal.get(Calendar.DAY_OF_MONTH)),
						Integer.valueOf(cal.get(Calendar.MONTH) + 1), Integer.valueOf(cal.get(Calendar.YEAR) - 2000));
					pos += m_mtk_fmt_0utc * 2;
					m_valid = ParseUInt16(getNodeField(pos, m_mtk_fmt_1valid));
					pos += m_mtk_fmt_1valid * 2;
					m_latitude = ParseDouble(getNodeField(pos, m_mtk_fmt_2latitude)).doubleValue();
					pos += m_mtk_fmt_2latitude * 2;
					m_longitude = ParseDouble(getNodeField(pos, m_mtk_fmt_3longitude)).doubleValue();
					pos += m_mtk_fmt_3longitude * 2;
					m_height = ParseFloat(getNodeField(pos, m_mtk_fmt_4height));
					pos += m_mtk_fmt_4height * 2;
					m_speed = ParseFloat(getNodeField(pos, m_mtk_fmt_5speed));
					pos += m_mtk_fmt_5speed * 2;
					m_track = ParseFloat(getNodeField(pos, m_mtk_fmt_6track));
					pos += m_mtk_fmt_6track * 2;
					m_dsta = ParseUInt16(getNodeField(pos, m_mtk_fmt_7dsta));
					pos += m_mtk_fmt_7dsta * 2;
					m_dage = ParseFloat(getNodeField(pos, m_mtk_fmt_8dage));
					pos += m_mtk_fmt_8dage * 2;
					m_pdop = ParseUInt16(getNodeField(pos, m_mtk_fmt_9pdop));
					pos += m_mtk_fmt_9pdop * 2;
					m_hdop = ParseUInt16(getNodeField(pos, m_mtk_fmt_10hdop));
					pos += m_mtk_fmt_10hdop * 2;
					m_vdop = ParseUInt16(getNodeField(pos, m_mtk_fmt_11vdop));
					pos += m_mtk_fmt_11vdop * 2;
					m_nsat = ParseUInt16(getNodeField(pos, m_mtk_fmt_12nsat));
					pos += m_mtk_fmt_12nsat * 2;
					m_sid = ParseUInt32(getNodeField(pos, m_mtk_fmt_13sid));
					pos += m_mtk_fmt_13sid * 2;
					m_ele = ParseInt16(getNodeField(pos, m_mtk_fmt_14ele));
					pos += m_mtk_fmt_14ele * 2;
					m_azi = ParseUInt16(getNodeField(pos, m_mtk_fmt_15azi));
					pos += m_mtk_fmt_15azi * 2;
					m_snr = ParseUInt16(getNodeField(pos, m_mtk_fmt_16snr));
					pos += m_mtk_fmt_16snr * 2;
					m_rcr = ParseUInt16(getNodeField(pos, m_mtk_fmt_17rcr));
					pos += m_mtk_fmt_17rcr * 2;
					m_ms = ParseUInt16(getNodeField(pos, m_mtk_fmt_18ms));
					// Milliseconds are appended as three digits only when the header enables that
					// field, for example "123045.050".
					if (m_mtk_fmt_18ms > 0)
						m_hhmmss = m_hhmmss + "." + String.format("%03d", Short.valueOf(m_ms));
					// Clearing the buffer makes the next record start at the following digit in
					// NORMAL mode.
					m_mtk_fmt_node_buf = "";
					FLSingleton fl = FLSingleton.getInstance();
					AutoStatusElements autoStat = fl.getAutoStatusElements();
					string rmc = getDummyRMC();
					autoStat.m_gpsComposit.parseNMEA0183(rmc);
				}
			}
		}

		/// <summary>
		/// Reads four little-endian bytes: "78563412" becomes 0x12345678. Parsing as a long lets
		/// values above 0x7FFFFFFF through, and the cast keeps the low 32 bits. Fewer than 8
		/// digits, as for a disabled field, gives 0.
		/// </summary>
		protected internal virtual int ParseInt32(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("i4%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 8)
				return 0;
			string v = flip4(msg);
			return (int) Long.parseLong(v, 16);
		}

		/// <summary>
		/// Reads two little-endian bytes: "3412" gives 0x1234. The cast to short makes values above
		/// 0x7FFF negative, so "FFFF" gives -1.
		/// </summary>
		protected internal virtual short ParseUInt16(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("u2%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 4)
				return 0;
			string v = flip2(msg);
			return (short) Integer.parseInt(v, 16);
		}

		/// <summary>
		/// Reads eight little-endian bytes and reinterprets them as IEEE 754 double bits; fewer
		/// than 16 digits gives 0.
		/// </summary>
		protected internal virtual Double ParseDouble(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("r8%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 16)
				return Double.valueOf(0d);
			string v = flip8(msg);
			// Parsed as two halves, so a value with its sign bit set keeps its bits.
			long a = (Long.parseLong(v.Substring(0, 8), 16) << 32) | Long.parseLong(v.Substring(8), 16);
			return Double.valueOf(Double.longBitsToDouble(a));
		}

		/// <summary>
		/// Reads four little-endian bytes and reinterprets them as float bits: "0000803F" becomes
		/// 0x3F800000, which is 1.0f. Fewer than 8 digits gives 0.
		/// </summary>
		protected internal virtual float ParseFloat(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("r4%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 8)
				return 0.0f;
			string v = flip4(msg);
			int f = (int) Long.parseLong(v, 16);
			return Float.intBitsToFloat(f);
		}

		/// <summary>
		/// Same decoding as ParseInt32; the result is an int, so values above 0x7FFFFFFF read as
		/// negative.
		/// </summary>
		protected internal virtual int ParseUInt32(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("u4%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 8)
				return 0;
			string v = flip4(msg);
			return (int) Long.parseLong(v, 16);
		}

		/// <summary>
		/// Same decoding as ParseUInt16; the short cast sign-extends the 16 bits.
		/// </summary>
		protected internal virtual short ParseInt16(string msg)
		{
			try
			{
				if (m_fw != null)
				{
					m_fw.write(String.format("i2%d : %s\r\n", Integer.valueOf(m_mtkReadPos), msg));
				}
			}
			catch (IOException e)
			{
				e.printStackTrace();
			}
			if (msg.Length < 4)
				return 0;
			string v = flip2(msg);
			return (short) Integer.parseInt(v, 16);
		}

		/// <summary>
		/// Builds an RMC sentence from the decoded fields: time, status A, latitude and longitude
		/// in degrees and minutes with their hemispheres, speed, track, date, m_azi and a final A.
		/// The checksum covers the text between $ and *, and the result ends with CRLF.
		/// </summary>
		protected internal virtual string getDummyRMC()
		{
			string s = "GPRMC,";
			s += m_hhmmss;
			s += ",A,";
			// Negative coordinates are written unsigned, as S and W.
			s = s + degToRmcDegMin(Math.abs(m_latitude)) + (m_latitude < 0 ? ",S," : ",N,");
			s = s + degToRmcDegMin(Math.abs(m_longitude)) + (m_longitude < 0 ? ",W," : ",E,");
			// 0.539956803 is the km/h-to-knots factor, so a speed of 10 gives "5.4".
			s = s + String.format("%03.1f", Double.valueOf(m_speed*0.539956803d)) + ",";
			s = s + String.format("%03.1f", Float.valueOf(m_track)) + ",";
			s = s + m_ddMMyy + ",";
			s = s + Short.toString(m_azi) + ",";
			s += "A,";
			return "$" + s + "*" + getCheckSum(s) + "\r\n";
		}

		/// <summary>
		/// Returns whole degrees followed by minutes padded to 16 characters with 13 decimals: 35.5
		/// gives "35" + "30.0000000000000", and minutes below 10 get a leading zero. It expects a
		/// non-negative value, which getDummyRMC ensures with Math.abs.
		/// </summary>
		protected internal virtual string degToRmcDegMin(double val)
		{
			int val_ab = (int) val;
			double val_cd = (val - val_ab)*60d;
			string val_efgh = String.format("%016.13f", Double.valueOf(val_cd));
			return Integer.toString(val_ab) + val_efgh;
		}

		/// <summary>
		/// XORs every character, as NMEA checksums do, and prints the result as two uppercase hex
		/// digits: "AB" gives 0x41 ^ 0x42 = "03".
		/// </summary>
		public virtual string getCheckSum(string msg)
		{
			int sum = 0;
			for (int i = 0; i < msg.Length; i++)
			{
				int a = msg[i];
				sum = (ushort)(sum^a);
			}
			return String.format("%02X", Integer.valueOf(sum));
		}

		/// <summary>
		/// Reverses the order of four hex byte pairs: "11223344" becomes "44332211". It needs at
		/// least eight characters and ignores any beyond them.
		/// </summary>
		protected internal virtual string flip4(string fmt)
		{
			string res = "";
			res += fmt[6];
			res += fmt[7];
			res += fmt[4];
			res += fmt[5];
			res += fmt[2];
			res += fmt[3];
			res += fmt[0];
			res += fmt[1];
			return res;
		}

		/// <summary>
		/// Reverses two hex byte pairs: "1122" becomes "2211".
		/// </summary>
		protected internal virtual string flip2(string fmt)
		{
			string res = "";
			res += fmt[2];
			res += fmt[3];
			res += fmt[0];
			res += fmt[1];
			return res;
		}

		/// <summary>
		/// Reverses eight hex byte pairs, for the 8-byte double.
		/// </summary>
		protected internal virtual string flip8(string fmt)
		{
			string res = "";
			res += fmt[14];
			res += fmt[15];
			res += fmt[12];
			res += fmt[13];
			res += fmt[10];
			res += fmt[11];
			res += fmt[8];
			res += fmt[9];
			res += fmt[6];
			res += fmt[7];
			res += fmt[4];
			res += fmt[5];
			res += fmt[2];
			res += fmt[3];
			res += fmt[0];
			res += fmt[1];
			return res;
		}

		/// <summary>
		/// Sets the two zip entry names shared by the dump and load methods.
		/// </summary>
		static MtkToDp3Converter()
		{
			m_mktdump_zip_inner_file = "info.txt";
			m_mktdump_zip_ary_file = "dump.txt";
		}
	}
}
