using System;
using System.Collections;
using System.Drawing.Printing;

namespace TellaVia
{
    /// <summary>
    /// Application state shared by the logger intake code, modelled on jp.mivalia's FLSingleton.
    /// </summary>
    class FLSingleton
    {
        public const int LOGMODE_CONVERTER = 0;
        public const int LOGMODE_LIVE = 1;
        public const int LOGMODE_CONVERTED = 2;

        private static FLSingleton m_instance = null;
        private static bool m_isClient = false;
        private static bool m_isAnalyzerClient = false;
        private static bool m_isGetMacOnly = false;

        private AutoStatusElements m_asElement = new AutoStatusElements();
        private string m_batchComName = "";
        private string m_exepath = "";
        private bool m_automode = false;
        private string m_FileNamePrefix = "";
        private string m_saveFolder = "";
        private int m_logging_mode = LOGMODE_LIVE;
        private int m_Mode = 0;
        private bool m_isSpecS = false;
        private string m_dummyBps = "";
        private string m_dummyPort = "";
        private Hashtable m_serialPorts = new Hashtable();

        public static FLSingleton getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new FLSingleton();
            }
            return m_instance;
        }

        public static void setIsClient(bool isClient) { m_isClient = isClient; }
        public static bool getIsClient() { return m_isClient; }
        public static void setIsAnalyzerClient(bool isClient) { m_isAnalyzerClient = isClient; }
        public static bool getIsAnalyzerClient() { return m_isAnalyzerClient; }
        public static void setIsGetMacOnly(bool isMacOnly) { m_isGetMacOnly = isMacOnly; }
        public static bool getIsGetMacOnly() { return m_isGetMacOnly; }

        /// <summary>
        /// Appends the line and a CRLF; IO errors are swallowed.
        /// </summary>
        public static void AppendToFile(string file, string msg)
        {
            try
            {
                System.IO.File.AppendAllText(file, msg + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Distance in metres between two points given in 1/128 arc-second units.
        /// </summary>
        public static double getLineLength128(double x1, double y1, double x2, double y2)
        {
            double average_lat128 = (y2 + y1) / 2.0;
            average_lat128 = average_lat128 / (60.0f * 60.0f * 128.0f);

            double temp_x = (x2 - x1) * 30.92 / 128.0f * Math.Cos(average_lat128 * Math.PI / 180.0f);
            double temp_y = (y2 - y1) * 31.0f / 128.0f;

            return Math.Sqrt(temp_x * temp_x + temp_y * temp_y);
        }

        public static double getLineLengthDeg(double x1, double y1, double x2, double y2)
        {
            return getLineLength128(x1 * 3600.0f * 128.0f, y1 * 3600.0f * 128.0f, x2 * 3600.0f * 128.0f, y2 * 3600.0f * 128.0f);
        }

        /// <summary>
        /// The smaller angle between two directions in degrees, 0 to 180.
        /// </summary>
        public static double getDeltaDegree(double a, double b)
        {
            double d = Math.Abs(a - b) % 360.0;
            return d > 180.0 ? 360.0 - d : d;
        }

        /// <summary>
        /// {lon, lat} in degrees of the point x metres east and y metres north of the origin: the
        /// inverse of getLineLength128 along each axis at the origin's latitude.
        /// </summary>
        public static double[] convMeterToLatLonDeg(double x, double y, double orgLonDeg, double orgLatDeg)
        {
            double lon = orgLonDeg + x * 128.0 / (30.92 * Math.Cos(orgLatDeg * Math.PI / 180.0f)) / 460800.0;
            double lat = orgLatDeg + y * 128.0 / 31.0 / 460800.0;
            return new double[] { lon, lat };
        }

        public static int isSpdDebug()
        {
            return 0;
        }

        public AutoStatusElements getAutoStatusElements() { return m_asElement; }
        public bool isBestBest() { return true; }
        public void setBatchComName(string name) { m_batchComName = name; }
        public void setExePath(string path) { m_exepath = path; }
        public void setAutoMode() { m_automode = true; }
        public bool isAutomode() { return m_automode; }
        public void setFileNamePrefix(string str) { m_FileNamePrefix = str; }
        public string getFileNamePrefix() { return m_FileNamePrefix; }
        public string getSaveFolderPath() { return m_saveFolder; }
        public void setLoggingMode(int mode) { m_logging_mode = mode; }
        public int getLoggingMode() { return m_logging_mode; }
        public void setMode(int mode) { m_Mode = mode; }
        public int getMode() { return m_Mode; }
        public void setSpecS() { m_isSpecS = true; }

        /// <summary>
        /// Records the port a worker child is started for.
        /// </summary>
        public void setDummyPortInfo(string bps, string port)
        {
            m_dummyBps = bps;
            m_dummyPort = port;
        }

        public string getPrevComPortNo() { return m_dummyPort; }

        public int getSerialPortInstanceNum() { return m_serialPorts.Count; }

        public SerialPortMdl getSerialPortInstanceByComName(string com)
        {
            return (SerialPortMdl)m_serialPorts[com];
        }

        public void removeSerialPort(string com)
        {
            m_serialPorts.Remove(com);
        }

        public string getPrinterName()
        {
            return new PrintDocument().PrinterSettings.PrinterName;
        }
    }
}
