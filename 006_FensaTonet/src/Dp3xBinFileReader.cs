/*
 * Fills m_RmcArrayList with Dp3xRmc records taken from a Dp3xManager opened on the file through
 * the Java file API. The manager supplies a list of origin times. For each distinct origin time,
 * the constructor steps forward by the manager's interval, asking for the car state at each time
 * until none comes back. Every sample is converted, with no thinning and no longitude filter, into
 * position, packed time, phone sensors, gauge readings such as RPM and temperatures, and vehicle
 * values such as shift position and steering angle. If any sample has a positive RPM, the shared
 * plot settings are refreshed once at the end.
 */
using System;
using System.Collections;
using System.IO;

using jp.mivalia.dp3x;
using jp.mivalia.cr.model;

namespace FensaTo.net
{
    class Dp3xBinFileReader : Dp3BinFileReader
    {
        public Dp3xBinFileReader()
        {
        }

        public Dp3xBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_RmcArrayList = new ArrayList();

                Dp3xManager dp3xManager = new Dp3xManager(new java.io.File(filename));
                java.util.ArrayList origineAry = dp3xManager.getFieldOrigineAry();
                bool hasRpm = false;
                for (int i = 0; i < origineAry.size(); i++)
                {
                    // Only an origin whose time equals the one just before it is skipped; equal
                    // times that are not adjacent are walked again and produce duplicate records.
                    if (i <= 0 || ((FieldOrigine)origineAry.get(i)).unixtimems != ((FieldOrigine)origineAry.get(i - 1)).unixtimems)
                    {
                        Int64 unixTime = ((FieldOrigine)(origineAry.get(i))).unixtimems;
                        // With an interval of 100, count starts at -100, so the walk reads
                        // origin+0, origin+100, origin+200 and so on.
                        int count = -dp3xManager.getInterval();
                        // This lookup only tests whether the origin has data; a null here skips
                        // that origin entirely, and its sample is fetched again inside the loop.
                        CrCarInfo crCarInfo = dp3xManager.GetCarInfoAtTime(unixTime);
                        // Walks forward in steps of the manager's interval, from the sample at the
                        // origin time itself, until get returns null.
                        while (crCarInfo != null)
                        {
                            // 履歴の読み込み
                            count += dp3xManager.getInterval();
                            crCarInfo = dp3xManager.GetCarInfoAtTime(unixTime + count);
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
                            // The tenths digit of the millisecond timestamp; for example, 250 ms
                            // past a whole second gives 2.
                            int tmp = (int)((crCarInfo.getUnixtime() - ((crCarInfo.getUnixtime() / 1000) * 1000)) / 100);
                            // Packs time as hour*100000 + minute*1000 + second*10 + tenths, then
                            // doubles it: 09:00:01 with tenths 2 gives 900012, stored as 1800024.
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
                            dp3xrmc.df_turbo = crCarInfo.getDf_turbo();
                            dp3xrmc.df_oilpres = crCarInfo.getDf_oilpres();
                            dp3xrmc.df_fuelpres = crCarInfo.getDf_fuelpres();
                            dp3xrmc.df_extemp = crCarInfo.getDf_extemp();
                            dp3xrmc.df_voltage = crCarInfo.getDf_voltage();
                            dp3xrmc.df_intaledeg = crCarInfo.getDf_intaledeg();
                            dp3xrmc.df_waterdeg = crCarInfo.getDf_waterdeg();
                            dp3xrmc.df_oildeg = crCarInfo.getDf_oildeg();
                            dp3xrmc.df_rpm = crCarInfo.getDf_rpm();
                            dp3xrmc.c_hv_accp = crCarInfo.getHv_accp();
                            if(crCarInfo.getShift_pos().CompareTo("")!=0){
                                dp3xrmc.c_shift_pos = (float)Convert.ToDouble(crCarInfo.getShift_pos());
                            }
                            dp3xrmc.c_gx = crCarInfo.getGx();
                            dp3xrmc.c_gy = crCarInfo.getGy();
                            dp3xrmc.c_ctlr_spd = crCarInfo.getCtrl_sp();
                            dp3xrmc.c_fuel = (float)crCarInfo.getFuel();
                            dp3xrmc.c_brake_flag = crCarInfo.getBrake_flag();
                            dp3xrmc.c_st_angle = crCarInfo.getSt_angle();
                            dp3xrmc.c_spodo = (float)crCarInfo.getSpodo();
                            dp3xrmc.c_yrs = crCarInfo.getYrs();

                            // A single sample with a positive RPM is enough to set the flag.
                            if (dp3xrmc.df_rpm > 0)
                            {
                                hasRpm = true;
                            }

                            m_RmcArrayList.Add(dp3xrmc);
                        }
                    }
                }
                // The refresh runs once, after every origin has been walked, and only if an RPM
                // value was seen.
                if (hasRpm)
                {
                    WorldSingleton.getInstance().refreshDp3xCarPlotSurfaceInfo();
                }
            }
            catch (Exception e1)
            {
                e1.ToString();
                // The original exception is discarded, and the caller gets a generic exception
                // with a fixed message.
                throw new Exception("BinaryReaderの作成に失敗しました。");
            }
        }


        protected override void parseHeader()
        {
            return;
        }
    }
}
