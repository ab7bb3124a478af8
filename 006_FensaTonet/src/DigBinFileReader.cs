/*
 * Builds a list of Dp3xRmc records in m_RmcArrayList from a file decoded by DsMtkConverter,
 * entirely in the constructor. The converter is prepared on the file and drained one record at a
 * time. Records less than 150 ms after the last kept one are skipped. Each kept record becomes a
 * date, a packed time, speed, position, phone-sensor values and height, and is stored only if its
 * longitude is nonzero. If any record has a nonzero height, m_ulFarmVer is switched to
 * HEIGHT_ENABLE_FARMVER, which flags that heights are present.
 */
using System;
using System.Collections;
using jp.mivalia.dp3x;
using jp.mivalia.cr.model;



namespace FensaTo.net
{
    class DigBinFileReader : Dp3BinFileReader
    {

        public DigBinFileReader()
        {
        }

        public DigBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_RmcArrayList = new ArrayList();

                DsMtkConverter converter = new DsMtkConverter();
                converter.prepare(filename);
                // The first record serves only as the time baseline and is not added to the list.
                CrCarInfo crCarInfo = converter.getCrCarInfo();
                Int64 oldUnixTime = crCarInfo.getUnixtime();
                while (crCarInfo != null)
                {
                    crCarInfo = converter.getCrCarInfo();
                    if (crCarInfo == null)
                    {
                        break;
                    }
                    // Keeps a record only if it is at least 150 ms after the last kept one. For
                    // example, after a baseline of 1000 ms, a record at 1100 is skipped and one at
                    // 1150 is kept.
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
                        // Tenths of a second taken from the millisecond timestamp: ...456 ms gives
                        // 4.
                        int tmp = (int)((crCarInfo.getUnixtime() - ((crCarInfo.getUnixtime() / 1000) * 1000)) / 100);
                        // The same packing as the other readers: 08:05:03 with tenths 4 gives
                        // 80534, stored doubled as 161068.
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
                        dp3xrmc.m_height = crCarInfo.getHeight();
                        // Once any record has a nonzero height the flag stays set; a later zero
                        // height does not clear it.
                        if (dp3xrmc.m_height != 0)
                        {
                            m_ulFarmVer = HEIGHT_ENABLE_FARMVER;
                        }
                        // This check runs after the height flag is set, so a dropped record can
                        // still switch the flag.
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
                // The original exception is discarded and replaced by one with a fixed message, so
                // callers cannot tell a missing file from bad content.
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
