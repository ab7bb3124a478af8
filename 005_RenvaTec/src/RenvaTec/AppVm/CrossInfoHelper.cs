/*
 * Finds where recorded track samples cross timing lines and turns those crossings into
 * interpolated times and lap segments. parsePecStringDvp parses the lines from comma-separated
 * text into metric arrays relative to the recording origin and stores them in pecByMetricList,
 * which every query method reads. getCrossInfoByM does the core work for one pair of consecutive
 * samples: it tests segment intersection, checks travel direction, and estimates the crossing time
 * from speed assuming constant acceleration. The list, last-sample and lap methods call it across
 * samples. prepareLaptimer must run before getLastCrossInfoForLaptimer.
 */
using System;

using System.Collections.Generic;

using System.Linq;



using RenvaTec.Data.Binary;

using RenvaTec.Data;



namespace RenvaTec.AppVm {
	public class CrossInfoHelper {

		QuavoZa.InnerDataList inner;

		public int idxMetX { get; private set; } = -1;

		public int idxMetY { get; private set; } = -1;

		public int idxSpd { get; private set; } = -1;

		public int idxProgTime { get; private set; } = -1;

		/// <summary>
		/// Each entry is [line id, x1, y1, x2, y2, element 5, element 6], with endpoints in metres
		/// from the origin; it stays null until parsePecStringDvp runs.
		/// </summary>
		public List<float[]> pecByMetricList { get; private set; }

		public int preCrossPecId { get; private set; }

		public int maxPedId { get; private set; }

		/// <summary>
		/// Position in pecByMetricList of the first line whose id is 0; prepareLaptimer sets it.
		/// </summary>
		int orgPecIndex = -1;

		public CrossInfoHelper(QuavoZa.InnerDataList innr, List<string> pecStringList = null) {

			this.preCrossPecId = -1;

			this.maxPedId = -1;

			this.inner = innr;

			this.idxMetX = innr.getIndex("xMetric[m]");

			this.idxMetY = innr.getIndex("yMetric[m]");

			this.idxProgTime = innr.getIndex("progtime[ms]");

			this.idxSpd = innr.getIndex("Speed(GPS)[km/h]");

			if (pecStringList != null) {

				parsePecStringDvp(pecStringList);

			}

		}

		/// <summary>
		/// Returns the crossing time of every sample pair that crosses the first line whose id
		/// equals index, in recording order; an unknown id gives an empty list.
		/// </summary>
		public List<float> getCrossTimeMsList(int index = 0) {

			var resList = new List<float>();

			var cnt = inner.data.Count;

			float[] pedInfoArr = null;

			foreach (var asMetric in pecByMetricList) {

				if (asMetric[0] != index) { continue; }

				pedInfoArr = asMetric;

				break;

			}

			if (pedInfoArr == null) {

				return resList;

			}

			// The loop stops at cnt - 2 because each step pairs sample i with sample i + 1.
			for (int i = 0; i < cnt - 1; i++) {

				var tc = getCrossInfoByM(i, pedInfoArr);

				if (float.IsNaN(tc)) { continue; }

				resList.Add(tc);

			}

			return resList;

		}

		public void prepareLaptimer() {

			for (int i = 0; i < pecByMetricList.Count; i++) {

				if (pecByMetricList[i][0] == 0) {

					orgPecIndex = i;

					break;

				}

			}

		}

		/// <summary>
		/// Tests only the newest sample pair against the line chosen by prepareLaptimer; returns
		/// NaN when there are fewer than two samples or no crossing.
		/// </summary>
		public float getLastCrossInfoForLaptimer() {

			var cnt = inner.data.Count;

			if (cnt < 2) {

				return float.NaN;

			}

			return getCrossInfoByM(cnt - 2, pecByMetricList[orgPecIndex]);

		}

		/// <summary>
		/// Tests the newest sample pair against every line in list order; the first line crossed
		/// wins, and its id is kept in preCrossPecId.
		/// </summary>
		public float getLastCrossInfoForStartFinishtimer() {

			var cnt = inner.data.Count;

			if (cnt < 2) {

				return float.NaN;

			}

			var retTV = float.NaN;

			foreach (var pic in pecByMetricList) {

				retTV = getCrossInfoByM(cnt - 2, pic);

				if (!float.IsNaN(retTV)) {

					preCrossPecId = (int)pic[0];

					break;

				}

			}

			return retTV;

		}

