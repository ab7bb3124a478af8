using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

using TellaVia;

namespace LAP_ZallaLix
{
    /// <summary>
    /// The allow-list of loggers (GL-770 terminal ids, QST1000X MAC addresses) that need a
    /// licence. It is fetched from the licence server; when the server cannot be reached the list
    /// stays empty and such loggers are refused.
    /// </summary>
    public class License
    {
        private const string TAG = "License";
        private const string mac_url = "https://licence-server.example/lapauth/?mode=cpn";
        private LoggerStatus logger_status;
        private List<string> macList = new List<string>();

        public License(LoggerStatus status)
        {
            logger_status = status;
        }

        /// <summary>
        /// Runs on its own thread while the detect queue waits. Lines after "maclist=" hold
        /// "id,type".
        /// </summary>
        public void macRegistChecker()
        {
            Regex reg_macinfo = new Regex(@"^([0-9a-zA-Z]{1,20}),([0-9]{1,10})");
            List<string> list = new List<string>();
            try
            {
                WebRequest request = WebRequest.Create(mac_url
                    + @"&method=maclist&utimesec=" + Properties.Settings.Default.utimesec.ToString());
                request.Method = "GET";
                request.Timeout = 30000;
                using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    bool isMaclistmode = false;
                    while (sr.EndOfStream == false)
                    {
                        string line = sr.ReadLine();
                        if (line.StartsWith("maclist="))
                        {
                            isMaclistmode = true;
                            continue;
                        }
                        Match match = reg_macinfo.Match(line);
                        if (isMaclistmode && match.Success)
                        {
                            list.Add(match.Groups[1].Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UtilSingleton.d(TAG, e.Message);
            }
            lock (macList)
            {
                macList.AddRange(list);
            }
        }

        public bool isRegisted(string id)
        {
            lock (macList)
            {
                return macList.Contains(id);
            }
        }
    }
}
