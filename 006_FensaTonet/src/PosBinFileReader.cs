/*
 * Reads a space-separated text position log into Dp3Rmc records. Lines that are empty, start with
 * '%' or have fewer than 15 fields are ignored. Each remaining line gives a timestamp, latitude,
 * longitude and height. Speed is not read from the file; it is derived from the distance and time
 * since the previous accepted line. Any parsing error aborts the whole file with a generic
 * exception.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;


namespace FensaTo.net
{
    class PosBinFileReader : Dp3BinFileReader
    {
        public PosBinFileReader()
        {
        }

        public PosBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_RmcArrayList = new ArrayList();

                // With RemoveEmptyEntries, runs of spaces between fields count as one separator.
                string[] sep = { " " };

                // unixTime of 0 means no previous point yet, so the first accepted line gets speed
                // 0.
                Int64 unixTime = 0;
                uint oldlat128 = 0;
                uint oldlon128 = 0;

                using (StreamReader sr = new StreamReader(filename, System.Text.Encoding.ASCII))
                {
                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        // Empty lines are skipped like the '%' comments.
                        if (line.Length == 0 || line[0] == '%')
                        {
                            continue;
                        }
                        string[] part = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with fewer than 15 fields are skipped and do not become the
                        // previous point for the speed calculation.
                        if (part.Length >= 15)
                        {
                            Dp3Rmc dp3rmc = new Dp3Rmc();
                            // Fields 0 and 1 are the date and time; the appended 'Z' makes
                            // DateTime.Parse read them as UTC.
                            DateTime gpst = DateTime.Parse(part[0] + " " + part[1] + "Z");
                            DateTime dt = gpst.ToLocalTime();
                            dp3rmc.m_unixTimeMillisec = WorldSingleton.GetUnixTime(gpst) * 1000 + gpst.Millisecond;
                            // Degrees are scaled to 1/128 arc-seconds: 35.0 gives 35 × 3600 × 128
                            // = 16128000. Field 3 is longitude and field 2 is latitude.
                            dp3rmc.m_lon = (uint)(Convert.ToDouble(part[3], CultureInfo.InvariantCulture) * 128 * 3600);
                            dp3rmc.m_lat = (uint)(Convert.ToDouble(part[2], CultureInfo.InvariantCulture) * 128 * 3600);
                            // The uint cast drops the fractional part of the height, so 12.9 is
                            // stored as 12.
                            dp3rmc.m_height = (float)((uint)Convert.ToDouble(part[4], CultureInfo.InvariantCulture));
                            // The same packed form as the other readers, using milliseconds/100 as
                            // the tenths digit: 10:20:30.450 gives 1020304, which the next line
                            // doubles to 2040608.
                            dp3rmc.m_time = (uint)(dt.Hour * 100000 + dt.Minute * 1000 + dt.Second * 10 + dt.Millisecond / 100);
                            dp3rmc.m_time = dp3rmc.m_time * 2;
                            dp3rmc.m_yyyymmdd = (uint)(dt.Year * 10000 + dt.Month * 100 + dt.Day);

                            if (unixTime == 0)
                            {
                                dp3rmc.m_spd = 0;
                            }
                            else
                            {
                                // Example: a distance of 10 over 0.5 s gives 10 / 0.5 × 3.6 = 72.
                                double distance = WorldSingleton.getLineLength128(dp3rmc.m_lon, dp3rmc.m_lat, oldlon128, oldlat128);
                                double timeDelta = (dp3rmc.m_unixTimeMillisec - unixTime) / 1000.0;
                                if (timeDelta > 0)
                                {
                                    // Metres over elapsed seconds, stored as km/h like the
                                    // other readers.
                                    dp3rmc.m_spd = distance / timeDelta * 3.6;
                                }
                                else
                                {
                                    // Two lines with the same or decreasing timestamps would
                                    // divide by zero or give a negative speed, so they get speed
                                    // 0.
                                    dp3rmc.m_spd = 0;
                                }
                            }

                            // The previous-point state moves only on accepted lines.
                            unixTime = dp3rmc.m_unixTimeMillisec;
                            oldlon128 = dp3rmc.m_lon;
                            oldlat128 = dp3rmc.m_lat;

                            m_RmcArrayList.Add(dp3rmc);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                e1.ToString();
                throw new Exception("BinaryReaderの作成に失敗しました。");
            }
        }


        protected override void parseHeader()
        {
            return;
        }
    }
}