		/// <summary>
		/// Splits the recording into laps at crossings of line id 0, each lap holding the segments
		/// between consecutive crossings. With isSameStartAndGoal true and crossings 0,1,2,0, the
		/// segments 0→1, 1→2 and 2→0 become one lap at the second 0, and segments after the last 0
		/// are dropped. With false, the segment ending at 0 is dropped, and any leftover segments
		/// are added as a final entry.
		/// </summary>
		public List<FromToInfo> getAllCrossFromToInfoList(bool isSameStartAndGoal) {

			var resList = new List<FromToInfo>();

			var sectionList = new List<float>();

			foreach (var pic in pecByMetricList) {

				if (!sectionList.Contains(pic[0])) {

					sectionList.Add(pic[0]);

				}

			}

			var sectionCount = sectionList.Count;

			var dataCount = inner.data.Count;

			float backT = float.NaN;

			var subF2TList = new List<FromToInfo>();

			for (int i = 0; i < dataCount - 1; i++) {

				var isCross = -1f;

				var nowT = 0f;

				// When one sample pair crosses several lines, only the first line in list order
				// counts.
				foreach (var pic in pecByMetricList) {

					nowT = getCrossInfoByM(i, pic);

					if (float.IsNaN(nowT)) { continue; }

					isCross = pic[0];

					break;

				}

				if (isCross == -1f) { continue; }

				// The first crossing of any line only starts timing, so segments begin at the
				// second crossing.
				if (float.IsNaN(backT)) {

					backT = nowT;

				} else {

					var f2t = new FromToInfo(backT, nowT, inner);

					subF2TList.Add(f2t);

					if (isCross == 0f) {

						if (!isSameStartAndGoal) {

							if (subF2TList.Count > 0) subF2TList.RemoveAt(subF2TList.Count - 1);

						}

						if (subF2TList.Count > 0) {

							var bigF2T = new FromToInfo(subF2TList);

							resList.Add(bigF2T);

							subF2TList = new List<FromToInfo>();

						}

					}

					backT = nowT;

				}

			}

			if (!isSameStartAndGoal) {

				if (subF2TList.Count > 0) {

					var bigF2T = new FromToInfo(subF2TList);

					resList.Add(bigF2T);

				}

			}

			return resList;

		}

		/// <summary>
		/// A line needs at least five fields: the id and two endpoints as longitude,latitude in
		/// degrees. Fields 5 and 6 are optional and default to 0 and 360. Shorter lines are
		/// ignored.
		/// </summary>
		public void parsePecStringDvp(List<string> pecStringList) {

			this.pecByMetricList = new List<float[]>();

			foreach (var pecline in pecStringList) {

				var strs = pecline.Split(',');

				if (strs.Length >= 5) {



					//int	pecId,	lstart,	lend,	bstart,	bend	speed? 	heading?

					//	0	,	1	,	2	,	3	,	4	,	5	,	6	

					var idx = Convert.ToInt32(strs[0]);			//int	pecId,

					// Degrees are scaled by 128 * 3600 into the same units as inner.orgLonx128 and
					// orgLaty128, which getLineLength128 takes.
					var s = Convert.ToDouble(strs[1]) * 128d * 3600;		//int32	lstart,

					var e = Convert.ToDouble(strs[2]) * 128d * 3600;		//int32	lend,

					var ss = Convert.ToDouble(strs[3]) * 128d * 3600;		//int32	bstart,

					var ee = Convert.ToDouble(strs[4]) * 128d * 3600;      //int32	bend	speed? 	heading?

					var minSpeedKmh = 0f;

					if (strs.Length > 5) {

						minSpeedKmh = Convert.ToSingle(strs[5]);

					}

					var headingDeg = 360f;

					if (strs.Length > 6) {

						headingDeg = Convert.ToSingle(strs[6]);

					}





					// Each endpoint is projected into metres by measuring its longitude offset
					// along the origin latitude and its latitude offset along the origin
					// longitude.
					var m0 = TellaVia.FLSingleton.getLineLength128(inner.orgLonx128, inner.orgLaty128, s, inner.orgLaty128);

					var m1 = TellaVia.FLSingleton.getLineLength128(inner.orgLonx128, inner.orgLaty128, inner.orgLonx128, e);

					var m2 = TellaVia.FLSingleton.getLineLength128(inner.orgLonx128, inner.orgLaty128, ss, inner.orgLaty128);

					var m3 = TellaVia.FLSingleton.getLineLength128(inner.orgLonx128, inner.orgLaty128, inner.orgLonx128, ee);

					// Distances for points with a smaller longitude or latitude than the origin
					// are negated, so x and y carry a sign.
					if (s < inner.orgLonx128) {

						m0 *= -1;

					}

					if (e < inner.orgLaty128) {

						m1 *= -1;

					}



					if (ss < inner.orgLonx128) {

						m2 *= -1;

					}

					if (ee < inner.orgLaty128) {

						m3 *= -1;

					}

					float[] arr = {

						idx,(float)m0,(float)m1,(float)m2,(float)m3, minSpeedKmh,headingDeg

				};

					pecByMetricList.Add(arr);

					if ((int)arr[0] > maxPedId) {

						maxPedId = (int)arr[0];

					}

				}

			}

		}

		/// <summary>
		/// Segment test: c and d give the sides of A and B relative to line C-D, while i and e give
		/// the sides of C and D relative to A-B.
		/// </summary>
		public static bool getCrossSimple(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy) {

			{

				var c = (cx - dx) * (ay - cy) + (cy - dy) * (cx - ax);

				var d = (cx - dx) * (by - cy) + (cy - dy) * (cx - bx);

				var i = (ax - bx) * (cy - ay) + (ay - by) * (ax - cx);

				var e = (ax - bx) * (dy - ay) + (ay - by) * (ax - dx);



				// A crossing needs opposite sides on both pairs; a zero product also counts, so
				// touching an endpoint is reported as a crossing.
				return i * e <= 0 && c * d <= 0;

			}

		}

