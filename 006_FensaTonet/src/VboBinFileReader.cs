/*
 * Builds a list of Dp3xRmc records from a file decoded by VboConverter, drawing records from the
 * converter's 5 Hz output. Unlike the other converter-based readers, it applies no time thinning
 * and copies no sensor fields, only the date, packed time, speed and position. Records with zero
 * longitude are dropped. parseHeader is empty because the constructor does all the work.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using jp.mivalia.dp3x;
using jp.mivalia.cr.model;


namespace FensaTo.net
{
    class VboBinFileReader : Dp3BinFileReader
    {
        public VboBinFileReader()
        {
        }

        public VboBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_RmcArrayList = new ArrayList();

                VboConverter converter = new VboConverter();
                converter.parse(filename);
                // The first 5 Hz record is read and then discarded, since the loop fetches the
                // next one before converting; if there is none, the call below throws and surfaces
                // as the generic failure.
                CrCarInfo crCarInfo = converter.getCrCarInfo5Hz();
                Int64 oldUnixTime = crCarInfo.getUnixtime();
                // oldUnixTime is set but never compared in this loop, so every later record is
                // converted.
                while (crCarInfo != null)
                {
                    crCarInfo = converter.getCrCarInfo5Hz();
                    if (crCarInfo == null)
                    {
                        break;
                    }

                    Dp3xRmc dp3xrmc = new Dp3xRmc();
                    DateTime dt = WorldSingleton.GetDateTimeFromUnixTime(crCarInfo.getUnixtime() / 1000);
                    int yyyymmdd = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                    dp3xrmc.setYYYYMMDD((uint)yyyymmdd);
                    dp3xrmc.m_spd = crCarInfo.getSpdKmh();
                    dp3xrmc.m_lon = (uint)crCarInfo.getLonX128();
                    dp3xrmc.m_lat = (uint)crCarInfo.getLatY128();
                    // The tenths digit of the milliseconds; at 5 Hz, consecutive records typically
                    // differ by 2 here, for example 0, 2, 4, 6, 8.
                    int tmp = (int)((crCarInfo.getUnixtime() - ((crCarInfo.getUnixtime() / 1000) * 1000)) / 100);
                    dp3xrmc.m_time = (uint)(((uint)((dt.Hour * 100000 + dt.Minute * 1000 + dt.Second * 10 + tmp))) * 2);
                    dp3xrmc.m_unixTimeMillisec = crCarInfo.getUnixtime();

                    // Records with zero longitude are left out; every other converted record is
                    // kept.
                    if (dp3xrmc.getLongtitude128() != 0)
                    {
                        m_RmcArrayList.Add(dp3xrmc);
                    }
                }
                // The converter is released only on success; an exception skips this call.
                converter.dispose();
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
