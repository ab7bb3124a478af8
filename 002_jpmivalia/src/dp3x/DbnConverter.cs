/*
 * Reads a log file made of text header lines followed by fixed-size binary records, and turns each
 * record into a CrCarInfo sample. parse reads the header up to a "[DATA]" line, collecting the
 * record layout from name(size) fields and taking any dd/mm/yyyy date. It then reads big-endian
 * records while a whole record still fits. read decodes each field into its ParseInfo, toCrCarInfo
 * snapshots the values, and getCrCarInfo hands the samples out in order. Crc is a standalone
 * 16-bit checksum.
 */
namespace jp.mivalia.dp3x {

using System;
using System.Runtime.CompilerServices;

public class DbnConverter : java.lang.Object
{
	/// <summary>
	/// One field of the record layout: key is the header name, size its byte width (one digit), and
	/// val the value last decoded, overwritten by every record.
	/// </summary>
	internal sealed class ParseInfo : java.lang.Object
	{
		internal jp.mivalia.dp3x.DbnConverter owner;

		public global::System.String key;
		public int size;
		public double val;

		internal ParseInfo(jp.mivalia.dp3x.DbnConverter _enclosing)
		{
			{
				this.owner = _enclosing;
				this.key = "";
				this.size = 0;
				this.val = 0f;
			}
		}
	}

