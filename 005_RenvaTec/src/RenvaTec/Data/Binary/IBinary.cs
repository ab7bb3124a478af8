using QuavoZa;
using System;

namespace RenvaTec.Data.Binary
{
	/// <summary>
	/// A log reader: parse fills innr, a table whose columns are named by the legends below.
	/// </summary>
	public abstract class IBinary
	{
		public const string L_ProgtimeMs = "progtime[ms]";
		public const string L_GpsSpd = "Speed(GPS)[km/h]";
		public const string L_GpsAltitude = "Altitude(GPS)[0.1m]";
		public const string L_GpsAzimuth = "Azimuth(GPS)[deg]";
		public const string L_xMetric = "xMetric[m]";
		public const string L_yMetric = "yMetric[m]";
		public const string L_DistanceMetric = "Distance[m]";
		public const string L_HeadingDir = "Heading[deg]";
		public const string L_GX = "GX(GPS)[G]";
		public const string L_GY = "GY(GPS)[G]";
		public const string L_R = "R(GPS)[m]";
		public const string L_RuntimeMs = "Runtime[ms]";

		public InnerDataList innr = new InnerDataList();

		public abstract void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue);

		/// <summary>
		/// Heading from point 1 to point 2 (x east, y north): 0 is north, 90 east, within -180 to 180.
		/// </summary>
		public static float getHeadingDeg(double x1, double y1, double x2, double y2)
		{
			return (float)(Math.Atan2(x2 - x1, y2 - y1) * 180.0 / Math.PI);
		}
	}
}
