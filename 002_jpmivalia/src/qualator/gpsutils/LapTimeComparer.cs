/*
 * Sorts lap times ascending. The laptime difference is scaled by 100000 and truncated to int, so
 * 62.5 against 61.0 gives 150000, and differences under 0.00001 count as equal.
 */
using System;

namespace jp.mivalia.qualator.gpsutils
{
	internal sealed class LapTimeComparer : object, java.util.Comparator
	{
		internal LaplaceAnalyzer.LaptimeMgr rankManager;

		public int compare(LaplaceAnalyzer.LapTime o1, LaplaceAnalyzer.LapTime o2)
		{
			return IKVM.Runtime.ByteCodeHelper.d2i((o1.getLaptime() - o2.getLaptime()) * 100000.0);
		}

		internal LapTimeComparer(LaplaceAnalyzer.LaptimeMgr rankManager)
		{
			this.rankManager = rankManager;
		}

		public int compare(object o1, object o2)
		{
			return this.compare((LaplaceAnalyzer.LapTime)o1, (LaplaceAnalyzer.LapTime)o2);
		}

		bool java.util.Comparator.equals(object obj)
		{
			return this.Equals(obj);
		}
	}
}
