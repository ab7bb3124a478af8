/*
 * Keeps process-wide state in one lazily created instance: folder and file names, logging, run and
 * debug modes, a set of static client flags, and the AutoStatusElements built with it. It also
 * does flat geometry on coordinates held as 1/128 arc-second integers, as getLineLengthDeg shows
 * by scaling degrees by 3600×128. getCrossTime intersects the track between two fixes with a given
 * line and estimates the crossing time from their speeds. It leaves the crossing point in fields
 * that getCrossPointLonX128 and getCrossPointLatY128 read afterwards. The static debug helpers
 * read m_instance directly, so getInstance must run before them.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using IKVM.Attributes;

namespace jp.mivalia.qualator.gpsutils
{
    public class FLSingleton : java.lang.Object
    {
        /// <summary>
        /// Created on the first getInstance call. debug, setDebugEnable, flipDebugSpd40kmh and
        /// isSpdDebug throw NullReferenceException while it is still null.
        /// </summary>
        private static FLSingleton m_instance = null;
        private string m_batchComName = "";
        public string m_exepath = "";
        private bool m_automode = false;
        private string m_saveFolder = "";
        internal AutoStatusElements m_asElement = null;
        private int m_isDebug = 0;
        private const int DEBUG_MODE_ENABLE = 1;
        private const int DEBUG_MODE_DISABLE = 0;
        /// <summary>
        /// Tolerance, in 1/128 arc-second units, used by the range checks in getCrossTime. A
        /// crossing within 2 units of a segment endpoint is never rejected by those checks.
        /// </summary>
        private const int sameGap = 2;
        private int m_debug_spd = 0;

        /// <summary>
        /// Instance fields rather than constants, giving the values for setLoggingMode. The default
        /// m_logging_mode of 1 equals LOGMODE_LIVE.
        /// </summary>
        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int LOGMODE_CONVERTER = 0;
        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int LOGMODE_CONVERTED = 2;
        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int LOGMODE_LIVE = 1;

        private int m_logging_mode = 1;

        /// <summary>
        /// The static flags are shared process-wide. setBestBest and setCompareBest are instance
        /// methods but still change the static m_isBestBest, which starts as true.
        /// </summary>
        private static bool m_isClient = false;

        private static bool m_isAnalyzerClient = false;

        private static bool m_isGetMacOnly = false;

        private static bool m_isBestBest = true;

        /// <summary>
        /// Written only when getCrossTime finds a crossing. A call that returns -1 leaves the
        /// previous point in place.
        /// </summary>
        private long mCrossPointLonX128 = 0;
        private long mCrossPointLatY128 = 0;

        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int MODE_NORMAL = 0;

        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int MODE_GPSWORKER = 1;
        [Modifiers(Modifiers.Public | Modifiers.Final)]
        public int MODE_GPSWORKER_INIT = 2;
        private int m_Mode = 0;

        public static FLSingleton getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new FLSingleton();
            }
            return m_instance;
        }

        public static void setIsClient(bool isClient)
        {
            m_isClient = isClient;
        }

        public static bool getIsClient()
        {
            return m_isClient;
        }

        public static void setIsAnalyzerClient(bool isClient)
        {
            m_isAnalyzerClient = isClient;
        }

        public static bool getIsAnalyzerClient()
        {
            return m_isAnalyzerClient;
        }

        public static void setIsGetMacOnly(bool isClient)
        {
            m_isGetMacOnly = isClient;
        }

        public static bool getIsGetMacOnly()
        {
            return m_isGetMacOnly;
        }

        public void setBestBest()
        {
            m_isBestBest = true;
        }

        public void setCompareBest()
        {
            m_isBestBest = false;
        }

        public bool isBestBest()
        {
            return m_isBestBest;
        }

        /// <summary>
        /// Intersects the line through (LONXP1,LATYP1)-(LONXP2,LATYP2) with the segment between the
        /// two fixes. It returns -1 for a line with equal longitudes, for parallel lines, or for a
        /// crossing outside either segment. Otherwise it returns asOrg's GPS time in milliseconds
        /// plus the time needed to travel to the crossing under constant acceleration.
        /// </summary>
        public double getCrossTime(AsGpsRmcLeaf asOrg, AsGpsRmcLeaf asDst, long LONXP1, long LATYP1, long LONXP2, long LATYP2)
        {
            long X1 = asOrg.getLonX128();
            long X2 = asDst.getLonX128();
            long Y1 = asOrg.getLatY128();
            long Y2 = asDst.getLatY128();

            // Converts km/h×10 to m/s, for example 360 → 36 km/h → 10 m/s.
            double V1 = (asOrg.getSpdKmhX10()/10.0f)/3.6f;
            double V2 = (asDst.getSpdKmhX10()/10.0f)/3.6f;

            // The line's longitude difference is the divisor in the formulas below, so a line with
            // equal longitudes cannot be handled.
            if((LONXP1-LONXP2)==0){
                return -1;
            }

            // A zero determinant means the line and the track are parallel, and it would also be a
            // zero divisor below.
            if( ((LATYP1-LATYP2) * (X1 - X2) - (Y1 -Y2) * (LONXP1-LONXP2) )==0 ){
                return -1;
            }

            // temp4 ends up as the line's latitude intercept: with P1=(0,10) and P2=(10,0),
            // temp1=100, temp2=-10, temp3=-10 and temp4=10.
            long temp1 = LATYP1 * LONXP2 - LATYP2 * LONXP1;
            long temp2 = (LONXP1-LONXP2);
            long temp3;
            // Dividing by -1 is done as negation, which gives the same quotient and avoids the
            // OverflowException C# raises for long.MinValue / -1.
            if ( (LONXP1-LONXP2)==-1){
                temp3 = -temp1;
            }else{
                temp3 = temp1/temp2;
            }
            long temp4 = -temp3;

            // This first LATY3 is the line's slope times the crossing longitude. In the example,
            // with the track running from (0,0) to (10,10), it gives 10×(-1000)/((-200)×(-10)) =
            // -5.
            long LATY3 = ((LATYP1-LATYP2) * ((Y2*X1-Y1*X2)*(LONXP1-LONXP2)-(X1-X2)*(LATYP2*LONXP1-LATYP1*LONXP2))) 
                                    / ( ((LATYP1-LATYP2) * (X1-X2) -(Y1-Y2)*(LONXP1-LONXP2))*(LONXP1-LONXP2 ));
            // Intercept plus slope×longitude gives the crossing latitude: 10 + (-5) = 5. All of
            // this is integer division, so fractions are truncated.
            double LONX3 = temp4 + LATY3;

            // Crossing longitude = temp5 / determinant. In the example, temp5 = -1000 and temp6 =
            // 200, so LATY3 becomes 5 and the crossing is (5,5).
            long temp5 = (Y2 * X1 - Y1 * X2) * (LONXP1 - LONXP2)
                    - (X1 - X2) * (LATYP2 * LONXP1 - LATYP1 * LONXP2);
            long temp6 = -((LATYP1 - LATYP2) * (X1 - X2) - (Y1 - Y2) * (LONXP1 - LONXP2));
            long temp7; 
            if(temp6==-1){
                temp7 = -temp5;
            }else{
                temp7 = temp5/temp6;
            }
            LATY3 = -temp7;

            //検出ポイントが同距離LONの場合
            long LONXP = (long)LATY3;
            // LONXP holds the crossing's longitude (taken from LATY3) and LATYP its latitude
            // (taken from LONX3).
            long LATYP = (long)LONX3;

            // Each of the four blocks rejects the crossing only if it lies more than sameGap from
            // both endpoints of a segment on one axis and also outside the range between those
            // endpoints. The blocks check the line's longitudes, the track's longitudes, the
            // line's latitudes and the track's latitudes.
            if(LONXP > LONXP1+ (long)sameGap || LONXP < LONXP1 - (long)sameGap){
                if(LONXP > LONXP2 + (long)sameGap || LONXP < LONXP2 - (long)sameGap){
                    if(LONXP1 > LONXP2){
                        if(LATY3 > LONXP1){return -1;}
                        if(LATY3 < LONXP2){return -1;}
                    }else{
                        if(LATY3 < LONXP1){return -1;}
                        if(LATY3 > LONXP2){return -1;}
                    }
                }
            }

            if(LONXP > X1 + (long)sameGap || LONXP < X1 - (long)sameGap){
                if(LONXP > X2 + (long)sameGap || LONXP < X2 - (long)sameGap){
                    if(X1 > X2){
                        if(LATY3 > X1){return -1;}
                        if(LATY3 < X2){return -1;}
                    }else{
                        if(LATY3 < X1){return -1;}
                        if(LATY3 > X2){return -1;}
                    }
                }
            }

            if(LATYP > LATYP1 + (long)sameGap || LATYP < LATYP1 - (long)sameGap){
                if(LATYP > LATYP2 + (long)sameGap || LATYP < LATYP2 - (long)sameGap){
                    if(LATYP1 > LATYP2){
                        if(LONX3 > LATYP1){return -1;}
                        if(LONX3 < LATYP2){return -1;}
                    }else{
                        if(LONX3 < LATYP1){return -1;}
                        if(LONX3 > LATYP2){return -1;}
                    }
                }
            }

            if(LATYP > Y1 + (long)sameGap || LATYP < Y1 - (long)sameGap){
                if(LATYP > Y2 + (long)sameGap || LATYP < Y2 - (long)sameGap){
                    if(Y1 > Y2){
                        if(LONX3 > Y1){return -1;}
                        if(LONX3 < Y2){return -1;}
                    }else{
                        if(LONX3 < Y1){return -1;}
                        if(LONX3 > Y2){return -1;}
                    }
                }
            }


            //ラインの長さ区間
            //移動速度区間から時間を補完
            double LONG = getLineLength128(asOrg.getLonX128(), asOrg.getLatY128(), LONXP, LATYP);

            // Acceleration in m/s², from the change in speed over the elapsed time between the
            // fixes in seconds.
            double accel = (double)(V2 - V1) / ((asDst.getGpsMillis() - asOrg.getGpsMillis()) / 1000.0);
            // A zero acceleration is replaced by a tiny one so the division below works, which
            // makes T come out close to distance / V1.
            if(accel==0) accel=0.00000001;
            double temp8 = 8 * accel * LONG + 4 * V1 * V1;
            if(temp8 < 0) temp8 = 0;
            // Solves distance = V1·T + a·T²/2 for T. When a negative acceleration makes the
            // discriminant negative, it is clamped to zero and T becomes -V1/a, the moment the
            // speed reaches zero.
            double T = 0.5 * (-2 * V1 + Math.Sqrt(temp8)) / accel;

            mCrossPointLonX128  = LONXP;
            mCrossPointLatY128 = LATYP;

            return asOrg.getGpsMillis() + T*1000;
        }

        public long getCrossPointLonX128()
        {
            return mCrossPointLonX128;
        }

        public long getCrossPointLatY128()
        {
            return mCrossPointLatY128;
        }

        /// <summary>
        /// Flat approximation of the distance between two points. The mean latitude is turned into
        /// degrees by dividing by 3600×128. The east-west difference is scaled by 30.92/128 and the
        /// cosine of that latitude, the north-south difference by 31/128, and the result is the
        /// hypotenuse of the two.
        /// </summary>
        public static double getLineLength128(double x1, double y1, double x2, double y2)
        //
        // 与えられた地理経緯度128精度の座標から２点間の長さを求めるメソッド
        //
        {
            double average_lat128 = (y2 + y1) / 2.0;
            average_lat128 = average_lat128 / (60.0f * 60.0f * 128.0f);

            double temp_x = (x2 - x1) * 30.92 / 128.0f * Math.Cos(average_lat128 * Math.PI / 180.0f);
            double temp_y = (y2 - y1) * 31.0f / 128.0f;

            return (double)(Math.Sqrt(temp_x * temp_x + temp_y * temp_y));
        }

        public AutoStatusElements getAutoStatusElements()
        {
            return m_asElement;
        }

        /// <summary>
        /// Measures the east and north parts of the move separately, signs each by direction, and
        /// returns atan2(east, north) in degrees. So 0 is north, due east gives 90 and due west
        /// gives -90, within the range -180 to 180.
        /// </summary>
        public static double getDegBy2Point(AsGpsRmcLeaf as_org, AsGpsRmcLeaf as_dst)
        {
            double x = getLineLength128(as_org.getLonX128(), as_org.getLatY128(), as_dst.getLonX128(), as_org.getLatY128());
            double y = getLineLength128(as_org.getLonX128(), as_org.getLatY128(), as_org.getLonX128(), as_dst.getLatY128());

            if (as_org.getLonX128() > as_dst.getLonX128())
            {
                x = x * -1.0f;
            }
            if (as_org.getLatY128() > as_dst.getLatY128())
            {
                y = y * -1.0f;
            }

            return (double)(Math.Atan2(x, y) * 360.0f / (2.0f * Math.PI));
        }

        /// <summary>
        /// Reads the start coordinates from latlon128, offsets them by x and y, and writes the
        /// results back into the same object. It uses no instance state.
        /// </summary>
        public void convMeterToLatLon128(double x, double y, LatLon128 latlon128)
        {
            double utm_x = latlon128.mLonX128;
            double utm_y = latlon128.mLatY128;

            double m_cosmA = (double)Math.Cos(3.78760688366825e-08 * utm_y);
            // A zero cosine is replaced by a tiny value before taking the reciprocal, to avoid
            // dividing by zero.
            if(m_cosmA == 0.0f) m_cosmA = 1e-28;
            m_cosmA = 1.0f / m_cosmA;

            double aLat = 8.36779470117768e-07 * (4.947200000000001e+06 * x * Math.Cos(3.78760688366825e-08 * utm_y)
                        + 1.195058e+06 * utm_x * Math.Pow(Math.Cos(3.78760688366825e-08 * utm_y), 2.0f))
                            * Math.Pow(m_cosmA, 2.0f);
            double aLon = (double)(3694084.0f * Math.Pow(utm_y, 2.0f) - (3844.0f * (-1.0f * 65536.0f / 4.0f * Math.Pow(y, 2.0f) + 961.0f * Math.Pow(utm_y, 2.0f))));
            // A negative radicand is clamped to zero so the square roots below stay defined.
            if(aLon < 0.0f) aLon = 0.0f;

            double latA = 0.0005202913631633718 * (1922.0f * utm_y - Math.Sqrt(aLon));
            double latB = 0.0005202913631633718 * (1922.0f * utm_y + Math.Sqrt(aLon));
            double lat;
            // The sign of y selects which of the two quadratic roots is used as the new latitude.
            if(y < 0.0f) lat = latA;
            else 			lat = latB;

            latlon128.mLonX128 = aLat;
            latlon128.mLatY128 = lat;
            
        }

        private FLSingleton()
        {
            // Built once with the singleton, so getAutoStatusElements always returns this same
            // object.
            this.m_asElement = new AutoStatusElements();
        }

        public static void debug(string msg)
        {
            if (m_instance.m_isDebug == DEBUG_MODE_DISABLE)
            {
                return;
            }
        }

        public static void setDebugEnable()
        {
            m_instance.m_isDebug = DEBUG_MODE_ENABLE;
        }

        /// <summary>
        /// Toggles between 0 and 40. isSpdDebug returns the number itself, not a flag.
        /// </summary>
        public static void flipDebugSpd40kmh()
        {
            if (m_instance.m_debug_spd == 0)
            {
                m_instance.m_debug_spd = 40;
            }
            else
            {
                m_instance.m_debug_spd = 0;
            }

        }

        public static int isSpdDebug()
        {
            return m_instance.m_debug_spd;
        }

        public void setBatchComName(String name)
        {
            this.m_batchComName = name;
        }

        public String getBatchComName()
        {
            return this.m_batchComName;
        }

        public void setExePath(String path)
        {
            this.m_exepath = path;
        }

        public String getExePath()
        {
            return this.m_exepath;
        }

        public void setAutoMode()
        {
            this.m_automode = true;
        }
        public Boolean isAutomode()
        {
            return this.m_automode;
        }

        private String m_FileNamePrefix;
        public void setFileNamePrefix(String str)
        {
            m_FileNamePrefix = str;
        }

        public String getFileNamePrefix()
        {
            return this.m_FileNamePrefix;
        }

        public void setSaveFolderPath(String path)
        {
            this.m_saveFolder = path;
        }

        public String getSaveFolderPath()
        {
            return this.m_saveFolder;
        }

        /// <summary>
        /// Opens the file in append mode on every call, writes the message followed by CRLF and
        /// closes it. An IOException is printed and not passed on to the caller.
        /// </summary>
        public static void AppendToFile(String file,String msg)
        {
            try
            {
                var sw = new java.io.FileWriter(new java.io.File(file), true);
                sw.write(msg + "\r\n");
                sw.close();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
        }

        
        /// <summary>
        /// Behaves exactly like AppendToFile.
        /// </summary>
        public static void AppendToFileNoComment(String file, String msg)
        {
            try
            {
                var sw = new java.io.FileWriter(new java.io.File(file), true);
                sw.write(msg + "\r\n");
                sw.close();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
        }

        public void setLoggingMode(int mode)
        {
            this.m_logging_mode = mode;
        }

        public int getLoggingMode()
        {
            return this.m_logging_mode;
        }

        public static double getLineLengthDeg(double x1, double y1, double x2, double y2)
        {
            // Converts degrees to 1/128 arc-second units before measuring, so 1 degree becomes
            // 3600×128 = 460800 units.
            return getLineLength128(x1 * 3600.0f * 128.0f, y1 * 3600.0f * 128.0f, x2 * 3600.0f * 128.0f, y2 * 3600.0f * 128.0f);
        }

        public void setMode(int mode)
        {
            this.m_Mode = mode;
        }
        
        public int getMode()
        {
            return this.m_Mode;
        }
    }
}
