/*
 * Holds one marker segment as two endpoints in arc-seconds times 128, parsed from comma-separated
 * text given either in degrees or as already-scaled integers, with an optional direction pair.
 * getCrossTime passes the segment and two consecutive RMC fixes to the FLSingleton instance, then
 * stores the crossing time, crossing point, both distances and the later fix's index on this
 * object. A private field keeps the later fix's time, so a call whose first fix is that same fix
 * reports no crossing and a crossing is not found again on the next fix pair. All state sits in
 * mutable fields, which copy transfers one by one.
 */
namespace jp.mivalia.qualator.gpsutils
{
	using System;
	using System.Globalization;

	using Calendar = java.util.Calendar;

	/// <summary>
	/// キロポストデータ1行を表すオブジェクト。
	/// 起終点座標(秒*128値）と車線一致度(0-255, 255で不明）
	/// 値-1は Pecオブジェクトが未セットであることを表す
	/// </summary>
	public class Pec : object
	{

		/// <summary>
		/// Stays -1 unless the id-prefixed constructor parses a leading id.
		/// </summary>
		public int mPecId = -1;
		/// <summary>
		/// One degree is 3600 * 128 = 460800 units in these fields.
		/// </summary>
		public long mLonX1_128 = 0; // 始点経度秒*128, 未正規化
		public long mLatY1_128 = 0; // 始点緯度秒*128
		public long mLonX2_128 = 0; // 終点経度秒*128
		public long mLatY2_128 = 0; // 終点緯度秒*128
		public long mLonXC_128 = 0; // 中点経度秒*128
		public long mLatYC_128 = 0; // 中点緯度秒*128
		public long mLonXCross_128 = 0; // 交差点経度秒*128
		public long mLatYCross_128 = 0; // 交差点緯度秒*128
		public double mLenFrom2Cross = -1.0; // 始点 - 交差点間の距離（秒）
		public double mLenCross2To = -1.0; // 終点 - 交差点間の距離（秒）
		/// <summary>
		/// Written by getCrossTime; -1 means the last check found no crossing.
		/// </summary>
		public double mCrossTimeMillis = -1.0; // 交差時刻（グローバルミリ秒） 
		public int mCrossToIndex = -1; // 交差時刻が属するRMCインデックス
		public short mDirection = NODEF; // 車線一致度
		public short mDirWidth = NODEF;
		public const short NODEF = -1;

		public const int ORIGIN = 0; // オリジンプロット
		public const int PEC = 1; // 通常のプロット
		public const int CTRL_LINE = 2; // 制御線

		public int mMode = Pec.PEC;

		// 以下ライブラリ内で利用

		private int mPreCrossToTimeX10 = -1;

		/// <summary>
		/// Overwrites every field of 'to', including the private previous-crossing time, so a copy
		/// also skips the same fix pair in getCrossTime.
		/// </summary>
		public static void copy(Pec from, Pec to)
		{
			to.mPecId = from.mPecId;
			to.mPreCrossToTimeX10 = from.mPreCrossToTimeX10;
			to.mLonX1_128 = from.mLonX1_128;
			to.mLatY1_128 = from.mLatY1_128;
			to.mLonX2_128 = from.mLonX2_128;
			to.mLatY2_128 = from.mLatY2_128;
			to.mLonXC_128 = from.mLonXC_128;
			to.mLatYC_128 = from.mLatYC_128;
			to.mLonXCross_128 = from.mLonXCross_128;
			to.mLatYCross_128 = from.mLatYCross_128;
			to.mDirection = from.mDirection;
			to.mDirWidth = from.mDirWidth;
			to.mMode = from.mMode;
			to.mLenFrom2Cross = (double)from.mLenFrom2Cross;
			to.mLenCross2To = (double)from.mLenCross2To;
			to.mCrossToIndex = from.mCrossToIndex;
			to.mCrossTimeMillis = (double)from.mCrossTimeMillis;
		}

