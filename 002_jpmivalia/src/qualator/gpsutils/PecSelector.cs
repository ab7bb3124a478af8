/*
 * checkPoi reads poi.dat through CourseInfoMgr.readPoiDat and takes each course's centre. It
 * measures the closest RMC point in [start,end) to that centre and keeps the courses within
 * NEAR_METER, sorted by distance. getPoiName indexes that list until the next checkPoi replaces
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jp.mivalia.qualator.gpsutils
{
	/// <summary>
	/// poi.dat の各コース（*.dvp）の中心点(;cp)から、走行区間に近いコースを選びます。
	/// </summary>
	public class PecSelector : java.lang.Object
	{
		/// <summary>
		/// コースとみなす、中心点と走行位置との距離(m)
		/// </summary>
		public const double NEAR_METER = 5000.0;

		private List<string> mPoiNames = new List<string>();

		/// <summary>
		/// 区間[start,end)の点から NEAR_METER 以内に中心点があるコースを近い順に並べ、その数を返します。
		/// </summary>
		public virtual int checkPoi(java.util.ArrayList rmcArray, int start, int end)
		{
			List<KeyValuePair<double, string>> found = new List<KeyValuePair<double, string>>();
			CourseInfoMgr.readPoiDat((poi, lines) =>
			{
				foreach (string data in lines)
				{
					string[] strs = java.lang.String.instancehelper_split(data, ",");
					if (strs.Length < 3 || !java.lang.String.instancehelper_matches(strs[0], "^;cp"))
					{
						continue;
					}
					// An empty range (start >= end) leaves the distance at double.MaxValue, so
					// that course is not kept.
					double len = getNearestLength(rmcArray, start, end, java.lang.Double.parseDouble(strs[1]), java.lang.Double.parseDouble(strs[2]));
					if (len <= NEAR_METER)
					{
						found.Add(new KeyValuePair<double, string>(len, poi));
					}
					// Only the first centre line of a course is measured; later ones are ignored.
					break;
				}
			});
			// OrderBy is a stable sort, so courses at equal distance keep their poi.dat order.
			mPoiNames = found.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
			return mPoiNames.Count;
		}

		/// <summary>
		/// checkPoiで見つかったi番目（0が最も近い）のコース名を返します。
		/// </summary>
		public virtual string getPoiName(int i)
		{
			// i must be below the count returned by checkPoi; a larger i makes List indexing throw
			// ArgumentOutOfRangeException.
			return mPoiNames[i];
		}

		private static double getNearestLength(java.util.ArrayList rmcArray, int start, int end, double cpLon, double cpLat)
		{
			double ret = double.MaxValue;
			for (int i = start; i < end; i++)
			{
				AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)rmcArray.get(i);
				// Divides 1/128 arc-second positions by 460800 to get degrees; 16128000 gives
				// 35.0.
				double len = FLSingleton.getLineLengthDeg(cpLon, cpLat, rmc.m_LonX128 / 460800.0, rmc.m_LatY128 / 460800.0);
				if (len < ret)
				{
					ret = len;
				}
			}
			return ret;
		}
	}
}
