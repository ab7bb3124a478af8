namespace jp.mivalia.dp3x {

using System;
using System.Runtime.CompilerServices;

public class DbnConverter : java.lang.Object
{
	/// <summary>
	/// One header field: its name, its byte width, and the last value decoded for it.
	/// </summary>
	internal sealed class ParseInfo : java.lang.Object
	{
		internal jp.mivalia.dp3x.DbnConverter owner;

		public global::System.String key /* key */;
		public int size /* size */;
		public double val /* val */;

		internal ParseInfo(jp.mivalia.dp3x.DbnConverter _enclosing)
		{
			{
				this.owner = _enclosing;
				this.key /* key */ = "";
				this.size /* size */ = 0;
				this.val /* val */ = 0f;
			}
		}
	}

	/// <summary>
	/// Decodes one big-endian field of parse.size bytes and stores it in parse.val. Any width other
	/// than 1 to 4 reads nothing and yields 0.
	/// </summary>
	private double read(java.nio.ByteBuffer byteBuffer, java.io.RandomAccessFile br, jp.mivalia.dp3x.DbnConverter.ParseInfo parse) {
		{
			double result;
			((java.nio.Buffer)byteBuffer).rewind();
			((java.nio.Buffer)byteBuffer).clear();
			result = 0f;
			switch (parse.size /* size */)
			{
				case 1:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size /* size */);
						// Widths 1, 2 and 4 are read as signed values.
						result = (sbyte)byteBuffer.get();
						break;
					}
				}
				case 2:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size /* size */);
						result = byteBuffer.getShort();
						break;
					}
				}
				case 3:
				{
					{
						// Writing at offset 1 leaves byte 0 as zero, so getInt yields an unsigned
						// 24-bit value. For example, bytes 01 02 03 give 0x00010203, which is
						// 66051.
						br.read(byteBuffer.array(), 1, parse.size /* size */);
						result = byteBuffer.getInt();
						break;
					}
				}
				case 4:
				{
					{
						br.read(byteBuffer.array(), 0, parse.size /* size */);
						result = byteBuffer.getInt();
						break;
					}
				}
			}
			parse.val /* val */ = result;
			return result;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static int Crc(java.util.ArrayList data, int length, int polynomial)
	{
		{
			int c = 0;
			java.util.ArrayList ctmp = new java.util.ArrayList((java.util.Collection)data);
			for (int j = 0; j < length; j++)
			{
				{
					int a = ((java.lang.Integer)(object)ctmp.get(j)).intValue();
					c ^= a * 256;
					// The modulo keeps c to 16 bits after each shift or XOR.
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

	public virtual void parse(string filepath)
	{
		{
			java.io.File @in = new java.io.File(filepath);
			java.nio.ByteBuffer mByteBuffer2 = java.nio.ByteBuffer.allocate(16);
			mByteBuffer2.order(java.nio.ByteOrder.BIG_ENDIAN);
			// Matches header text such as "temp(2)": a name of 1 to 10 letters or underscores,
			// then a single-digit width.
			java.util.regex.Pattern keyPatter = java.util.regex.Pattern.compile("([a-zA-Z_]{1,10})\\((\\d)\\)");
			java.util.ArrayList dataFormat = new java.util.ArrayList();
			try
			{
				java.io.RandomAccessFile br = new java.io.RandomAccessFile(@in, "r");
				String s;
				while ((s = br.readLine()) != null)
				{
					String str1 = s;
					// Header lines are echoed until a line that is exactly "[DATA]". Fields keep
					// the order they appear in.
					if (!java.lang.String.instancehelper_matches(str1, "\\[DATA\\]"))
					{
						{
							java.lang.System.@out.print(str1);
							java.util.regex.Matcher m = keyPatter.matcher(java.lang.CharSequence.Cast(str1));
							if (m.find() == true && m.groupCount() == 2)
							{
								{
									java.lang.System.@out.print(" >> " + m.groupCount() + ":" + m.group(0) + "," + m.group(1) + "," + m.group(2));
									jp.mivalia.dp3x.DbnConverter.ParseInfo parseInfo = new jp.mivalia.dp3x.DbnConverter.ParseInfo(this);
									parseInfo.key /* key */ = m.group(1);
									parseInfo.size /* size */ = java.lang.Integer.parseInt(m.group(2));
									dataFormat.add((object)parseInfo);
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
				// Skips one byte after the marker line before the first field.
				br.seek(br.getFilePointer() + 1);
				int dataSize = 0;
				for (int i = 0; i < dataFormat.size(); i++)
				{
					// For example, widths 1, 2 and 4 sum to 7.
					dataSize += ((jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i)).size /* size */;
				}
				for (int i = 0; i < dataFormat.size(); i++)
				{
					{
						java.lang.System.@out.print(((jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i)).key /* key */ + ": ");
						double result = 0f;
						switch (((jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i)).size /* size */)
						{
							case 1:
							{
								result = read(mByteBuffer1, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i));
								break;
							}
							case 2:
							{
								result = read(mByteBuffer5, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i));
								break;
							}
							case 3:
							{
								result = read(mByteBuffer3, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i));
								break;
							}
							case 4:
							{
								result = read(mByteBuffer4, br, (jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(i));
								break;
							}
						}
						java.lang.System.@out.print(java.lang.String.format("%f ", new object[]{java.lang.Double.valueOf(result)}));
					}
				}
				// Rewinds to the skipped byte so the checksum bytes can be re-read.
				br.seek(br.getFilePointer() - dataSize - 1);
				int summ = 0;
				java.util.ArrayList crclist = new java.util.ArrayList();
				// Covers the skipped byte plus every field except the last one. For example, with
				// widths 1, 2 and 2 this is 5 - 2 + 1 = 4 bytes. The list needs at least one
				// field.
				for (int j = 0; j < dataSize - ((jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(dataFormat.size() - 1)).size /* size */ * 1 + 1; j++)
				{
					int data = br.read();
					summ += data;
					crclist.add((object)java.lang.Integer.valueOf(data));
				}
				// Tries each polynomial below 65535 and prints the first one whose CRC equals
				// 7872.
				for (int i = 0; i < 65535; i++)
				{
					int ccrc = Crc(crclist, crclist.size(), i);
					if (ccrc == 7872)
					{
						java.lang.System.@out.println("");
						java.lang.System.@out.println("match :" + i);
						break;
					}
				}
				int crc = Crc(crclist, crclist.size(), 562);
				// Prints the last field, then the byte sum kept to 16 bits, then the CRC using
				// polynomial 562.
				java.lang.System.@out.println("c:" + ((jp.mivalia.dp3x.DbnConverter.ParseInfo)(object)dataFormat.get(dataFormat.size() - 1)).val /* val */ + "," + (summ & 65535) + "," + crc);
				br.seek(br.getFilePointer() + 2L + 2L);
				br.close();
			}
			catch (java.io.FileNotFoundException e)
			{
				java.lang.Throwable.instancehelper_printStackTrace(e);
			}
			catch (java.io.IOException e)
			{
				java.lang.Throwable.instancehelper_printStackTrace(e);
			}
		}
	}
}
}