	/// <summary>
	/// Decodes the next parse.size bytes as a big-endian integer, stores it in parse.val and
	/// returns it; any size other than 1–4 reads nothing and sets val to 0.
	/// </summary>
	private double read(java.nio.ByteBuffer byteBuffer, java.io.RandomAccessFile br, jp.mivalia.dp3x.DbnConverter.ParseInfo parse) {
		{
			double result;
			((java.nio.Buffer)byteBuffer).rewind();
			((java.nio.Buffer)byteBuffer).clear();
			result = 0f;
			switch (parse.size)
			{
				case 1:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size);
						result = (sbyte)byteBuffer.get();
						break;
					}
				}
				case 2:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size);
						result = byteBuffer.getShort();
						break;
					}
				}
				case 3:
				{
					{
						// Bytes land in positions 1–3, and byte 0 is never written and stays 0, so
						// 3-byte values are unsigned: 01 02 03 gives 66051 and FF FF FF gives
						// 16777215, not -1. Sizes 1, 2 and 4 are signed.
						br.read(byteBuffer.array(), 1, parse.size);
						result = byteBuffer.getInt();
						break;
					}
				}
				case 4:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size);
						result = byteBuffer.getInt();
						break;
					}
				}
			}
			parse.val = result;
			return result;
		}
	}

	/// <summary>
	/// MSB-first 16-bit CRC with initial value 0 over the first length Integers of data, each taken
	/// as a byte. Example: data [1] with polynomial 0x1021 gives c = 0x0100, and seven plain shifts
	/// make it 0x8000; the eighth shift gives 0x10000 ^ 0x1021, trimmed to 0x1021.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static int Crc(java.util.ArrayList data, int length, int polynomial)
	{
		{
			int c = 0;
			java.util.ArrayList ctmp = new java.util.ArrayList(data);
			for (int j = 0; j < length; j++)
			{
				{
					int a = ((java.lang.Integer)ctmp.get(j)).intValue();
					c ^= a * 256;
					c = c % 65536;
					for (int i = 8; i > 0; i += -1)
					{
						{
							if ((c & 32768) == 32768)
							{
								{
									c *= 2;
									c ^= polynomial;
									c = c % 65536;
								}
							}
							else
							{
								{
									c *= 2;
									c = c % 65536;
								}
							}
						}
					}
				}
			}
			return c;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public DbnConverter()
	{
	}

	private java.util.ArrayList records = new java.util.ArrayList();
	/// <summary>
	/// day and lastTime carry the current date and the previous time of day between records, so
	/// unixtime can see a midnight rollover.
	/// </summary>
	private DateTime day;
	private long lastTime;
	private int next;

	/// <summary>
	/// One record as a sample, channels by header name: time (UTC, 1/100 s since midnight, of the
	/// date in the header or else the file's day), lat and long (minutes x 100000, long positive
	/// west, as Racelogic logs it), velocity (km/h x 100), heading (degrees x 100), height (m x 100).
	/// </summary>
	private jp.mivalia.cr.model.CrCarInfo toCrCarInfo(java.util.ArrayList dataFormat)
	{
		// Keys match case-insensitively and unknown ones are skipped; since unixtime updates day
		// and lastTime, records must be converted in file order. Example: lat 210000000 is 2100
		// minutes = 35 degrees = 16128000; long -834000000 becomes +64051200.
		jp.mivalia.cr.model.CrCarInfo ci = new jp.mivalia.cr.model.CrCarInfo();
		for (int i = 0; i < dataFormat.size(); i++)
		{
			jp.mivalia.dp3x.DbnConverter.ParseInfo p = (jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i);
			switch (p.key.ToLowerInvariant())
			{
				case "time": ci.setUnixtime(unixtime(ref day, ref lastTime, (long)p.val * 10L)); break;
				case "lat": ci.setLatY128((long)Math.Round(p.val / 100000.0 / 60.0 * 460800.0)); break;
				case "long": ci.setLonX128((long)Math.Round(-p.val / 100000.0 / 60.0 * 460800.0)); break;
				case "velocity": ci.setSpdKmh((float)(p.val / 100.0)); break;
				case "heading": ci.setDeg((int)(p.val / 100.0)); break;
				case "height": ci.setHeight((float)(p.val / 100.0)); break;
			}
		}
		return ci;
	}

	/// <summary>
	/// The date of a "dd/mm/yyyy" in a header line, else day.
	/// </summary>
	internal static DateTime headerDay(string line, DateTime day)
	{
		global::System.Text.RegularExpressions.Match d = global::System.Text.RegularExpressions.Regex.Match(line, "(\\d{1,2})/(\\d{1,2})/(\\d{4})");
		// Group 1 is the day and group 2 the month; a match that is no real date, such as 31/02,
		// makes the DateTime constructor throw.
		return d.Success ? new DateTime(int.Parse(d.Groups[3].Value), int.Parse(d.Groups[2].Value), int.Parse(d.Groups[1].Value), 0, 0, 0, DateTimeKind.Utc) : day;
	}

	/// <summary>
	/// UTC ms of the time of day t (ms) on day; a time of day going back by more than half a day
	/// is the next day.
	/// </summary>
	internal static long unixtime(ref DateTime day, ref long lastTime, long t)
	{
		// lastTime is -1 before the first record, so no rollover test then. After 86000000 ms, a
		// time of 1000000 is below 86000000 - 43200000, so day advances; a step back of a few
		// seconds does not.
		if (lastTime >= 0 && t < lastTime - 43200000L)
			day = day.AddDays(1);
		lastTime = t;
		return (long)(day - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + t;
	}

	/// <summary>
	/// The next record that parse loaded, or null after the last.
	/// </summary>
	public virtual jp.mivalia.cr.model.CrCarInfo getCrCarInfo()
	{
		if (next >= records.size())
			return null;
		return (jp.mivalia.cr.model.CrCarInfo)records.get(next++);
	}

	/// <summary>
	/// next is not reset, so getCrCarInfo returns null until parse runs again.
	/// </summary>
	public virtual void close()
	{
		records.clear();
	}

	/// <summary>
	/// Resets all state, defaulting day to the file's last-write UTC date. I/O errors are printed
	/// and swallowed, keeping the samples read so far.
	/// </summary>
	public virtual void parse(string filepath)
	{
		{
			java.io.File @in = new java.io.File(filepath);
			java.nio.ByteBuffer mByteBuffer2 = java.nio.ByteBuffer.allocate(16);
			mByteBuffer2.order(java.nio.ByteOrder.BIG_ENDIAN);
			java.util.regex.Pattern keyPatter = java.util.regex.Pattern.compile("([a-zA-Z_]{1,10})\\((\\d)\\)");
			java.util.ArrayList dataFormat = new java.util.ArrayList();
			records = new java.util.ArrayList();
			day = global::System.IO.File.GetLastWriteTimeUtc(filepath).Date;
			lastTime = -1;
			next = 0;
			java.io.RandomAccessFile br = null;
			try
			{
				br = new java.io.RandomAccessFile(@in, "r");
				String s;
				while ((s = br.readLine()) != null)
				{
					if (!java.lang.String.instancehelper_matches(s, "\\[DATA\\]"))
					{
						{
							java.lang.System.@out.print(s);
							day = headerDay(s, day);
							java.util.regex.Matcher m = keyPatter.matcher(java.lang.CharSequence.Cast(s));
							// Only the first name(digit) on a line counts; header order must match
							// the byte order inside a record.
							if (m.find() == true && m.groupCount() == 2)
							{
								{
									java.lang.System.@out.print(" >> " + m.groupCount() + ":" + m.group(0) + "," + m.group(1) + "," + m.group(2));
									jp.mivalia.dp3x.DbnConverter.ParseInfo parseInfo = new jp.mivalia.dp3x.DbnConverter.ParseInfo(this);
									parseInfo.key = m.group(1);
									parseInfo.size = java.lang.Integer.parseInt(m.group(2));
									dataFormat.add(parseInfo);
								}
							}
							java.lang.System.@out.println();
						}
					}
					else
					{
						{
							break;
						}
					}
				}
				java.nio.ByteBuffer mByteBuffer1 = java.nio.ByteBuffer.allocate(1);
				java.nio.ByteBuffer mByteBuffer5 = java.nio.ByteBuffer.allocate(2);
				java.nio.ByteBuffer mByteBuffer3 = java.nio.ByteBuffer.allocate(4);
				java.nio.ByteBuffer mByteBuffer4 = java.nio.ByteBuffer.allocate(4);
				mByteBuffer1.order(java.nio.ByteOrder.BIG_ENDIAN);
				mByteBuffer5.order(java.nio.ByteOrder.BIG_ENDIAN);
				mByteBuffer3.order(java.nio.ByteOrder.BIG_ENDIAN);
				mByteBuffer4.order(java.nio.ByteOrder.BIG_ENDIAN);
				// Skips one more byte after the "[DATA]" line.
				br.seek(br.getFilePointer() + 1);
				int dataSize = 0;
				for (int i = 0; i < dataFormat.size(); i++)
				{
					dataSize += ((jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i)).size;
				}
				// Records of the header's fields follow back to back up to the end of the file.
				while (dataSize > 0 && br.getFilePointer() + dataSize <= br.length())
				{
				// Fields are read in header order; a trailing partial record is left unread.
				for (int i = 0; i < dataFormat.size(); i++)
				{
					{
						double result = 0f;
						switch (((jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i)).size)
						{
							case 1:
							{
								result = read(mByteBuffer1, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i));
								break;
							}
							case 2:
							{
								result = read(mByteBuffer5, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i));
								break;
							}
							case 3:
							{
								result = read(mByteBuffer3, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i));
								break;
							}
							case 4:
							{
								result = read(mByteBuffer4, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)dataFormat.get(i));
								break;
							}
						}
					}
				}
				records.add(toCrCarInfo(dataFormat));
				}
			}
			catch (java.io.FileNotFoundException e)
			{
				java.lang.Throwable.instancehelper_printStackTrace(e);
			}
			catch (java.io.IOException e)
			{
				java.lang.Throwable.instancehelper_printStackTrace(e);
			}
			finally
			{
				if (br != null)
				{
					br.close();
				}
			}
		}
	}
}
}
