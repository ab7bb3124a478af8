using System;
using System.Collections;
using System.Drawing;
using System.IO;

namespace FensaTo.net
{
	/// <summary>
	/// One run: the records start..end of a reader, seen as CarStatusRmc with times from the run
	/// start, plus the run's colour, visibility and time-shift offset.
	/// </summary>
	public class CarStatusArray
	{
		private Dp3BinFileReader m_reader;
		private int m_start;
		private int m_end = -1;
		private ArrayList m_rmcs;
		private double[] m_meters;
		private bool m_visible = true;
		private Color m_color = Color.Red;
		private double m_ofsTime;

		public CarStatusArray(Dp3BinFileReader reader)
		{
			m_reader = reader;
		}

		public void setStartIndex(int index)
		{
			m_start = index;
			m_rmcs = null;
		}

		public void setEndIndex(int index)
		{
			m_end = index;
			m_rmcs = null;
		}

		public int getLength()
		{
			return Math.Max(0, m_end - m_start + 1);
		}

		/// <summary>Record i of the run, a CarStatusRmc.</summary>
		public Dp3Rmc atProgRmc(int i)
		{
			if (m_rmcs == null)
			{
				int n = getLength();
				m_rmcs = new ArrayList(n);
				m_meters = new double[n];
				long startMs = n > 0 ? ((Dp3Rmc)m_reader.m_RmcArrayList[m_start]).m_unixTimeMillisec : 0;
				for (int j = 0; j < n; j++)
				{
					Dp3Rmc raw = (Dp3Rmc)m_reader.m_RmcArrayList[m_start + j];
					m_rmcs.Add(new CarStatusRmc(this, raw, startMs));
					if (j > 0)
					{
						Dp3Rmc pre = (Dp3Rmc)m_reader.m_RmcArrayList[m_start + j - 1];
						m_meters[j] = m_meters[j - 1] + WorldSingleton.getLineLength128(pre.m_lon, pre.m_lat, raw.m_lon, raw.m_lat);
					}
				}
			}
			return (Dp3Rmc)m_rmcs[i];
		}

		/// <summary>Distance in metres from the run start to record i.</summary>
		public double getMeter(int i)
		{
			if (m_rmcs == null) atProgRmc(0);
			return m_meters[i];
		}

		/// <summary>Local start time of the run.</summary>
		public DateTime getStartDateTime()
		{
			return WorldSingleton.GetDateTimeFromUnixTime(atProgRmc(0).m_unixTimeMillisec / 1000);
		}

		public string getName()
		{
			return Path.GetFileNameWithoutExtension(m_reader.getFileName()) + " " + getStartDateTime().ToString("HH:mm:ss");
		}

		/// <summary>No reader makes a second receiver's (dual GPS) run, so there is none.</summary>
		public bool isEnableAltCarStatusAry()
		{
			return false;
		}

		public CarStatusArray getAltCarStatusAry()
		{
			return null;
		}

		public bool isVisible()
		{
			return m_visible;
		}

		public void setVisible(bool visible)
		{
			m_visible = visible;
		}

		public Color getColor()
		{
			return m_color;
		}

		public void setColor(Color color)
		{
			m_color = color;
		}

		/// <summary>Seconds from the run start that are shown as time 0.</summary>
		public double getOffsetTime()
		{
			return m_ofsTime;
		}

		public void setOffsetTime(double ofs)
		{
			m_ofsTime = ofs;
		}
	}

	/// <summary>A record of a run; getTime is seconds from the run start less the run's offset.</summary>
	public class CarStatusRmc : Dp3Rmc
	{
		private CarStatusArray m_owner;
		private float m_sec;

		public CarStatusRmc(CarStatusArray owner, Dp3Rmc raw, long startMs)
		{
			m_owner = owner;
			m_rmc = raw;
			m_lon = raw.m_lon;
			m_lat = raw.m_lat;
			m_time = raw.m_time;
			m_yyyymmdd = raw.m_yyyymmdd;
			m_spd = raw.m_spd;
			m_height = raw.m_height;
			m_unixTimeMillisec = raw.m_unixTimeMillisec;
			m_sec = (raw.m_unixTimeMillisec - startMs) / 1000f;
		}

		public override float getTime()
		{
			return m_sec - (float)m_owner.getOffsetTime();
		}
	}
}
