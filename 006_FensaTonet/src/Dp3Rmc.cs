using System;
using System.Globalization;
using System.IO;

namespace FensaTo.net
{
	/// <summary>
	/// One position record: time as HHMMSSd×2 (local), position in 1/128 arc-second, speed in km/h.
	/// </summary>
	public class Dp3Rmc
	{
		public uint m_lon;
		public uint m_lat;
		public uint m_time;
		public uint m_yyyymmdd;
		public double m_spd;
		public float m_height;
		public long m_unixTimeMillisec;
		/// <summary>The raw record behind this one (set on the records of a run).</summary>
		public Dp3Rmc m_rmc;

		public Dp3Rmc()
		{}

		public Dp3Rmc(BinaryReader br) : this(br, false)
		{}

		/// <summary>
		/// Reads one 16-byte big-endian DP3 record: time HHMMSSd, lon128, lat128, speed×10 and
		/// direction, or height from firmware 0x1100. Throws at the end of the stream.
		/// </summary>
		public Dp3Rmc(BinaryReader br, bool height)
		{
			byte[] b = br.ReadBytes(16);
			if (b.Length < 16) throw new EndOfStreamException();
			m_time = be32(b, 0) * 2;
			m_lon = be32(b, 4);
			m_lat = be32(b, 8);
			m_spd = (short)(b[12] << 8 | b[13]) / 10.0;
			if (height) m_height = (short)(b[14] << 8 | b[15]);
			m_unixTimeMillisec = (long)(getTime() * 1000);
		}

		private static uint be32(byte[] b, int o)
		{
			return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
		}

		/// <summary>Sets the local date; the unix time then follows from date and time of day.</summary>
		public void setYYYYMMDD(uint yyyymmdd)
		{
			m_yyyymmdd = yyyymmdd;
			double sec = Math.Round(getTime() * 10) / 10.0;
			if (yyyymmdd > 0)
			{
				DateTime d = new DateTime((int)yyyymmdd / 10000, (int)yyyymmdd / 100 % 100, (int)yyyymmdd % 100, 0, 0, 0, DateTimeKind.Local);
				m_unixTimeMillisec = new DateTimeOffset(d.AddSeconds(sec)).ToUnixTimeMilliseconds();
			}
		}

		public float getSpdKmh()
		{
			return (float)m_spd;
		}

		/// <summary>Unix time in whole seconds.</summary>
		public long getUnixTimeSec()
		{
			return m_unixTimeMillisec / 1000;
		}

		public uint getLongtitude128()
		{
			return m_lon;
		}

		public uint getLatitude128()
		{
			return m_lat;
		}

		/// <summary>Seconds since local midnight.</summary>
		public virtual float getTime()
		{
			uint t = m_time / 2;
			return t / 100000 * 3600 + t / 1000 % 100 * 60 + t % 1000 / 10f;
		}
	}

	/// <summary>A record with the phone sensor, Defi and CAN channels of .dp3x/.dbn/.bin logs.</summary>
	public class Dp3xRmc : Dp3Rmc
	{
		public float sp_gx, sp_gy, sp_gz, sp_orien_azi, sp_orien_pitch, sp_orien_roll, sp_gyro_x, sp_gyro_y, sp_gyro_z;
		public float df_turbo, df_oilpres, df_fuelpres, df_extemp, df_voltage, df_intaledeg, df_waterdeg, df_oildeg, df_rpm;
		public float c_hv_accp, c_shift_pos, c_gx, c_gy, c_ctlr_spd, c_fuel, c_brake_flag, c_st_angle, c_spodo, c_yrs;
	}

	/// <summary>A .dpd record whose position is relative to the previous record.</summary>
	public class DpdRmc : Dp3Rmc
	{
		public DpdRmc(BinaryReader br, Dp3Rmc prev) : base(br)
		{
			m_lon += prev.m_lon;
			m_lat += prev.m_lat;
			m_yyyymmdd = prev.m_yyyymmdd;
		}
	}

	/// <summary>A .dpc text line: latitude, longitude (degrees), speed (km/h).</summary>
	public class DpcRmc : Dp3Rmc
	{
		public DpcRmc(string line)
		{
			string[] f = line.Split(',');
			m_lat = (uint)(double.Parse(f[0], CultureInfo.InvariantCulture) * 460800);
			m_lon = (uint)(double.Parse(f[1], CultureInfo.InvariantCulture) * 460800);
			m_spd = double.Parse(f[2], CultureInfo.InvariantCulture);
		}

		public void setTime(uint time)
		{
			m_time = time;
			m_unixTimeMillisec = (long)(getTime() * 1000);
		}
	}

	/// <summary>A .dpc binary record (DP3 layout); an origin record starts a new recording.</summary>
	public class DpcBinRmc : Dp3Rmc
	{
		private bool m_origin;

		public DpcBinRmc()
		{}

		public DpcBinRmc(BinaryReader br, DpcBinRmc prev) : base(br)
		{
			long gap = prev == null ? -1 : getUnixTimeSec() - prev.getUnixTimeSec();
			m_origin = gap < 0 || gap > 1;
		}

		public bool isOrigin()
		{
			return m_origin;
		}
	}

	/// <summary>
	/// One CSV row as 005's Defi2016Binary.ToCSV writes it: unix time [ms], lon128, lat128,
	/// speed [km/h], then channels named by the header.
	/// </summary>
	public class CsvRmc : Dp3Rmc
	{
		private static string[] s_header = new string[0];
		public double[] m_vals = new double[0];

		public static void parseHeader(string header, string file)
		{
			s_header = header.Trim().Split(',');
			for (int i = 0; i < s_header.Length; i++) s_header[i] = s_header[i].Trim();
		}

		public static string[] getHeader()
		{
			return s_header;
		}

		public static CsvRmc parseLine(string line)
		{
			string[] f = line.Trim().Split(',');
			CsvRmc rmc = new CsvRmc();
			rmc.m_vals = new double[f.Length];
			for (int i = 0; i < f.Length; i++)
				double.TryParse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture, out rmc.m_vals[i]);
			rmc.m_unixTimeMillisec = (long)rmc.at(0);
			rmc.m_lon = (uint)Math.Round(rmc.at(1));
			rmc.m_lat = (uint)Math.Round(rmc.at(2));
			rmc.m_spd = rmc.at(3);
			return rmc;
		}

		private double at(int i)
		{
			return i < m_vals.Length ? m_vals[i] : 0;
		}

		/// <summary>The value of the column named key, 0 when there is none.</summary>
		public double getValue(string key)
		{
			int i = Array.IndexOf(s_header, key);
			return i < 0 ? 0 : at(i);
		}
	}
}
