/*
 * Builds a list of Dp3xRmc records in m_RmcArrayList from a file decoded by DbnConverter, and does
 * all of it in the constructor. Records are pulled from the converter one at a time and thinned so
 * that kept records are at least 150 ms apart. Each kept record is turned into a date, a packed
 * time, speed, position and phone-sensor values, and is stored only if its longitude is nonzero.
 * parseHeader does nothing because the list is complete once construction ends.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using jp.mivalia.dp3x;
using jp.mivalia.cr.model;


namespace FensaTo.net
{
    class DbnBinFileReader : Dp3BinFileReader
    {
        public DbnBinFileReader()
        {
        }

        public DbnBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_RmcArrayList = new ArrayList();

                DbnConverter converter = new DbnConverter();
                converter.parse(filename);
                CrCarInfo crCarInfo = converter.getCrCarInfo();
                Int64 oldUnixTime = crCarInfo.getUnixtime();
                // The first record only sets the time baseline and is never added, because the
                // loop fetches the next record before converting anything.
                while (crCarInfo != null)
                {
                    crCarInfo = converter.getCrCarInfo();
                    if (crCarInfo == null)
                    {
                        break;
                    }
                    // Skipped records do not move the baseline. With times 0, 100, 200, 300 and
                    // 400 ms, 0 is the baseline, 100 and 300 are dropped, and 200 and 400 are
                    // kept.
                    if (crCarInfo.getUnixtime() >= oldUnixTime + 150)
                    {
                        oldUnixTime = crCarInfo.getUnixtime();

                        Dp3xRmc dp3xrmc = new Dp3xRmc();
                        DateTime dt = WorldSingleton.GetDateTimeFromUnixTime(crCarInfo.getUnixtime() / 1000);
                        int yyyymmdd = dt.Year * 10000 + dt.Month * 100 + dt.Day;
                        dp3xrmc.setYYYYMMDD((uint)yyyymmdd);
                        dp3xrmc.m_spd = crCarInfo.getSpdKmh();
                        dp3xrmc.m_lon = (uint)crCarInfo.getLonX128();
                        dp3xrmc.m_lat = (uint)crCarInfo.getLatY128();
                        // tmp is the tenths digit of the millisecond part: a time ending in ...789
                        // ms gives 7.
                        int tmp = (int)((crCarInfo.getUnixtime() - ((crCarInfo.getUnixtime() / 1000) * 1000)) / 100);
                        // Packs hours, minutes, seconds and tenths into one number and doubles it:
                        // 12:34:56 with tmp 7 gives 1234567, stored as 2469134.
                        dp3xrmc.m_time = (uint)(((uint)((dt.Hour * 100000 + dt.Minute * 1000 + dt.Second * 10 + tmp))) * 2);
                        dp3xrmc.m_unixTimeMillisec = crCarInfo.getUnixtime();

                        dp3xrmc.sp_gx = crCarInfo.getP_gx();
                        dp3xrmc.sp_gy = crCarInfo.getP_gy();
                        dp3xrmc.sp_gz = crCarInfo.getP_gz();
                        dp3xrmc.sp_orien_azi = crCarInfo.getP_ori_azi();
                        dp3xrmc.sp_orien_pitch = crCarInfo.getP_ori_pitch();
                        dp3xrmc.sp_orien_roll = crCarInfo.getP_ori_roll();
                        dp3xrmc.sp_gyro_x = crCarInfo.getP_gyro_x();
                        dp3xrmc.sp_gyro_y = crCarInfo.getP_gyro_y();
                        dp3xrmc.sp_gyro_z = crCarInfo.getP_gyro_z();

                        // The baseline has already moved to this record even when it is dropped
                        // here for a zero longitude.
                        if (dp3xrmc.getLongtitude128() != 0)
                        {
                            m_RmcArrayList.Add(dp3xrmc);
                        }
                    }
                }
                converter.close();
            }
            catch (Exception e1)
            {
                // Any failure, including a converter that yields no first record, becomes a
                // generic exception with a fixed message, and the original exception text is
                // discarded.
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
