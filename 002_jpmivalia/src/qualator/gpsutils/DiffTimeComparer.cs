using System;

namespace jp.mivalia.qualator.gpsutils
{
	internal sealed class DiffTimeComparer : object, java.util.Comparator
	{
		internal LaplaceAnalyzer.LaptimeMgr rankManager;

		public int compare(LaplaceAnalyzer.DiffTime o1, LaplaceAnalyzer.DiffTime o2)
		{
			// Differences are scaled to 1e-5 s before truncation, so gaps smaller than that
			// compare equal, and very large gaps saturate at the int range.
			return IKVM.Runtime.ByteCodeHelper.d2i((o1.getDiffTimeSec() - o2.getDiffTimeSec()) * 100000.0);
		}

		internal DiffTimeComparer(LaplaceAnalyzer.LaptimeMgr rankManager)
		{
			this.rankManager = rankManager;
		}

		public int compare(object o1, object o2)
		{
			return this.compare((LaplaceAnalyzer.DiffTime)o1, (LaplaceAnalyzer.DiffTime)o2);
		}

		bool java.util.Comparator.equals(object obj)
		{
			return this.Equals(obj);
		}
	}
}
