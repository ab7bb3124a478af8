using System;

namespace QuavoZa
{
	/// <summary>
	/// Unix time. A DateTime of unspecified kind is taken as UTC, as the readers build it; a local one
	/// is converted.
	/// </summary>
	public static class Util
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double getUnixtimeMs(DateTime dt)
		{
			if (dt.Kind == DateTimeKind.Local) {
				dt = dt.ToUniversalTime();
			}
			return (dt - epoch).TotalMilliseconds;
		}

		public static long GetUnixTime(DateTime dt)
		{
			return (long)(getUnixtimeMs(dt) / 1000);
		}
	}
}