		public virtual void setPecByString(string pec)
		{
			if (pec == null)
			{
				return;
			}
			if (pec.Length == 0)
			{
				return;
			}

			// Trailing commas are dropped first, so "a,b,c,d,," gives four items; with fewer than
			// four items nothing is changed.
			string[] ss = pec.TrimEnd(',').Split(',');
			if (ss.Length < 4)
			{
				return;
			}
			// 度により指定される場合
			if (pec.Contains("."))
			{
				// The dot test runs on the whole line, so a dot anywhere, even in a direction
				// field, selects degree parsing; a coordinate that fails to parse throws out of
				// this method.
				setPecByDeg(double.Parse(ss[0], CultureInfo.InvariantCulture), double.Parse(ss[1], CultureInfo.InvariantCulture), double.Parse(ss[2], CultureInfo.InvariantCulture), double.Parse(ss[3], CultureInfo.InvariantCulture));
			}
			// そうでない場合は128ずれさせて位置精度を上げる
			else
			{
				setPecBy128(long.Parse(ss[0], CultureInfo.InvariantCulture), long.Parse(ss[1], CultureInfo.InvariantCulture), long.Parse(ss[2], CultureInfo.InvariantCulture), long.Parse(ss[3], CultureInfo.InvariantCulture));
			}
			// Directions are read only when both fields exist; if either fails to parse, both
			// become NODEF, and with fewer than six fields the earlier values are kept.
			if (ss.Length >= 6)
			{
				try
				{
					mDirection = short.Parse(ss[4], CultureInfo.InvariantCulture);
					mDirWidth = short.Parse(ss[5], CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is OverflowException)
				{
					mDirection = NODEF;
					mDirWidth = NODEF;
				}
			}

		}

		private void calcCenterPoint()
		{
			// Integer division truncates, so endpoints 5 and 8 give a midpoint of 6.
			mLonXC_128 = (mLonX1_128 + mLonX2_128) / 2;
			mLatYC_128 = (mLatY1_128 + mLatY2_128) / 2;
		}

		public virtual void setPecByDeg(double degLonX1, double degLatY1, double degLonX2, double degLatY2)
		{
			// The cast truncates toward zero, so 139.5 degrees becomes 139.5 * 460800 = 64281600.
			mLonX1_128 = (long)(degLonX1 * 128.0 * 3600.0);
			mLatY1_128 = (long)(degLatY1 * 128.0 * 3600.0);
			mLonX2_128 = (long)(degLonX2 * 128.0 * 3600.0);
			mLatY2_128 = (long)(degLatY2 * 128.0 * 3600.0);
			calcCenterPoint();
		}

		public virtual void setPecBy128(long lonX1_128, long latY1_128, long lonX2_128, long latY2_128)
		{
			mLonX1_128 = lonX1_128;
			mLatY1_128 = latY1_128;
			mLonX2_128 = lonX2_128;
			mLatY2_128 = latY2_128;
			calcCenterPoint();
		}

		public Pec()
		{
		}

		public Pec(Pec pec)
		{
			copy(pec, this);
		}

		public Pec(string pec)
		{
			setPecByString(pec);
		}
		public Pec(string pec, bool isDvp)
		{
			if (isDvp)
			{
				// Splits off only the leading id so the remaining text is parsed as an ordinary
				// marker line; a line with no comma sets no points.
				string[] ss = pec.Split(new[] { ',' }, 2);
				try
				{
					mPecId = int.Parse(ss[0], CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is OverflowException)
				{
					mPecId = -1;
				}
				setPecByString(ss.Length > 1 ? ss[1] : null);

			}
			else
			{
				setPecByString(pec);
			}
		}
		public static string getCrossHHMMSSString(double millis)
		{
			string rval = "";
			Calendar calForCross = Calendar.getInstance();
			calForCross.setTimeInMillis((long)millis);
			// Calendar.getInstance uses the default time zone, so the hours are local time, not
			// UTC.
			rval += string.Format("{0:D2}:{1:D2}:{2:D2}", calForCross.get(Calendar.HOUR_OF_DAY), calForCross.get(Calendar.MINUTE), calForCross.get(Calendar.SECOND));
			return rval;
		}

		// 交差判定実施後の該当 mCrossTimeMillis の値によって判定することもできる
		public static double timeDiffMillsec(Pec from, Pec to)
		{
			// Positive when 'to' was crossed later; only meaningful after both objects got a valid
			// crossing time.
			return to.mCrossTimeMillis - from.mCrossTimeMillis;
		}

		/// <summary>
		/// Pec データ(線分）と RMC 座標（線分）の交差を取り、交差時刻を求める（順方向）
		/// 交差しない場合は -1 *
		/// 第一引数（rmcFrom）の線分に第二引数（rmcTo）の線分が交差し始めた時刻を戻す。
		/// 交差判定結果によっては、以下の値を利用者から参照可能
		///  mLonXCross_128, mLatYCross_128 -- 交差点座標
		///  mLenCross2To -- 交差点からRMC座標までの距離
		///  mLenFrom2Cross -- RMC座標から交差点までの距離
		/// </summary>
		/// <param name="rmcFrom">進行方向Rmc座標(起点側)</param>
		/// <param name="rmcTo">進行方向Rmc座標(終点側)</param>
		/// <returns>交差時刻（unixtime秒x1000）</returns>
		public virtual double getCrossTime(AsGpsRmcLeaf rmcFrom, AsGpsRmcLeaf rmcTo)
		{
			FLSingleton fls = FLSingleton.getInstance();
			// A fix pair whose first fix is where the previous crossing ended is skipped and
			// treated as no crossing.
			if (mPreCrossToTimeX10 != rmcFrom.m_timex10)
			{
				mCrossTimeMillis = (double)fls.getCrossTime(rmcFrom, rmcTo, mLonX1_128, mLatY1_128, mLonX2_128, mLatY2_128);
			}
			else
			{
				mCrossTimeMillis = -1.0;
			}
			// Zero and negative results both count as no crossing.
			if (mCrossTimeMillis > 0)
			{
				mLonXCross_128 = fls.getCrossPointLonX128();
				mLatYCross_128 = fls.getCrossPointLatY128();
				mLenFrom2Cross = (double)FLSingleton.getLineLength128(rmcFrom.m_LonX128, rmcFrom.m_LatY128, mLonXCross_128, mLatYCross_128);
				mLenCross2To = (double)FLSingleton.getLineLength128(rmcTo.m_LonX128, rmcTo.m_LatY128, mLonXCross_128, mLatYCross_128);
				mCrossToIndex = rmcTo.getIndex();
				// Remembers the later fix so the pair that starts there is skipped next time.
				mPreCrossToTimeX10 = rmcTo.m_timex10;
			}
			else
			{
				mLenFrom2Cross = (double)-1.0;
				mLenCross2To = (double)-1.0;
				mCrossToIndex = -1;
				// Clearing this lets the next call check any pair again.
				mPreCrossToTimeX10 = -1;
			}
			return mCrossTimeMillis;
		}
	}

}