		/// <summary>

		/// m に基づいて、ラインを通過した瞬間の時刻を求める。

		/// mは、waypoint.dvp に記載する形式。

		/// </summary>

		public float getCrossInfoByM(int posOrg, float[] pecAsMetric) {

			// Returns the absolute progtime in ms at which travel from sample posOrg to posOrg + 1
			// crosses the line, or NaN when the segment misses the line or fails the heading
			// check.
			var posDst = posOrg + 1;

			var p1x = inner.data[posOrg][idxMetX];

			var p1y = inner.data[posOrg][idxMetY];

			var p2x = inner.data[posDst][idxMetX];

			var p2y = inner.data[posDst][idxMetY];

			var posTime = inner.data[posOrg][this.idxProgTime];

			var backTime = inner.data[posDst][this.idxProgTime] - posTime;



			var pc1X = pecAsMetric[1];

			var pc1Y = pecAsMetric[2];

			var pc2X = pecAsMetric[3];

			var pc2Y = pecAsMetric[4];

			float dirDeg = 0, ddDeg = 180;

			// Arrays from parsePecStringDvp always have seven elements. If element 5 is 0, dirDeg
			// is ((450 % 360) + 180) % 360 - 180 = 90; if it is 90, dirDeg is 0. The result is
			// normalised into -180..180.
			if (pecAsMetric.Length > 5) {

				// 切断面 => 前進向きへの 回転(90度左回り)

				dirDeg = ((360f - pecAsMetric[5] + 90f) % 360f + 180) % 360f - 180f;

			}

			if (pecAsMetric.Length > 6) {

				ddDeg = pecAsMetric[6];

			}

			// 交差チェック

			if (!getCrossSimple(p1x, p1y, p2x, p2y, pc1X, pc1Y, pc2X, pc2Y)) {

				return float.NaN;

			}
            // The sample segment's heading must lie within ddDeg of dirDeg, otherwise the crossing
            // is ignored.
            var se = IBinary.getHeadingDeg(p1x, p1y, p2x, p2y);

            if (TellaVia.FLSingleton.getDeltaDegree(se, dirDeg) > ddDeg) {

				return float.NaN;

			}



			// 交差点の座標

			if (pc1X == pc2X) {

				// Equal X endpoints would make pc1X - pc2X zero, which divides in both
				// intersection formulas below, so the endpoint is moved by 0.001 m.
				pc2X += 0.001f;

			}

			if (pc1Y == pc2Y) {

				pc2X += 0.001f;

			}

			// Speeds are converted from km/h to m/s.
			var speedPs = inner.data[posOrg][this.idxSpd] / 3.6;

			var speedPd = inner.data[posDst][this.idxSpd] / 3.6;

			float crossCxM = -((-(pc2Y * pc1X) + pc1Y * pc2X) / (pc1X - pc2X)) + (-pc1Y + pc2Y) * ((-(p2y * p1x) + p1y * p2x) * (pc1X - pc2X) - (p1x - p2x) * (-(pc2Y * pc1X) + pc1Y * pc2X)) / ((-((-pc1Y + pc2Y) * (p1x - p2x)) + (-p1y + p2y) * (pc1X - pc2X)) * (pc1X - pc2X));

			float crossCyM = -(((-(p2y * p1x) + p1y * p2x) * (pc1X - pc2X) - (p1x - p2x) * (-(pc2Y * pc1X) + pc1Y * pc2X)) / (-((-pc1Y + pc2Y) * (p1x - p2x)) + (-p1y + p2y) * (pc1X - pc2X)));



			// 最期に通過した点から、交差点までの長さ

			var mRest = Math.Sqrt(

				Math.Pow(p1x - crossCyM, 2) + Math.Pow(p1y - crossCxM, 2)

				);





			// Acceleration in m/s², taken as constant between the two samples. A zero interval
			// with equal speeds gives 0/0 = NaN, which is treated as 0.
			var acc = (speedPd - speedPs) / backTime * 1000;

			if (Double.IsNaN(acc)) acc = 0;

			// A tiny nonzero acceleration avoids division by zero below; the result then
			// approaches mRest / speed.
			if (acc == 0) acc = 0.00000000001;



			// Solves mRest = v·t + a·t²/2 as t = (-v + sqrt(v² + 2·a·mRest)) / a, with terms
			// doubled. Example: v = 10, a = 2, mRest = 11 gives sqrt(576) = 24 and t = 1 s, so
			// 1000 ms is added to posTime.
			var discriminant = 8.0 * acc * mRest + 4.0 * speedPs * speedPs;

			// Deceleration that stops short of the line makes this negative; clamping to 0 keeps
			// Sqrt from returning NaN.
			if (discriminant < 0) { discriminant = 0; }

			return (float)(0.5 * (-2.0 * speedPs + Math.Sqrt(discriminant

				)) / acc * 1000) + posTime;



		}

	}

}
