/*
 * Turns NMEA text arriving in chunks into the latest position, speed, heading and UTC time.
 * appendMsg joins each chunk to the unfinished line kept from the previous call, verifies each
 * line's checksum and passes RMC sentences to parse, which overwrites the stored values.
 * getCrCarInfo and ToString report whatever the last successful parse left, so they give zeros
 * until a valid RMC sentence arrives.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace jp.mivalia.socket {

	using CrCarInfo = jp.mivalia.cr.model.CrCarInfo;
	using Matcher = java.util.regex.Matcher;
	using Pattern = java.util.regex.Pattern;
	using ArrayList = java.util.ArrayList;
	using Calendar = java.util.Calendar;
	using TimeZone = java.util.TimeZone;
	using SimpleDateFormat = java.text.SimpleDateFormat;

	/// <summary>
	/// <para>
	/// RMCをパースするクラス
	/// </para>
	/// <para>
	/// $GPRMC,045737.474,A,3856.698356,N,14445.108402,E,74.30,47.04,050413,7.7,W,A*27
	/// </para>
	/// <para>
	/// 0 $GPRMC 1 時刻 2 測位有効 3 緯度 4 北緯 5 経度 6 東経 7 対地速度 8 方位 9 年月日 10 オプション有効
	/// </para>
	/// <para>
	/// オプション: 磁北偏差、東経西経確認文字、測位モード
	/// </para>
	/// </summary>
	public class RmcParser : object {
		private int SENTENCE_SIZE = 13;
		private SimpleDateFormat sdf = new SimpleDateFormat("yyyy/MM/dd hh:mm:ss.S");
		internal ArrayList m_GpsSplit;
		internal Pattern pattern;
		private string m_restmsg = "";
		internal Calendar m_time;
		internal long m_millisec;
		internal long m_LonX128;
		internal long m_LatY128;
		internal short m_SpdKmhx10;
		internal short m_DirectionDeg;
		internal long m_date;
		internal long m_timex10;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RmcParser() {
			this.m_GpsSplit = new ArrayList();
			for (int i = 0; i < this.SENTENCE_SIZE; i++) {
				this.m_GpsSplit.add("");
			}
			this.pattern = Pattern.compile("\\*[0-9A-F]{2}");
			this.m_restmsg = "";
			this.m_time = Calendar.getInstance(TimeZone.getTimeZone("UTC"));
			// Zeroing the UTC calendar once keeps its millisecond field at 0, since parse sets
			// only year through second and adds tenths itself.
			this.m_time.setTimeInMillis(0L);
		}

		/// <summary>
		/// メッセージを受け取り、分割して処理する
		/// </summary>
		/// <param name="msg"> メッセージ </param>
		public virtual void appendMsg(string msg) {
			if (this.m_restmsg.Length > 0) {
				msg = this.m_restmsg + msg;
			}
			this.m_restmsg = "";
			string[] strArray = msg.Split(new string[] {"\r\n"}, StringSplitOptions.None);
			int count = strArray.Length;
			// Empty pieces left by a final CRLF are dropped, so input ending in a complete line
			// leaves no remainder.
			if (count > 1) {
				while (count > 0 && strArray[count - 1].Length == 0) {
					count--;
				}
			}
			for (int j = 0; j < count; j++) {
				Matcher matcher = this.pattern.matcher(strArray[j]);
				if (matcher.find()) {
					int sum = 0;
					// The checksum is the XOR of every character before the first '*', skipping
					// '$', compared with the line's last two characters.
					for (int k = 0; k < strArray[j].Length; k++) {
						int c = strArray[j][k];
						if (c != 0x24) {
							if (c == 0x2a) {
								break;
							}
							sum = (ushort)(sum ^ c);
						}
					}
					string str = Regex.Replace(new StringBuilder().Append(strArray[j][strArray[j].Length - 2]).Append(strArray[j][strArray[j].Length - 1]).ToString(), "^0", "");
					try {
						int check = (ushort) Convert.ToInt32(str, 16);
						// A mismatch or an unreadable checksum ends processing of the whole chunk,
						// so later lines in it are dropped.
						if (sum != check) {
							return;
						}
					} catch (Exception) {
						return;
					}
					if (strArray[j].Contains("RMC")) {
						// The character before '*' is the mode field; 'N' also ends processing of
						// the chunk.
						if (strArray[j][strArray[j].Length - 4] == 'N') {
							return;
						}
						this.parse(strArray[j]);
					}
				} else if (j == count - 1) {
					// Only the last line can be incomplete and is kept; an earlier one is dropped.
					this.m_restmsg = strArray[j];
				}
			}
		}

		/// <summary>
		/// CrCarInfoに変換して戻す
		/// </summary>
		/// <returns> CrCarInfo </returns>
		public virtual CrCarInfo getCrCarInfo() {
			CrCarInfo info = new CrCarInfo();
			info.setUnixtime(this.m_millisec);
			info.setLonX128(this.m_LonX128);
			info.setLatY128(this.m_LatY128);
			// Speed is stored in tenths, so 1376 becomes 137.6, and the same value fills both
			// speed fields.
			info.setSpdKmh(this.m_SpdKmhx10 / 10f);
			info.setCtrl_sp(this.m_SpdKmhx10 / 10f);
			info.setDeg(this.m_DirectionDeg);
			return info;
		}

		/// <summary>
		/// RMC文をパースする
		/// </summary>
		/// <param name="sentence"> RMC文 </param>
		private void parse(string sentence) {
			string[] strArray = sentence.Split(',');
			// At least 13 comma-separated fields are required, and the status field at index 2 is
			// not checked. An exception leaves the values set before it updated and the rest from
			// the previous sentence.
			if (strArray.Length >= this.SENTENCE_SIZE) {
				try {
					// Example: latitude 3856.698356 is 38 + 56.698356 / 60 ≈ 38.944973 degrees,
					// which times 460800 truncates to about 17945843.
					this.m_LonX128 = (long) (460800.0 * this.convGpsTxtToKmlDeg(strArray[5]));
					if (strArray[6].CompareTo("W") == 0) {
						this.m_LonX128 *= -1;
					}
					this.m_LatY128 = (long) (460800.0 * this.convGpsTxtToKmlDeg(strArray[3]));
					if (strArray[4].CompareTo("S") == 0) {
						this.m_LatY128 *= -1;
					}
					// Knots to km/h times 10. Example: 74.30 kn gives 1376. An empty speed or course,
					// as sent while standing, reads as 0.
					this.m_SpdKmhx10 = (short) (double.Parse("0" + strArray[7], CultureInfo.InvariantCulture) * 1.852 * 10.0);
					this.m_DirectionDeg = (short) double.Parse("0" + strArray[8], CultureInfo.InvariantCulture);
					this.m_date = long.Parse(strArray[9], CultureInfo.InvariantCulture);
					this.m_timex10 = (long) (double.Parse(Regex.Replace(strArray[1], "^0", ""), CultureInfo.InvariantCulture) * 10.0);
					// The date field is ddmmyy: dividing by 10000 gives the day, the remainder
					// divided by 100 gives the month, and the last two digits plus 2000 give the
					// year.
					int day = (int) this.m_date / 0x2710;
					int month = (int) ((this.m_date - (day * 0x2710)) / ((long) 100));
					int year = ((int) (this.m_date - (day * 0x2710))) - (month * 100);
					year += 0x7d0;
					// Example: time 045737.474 becomes 457374 tenths, giving hour 4, minute 57,
					// second 37 and tenth 4, so 400 ms are added; digits past the tenth are lost.
					int hour = (int) this.m_timex10 / 0x186a0;
					int minute = (int) ((this.m_timex10 - (hour * 0x186a0)) / ((long) 0x3e8));
					int second = (int) ((this.m_timex10 - (hour * 0x186a0)) - (minute * 0x3e8)) / 10;
					int tenth = (int) (((this.m_timex10 - (hour * 0x186a0)) - (minute * 0x3e8)) - (second * 10L));
					this.m_time.set(year, month - 1, day, hour, minute, second);
					this.m_millisec = this.m_time.getTimeInMillis();
					this.m_millisec += tenth * 100;
				} catch (Exception) {
				}
			}
		}

		/// <summary>
		/// 度分形式(dddmm.mmmm)の文字列を度に変換する
		/// </summary>
		/// <param name="text"> 度分形式の文字列 </param>
		/// <returns> 度 </returns>
		private double convGpsTxtToKmlDeg(string text) {
			double value = double.Parse(text, CultureInfo.InvariantCulture);
			// The integer part divided by 100 gives whole degrees and the rest is minutes; text
			// that is not a number throws, and parse catches it.
			long deg = (long)(value / 100.0);
			double min = value - (deg * 100.0);
			min /= 60.0;
			return ((deg + min));
		}

		public override string ToString() {
			// Epoch milliseconds, longitude, latitude, speed in tenths of km/h and heading,
			// separated by commas.
			return new StringBuilder().Append(this.m_millisec).Append(",").Append(this.m_LonX128).Append(",").Append(this.m_LatY128).Append(",").Append(this.m_SpdKmhx10).Append(",").Append(this.m_DirectionDeg).ToString();
		}
	}

}
