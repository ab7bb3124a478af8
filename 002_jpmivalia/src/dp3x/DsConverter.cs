/*
 * Dumps a binary file of fixed-size records to standard output as decimal numbers, one line per
 * record. parse reads each record through readbin, which assembles unsigned little-endian
 * integers. It stops at the first end of file and leaves an incomplete last record without a line
 * break.
 */
using System;

namespace jp.mivalia.dp3x {

	using BufferedInputStream = java.io.BufferedInputStream;
	using File = java.io.File;
	using FileInputStream = java.io.FileInputStream;
	using FileNotFoundException = java.io.FileNotFoundException;
	using IOException = java.io.IOException;

	public class DsConverter : object {
		/// <summary>
		/// バイナリを読み込む </summary>
		/// <param name="is"> 入力ストリーム </param>
		/// <param name="len"> バイト数 </param>
		/// <returns> 値（終端に達した場合は-1） </returns>
		/// <exception cref="IOException"> 入力例外 </exception>
		private double readbin(BufferedInputStream @is, int len) {
			double result = 0.0;
			for (int i = 0; i < len; i++) {
				int b = @is.read();
				if (b < 0) {
					return -1.0;
				}
				result += b * Math.Pow(2.0, 8 * i);
			}
			return result;
		}

		/// <summary>
		/// ログを読み込み、変換して標準出力に出力する
		/// </summary>
		/// <param name="filepath"> ログファイルのパス </param>
		public virtual void parse(string filepath) {
			File file = new File(filepath);
			BufferedInputStream bufferedInputStream = null;
			try {
				bufferedInputStream = new BufferedInputStream(new FileInputStream(file));
				int truncated = 0;
				// Each record is 8 + 4 + 4 bytes followed by seven 16-byte groups, 128 bytes in
				// all.
				while (true) {
					double value = this.readbin(bufferedInputStream, 8);
					if (value < 0.0) {
						break;
					}
					java.lang.System.@out.print(java.lang.String.format("%f ", new object[] {java.lang.Double.valueOf(value)}));
					value = this.readbin(bufferedInputStream, 4);
					if (value < 0.0) {
						break;
					}
					java.lang.System.@out.print(java.lang.String.format("%f ", new object[] {java.lang.Double.valueOf(value)}));
					value = this.readbin(bufferedInputStream, 4);
					if (value < 0.0) {
						break;
					}
					java.lang.System.@out.print(java.lang.String.format("%f ", new object[] {java.lang.Double.valueOf(value)}));
					for (int i = 0; i < 7; i++) {
						double mantissa = this.readbin(bufferedInputStream, 8);
						if (mantissa < 0.0) {
							// The flag lets the outer loop stop too, since this break leaves only
							// the inner loop.
							truncated = 1;
							break;
						}
						double exponent = this.readbin(bufferedInputStream, 2);
						if (exponent < 0.0) {
							truncated = 1;
							break;
						}
						// A 64-bit mantissa and a 16-bit field of the sign bit and an exponent with
						// bias 16384; the extra 62 scales the integer mantissa into a fraction.
						double converted = (exponent >= 32768.0 ? -mantissa : mantissa) * Math.Pow(2.0, exponent % 32768.0 - 16384.0 - 62.0);
						java.lang.System.@out.print(java.lang.String.format("%f ", new object[] {java.lang.Double.valueOf(converted)}));
						// The remaining 6 bytes of each group are read and discarded.
						value = this.readbin(bufferedInputStream, 6);
						if (value < 0.0) {
							truncated = 1;
							break;
						}
					}
					if (truncated != 0) {
						break;
					}
					java.lang.System.@out.println();
				}
			} catch (FileNotFoundException e) {
				e.printStackTrace();
			} catch (IOException e) {
				e.printStackTrace();
			} finally {
				if (bufferedInputStream != null) {
					bufferedInputStream.close();
				}
			}
		}
	}

}
