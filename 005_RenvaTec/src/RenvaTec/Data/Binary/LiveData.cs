using QuavoZa;
using System;
using System.Collections.Generic;
using TellaVia;

namespace RenvaTec.Data.Binary
{
	/// <summary>
	/// The live feed of the lap timer: samples become rows as Dp3Binary makes them, and the chunks
	/// prepare and append return, written one after another, are a .mivalia file.
	/// </summary>
	public class LiveData : IBinary
	{
		private double prevLonx128;
		private double prevLaty128;

		/// <summary>
		/// Sets up an empty live table; there is nothing to read.
		/// </summary>
		public override void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
		{
			innr.isLive = true;
			innr.setLegends(L_ProgtimeMs + "," + L_GpsSpd + "," + L_GpsAltitude + "," +
				L_xMetric + "," + L_yMetric + "," + L_DistanceMetric + "," + L_HeadingDir + "," +
				L_GX + "," + L_GY + "," + L_R + "," + L_RuntimeMs);
		}

		/// <summary>
		/// The first sample sets the origin; returns the file header.
		/// </summary>
		public byte[] prepare(double unixtimeMs, double lonxDeg, double latyDeg, double spdKmh,
			double height = double.NaN, double direction = double.NaN, double gx = double.NaN, double gy = double.NaN, double gz = double.NaN,
			double yaw = double.NaN, double roll = double.NaN, double pitch = double.NaN)
		{
			innr.orgLonx128 = lonxDeg * 460800.0;
			innr.orgLaty128 = latyDeg * 460800.0;
			innr.orgUnixtimeMs = unixtimeMs;
			var dates = new List<int[]> { new int[] { InnerDataList.dp3Ymd(unixtimeMs), 0x100 } };
			return InnerDataList.dp3Header(true, innr.mac, dates, 0);
		}

		/// <summary>
		/// Adds the sample as a row and returns its record; null (and no row) when it is not newer than
		/// the last row. Height, GX and GY are 0 when not given.
		/// </summary>
		public byte[] append(double unixtimeMs, double lonxDeg, double latyDeg, double spdKmh,
			double height = double.NaN, double direction = double.NaN, double gx = double.NaN, double gy = double.NaN, double gz = double.NaN,
			double yaw = double.NaN, double roll = double.NaN, double pitch = double.NaN)
		{
			var d = innr.data;
			float prog = (float)(unixtimeMs - innr.orgUnixtimeMs);
			if (d.Count > 0 && prog <= d[d.Count - 1][0]) {
				return null;
			}
			double x128 = lonxDeg * 460800.0, y128 = latyDeg * 460800.0;
			double dx = FLSingleton.getLineLength128(x128, y128, innr.orgLonx128, y128);
			double dy = FLSingleton.getLineLength128(x128, y128, x128, innr.orgLaty128);
			if (x128 < innr.orgLonx128) {
				dx *= -1;
			}
			if (y128 < innr.orgLaty128) {
				dy *= -1;
			}
			float[] row = new float[innr.legends.Count];
			row[0] = prog;
			row[1] = (float)spdKmh;
			row[2] = double.IsNaN(height) ? 0f : (float)Math.Round(height * 10);
			row[3] = (float)dx;
			row[4] = (float)dy;
			if (d.Count > 0) {
				float[] p = d[d.Count - 1];
				row[5] = p[5] + (float)FLSingleton.getLineLength128(x128, y128, prevLonx128, prevLaty128);
				row[6] = getHeadingDeg(p[3], p[4], dx, dy);
			}
			row[7] = double.IsNaN(gx) ? 0f : (float)gx;
			row[8] = double.IsNaN(gy) ? 0f : (float)gy;
			prevLonx128 = x128;
			prevLaty128 = y128;
			innr.appendData(row);
			return InnerDataList.dp3Record(unixtimeMs, x128, y128, spdKmh, row[2]);
		}
	}
}
