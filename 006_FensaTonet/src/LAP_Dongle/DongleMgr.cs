/*
 * Looks for a serial device through WMI, sends it a random challenge and checks its reply. check
 * takes the first Win32_SerialPort whose PNP device ID matches and opens it at 115200 baud. It
 * sends an "L" keyword with four digits, then polls until delegate1, which runs on each received
 * message, sets isOk. isPtyOk then checks the reply's trailing checksum field. If it matches,
 * isPtyOk stores the expiry date and the permission list and sets status. d is an empty logging
 * hook.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Security.Cryptography;

namespace LAP_Dongle
{
    class DongleMgr
    {
        public const int ON_NORMAL = 1;
        public const int OFF_NORMAL = 2;
        public const int OFF_SPEC_S = 3;

        /// <summary>
        /// Only isPtyOk changes this, to OFF_SPEC_S or OFF_NORMAL, and only after a reply passes
        /// its checksum; getStatus returns it.
        /// </summary>
        private int status = DongleMgr.ON_NORMAL; // on おんらいのーまる 
        // off onの反対
        // spec_s onならもすこしメニューが使える

        public const string bps = "115200";

        private TellaVia.SerialPortMdl m_port;

        /// <summary>
        /// Holds the construction time until isPtyOk parses a date from a valid reply.
        /// </summary>
        private DateTime expire = DateTime.Now;
        private List<string> listPermit = new List<string>();
        private List<string> serialMsg = new List<string>();

        /// <summary>
        /// Set by delegate1 to the text before the first space of a received message; check reads
        /// it after the polling loop.
        /// </summary>
        private string okMsg = "";

        /// <summary>
        /// Set by the receive callback and read by check's polling loop; nothing resets it to
        /// false.
        /// </summary>
        private bool isOk = false;

        public int check()
        {
            WqlObjectQuery query = new WqlObjectQuery(
           "SELECT DeviceID FROM Win32_SerialPort " +
           "WHERE PNPDeviceID LIKE \"%PID_000A%\"");
            ManagementObjectSearcher searcher =
                  new ManagementObjectSearcher(query);

            string deviceId = "";
            foreach (ManagementObject entity in searcher.Get())
            {
                deviceId = entity["DeviceID"].ToString();

                d(deviceId);
                break;
            }
            // With no matching device the port is never opened and ON_NORMAL is returned at once.
            if (deviceId.Length > 0)
            {
                d("Dongle found.");
            }
            else
            {
                d("Dongle not found. enter normal online mode.");
                return DongleMgr.ON_NORMAL;
            }

            m_port = new TellaVia.SerialPortMdl();
            m_port.setDelegateMsgReceptor(delegate1);
            m_port.doOpen(deviceId,bps );

            byte[] seed = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(seed);
            }
            // The remainder runs from 0 to 9998 and "d4" pads it to four digits: a seed of 123456
            // gives 123456 % 9999 = 3468, so "L3468", and a remainder of 42 gives "L0042".
            string keyword = "L" + (BitConverter.ToUInt32(seed, 0) % 9999).ToString("d4");
            m_port.sendMsg("\r\n"+keyword+"\r\n");

            // Waits at most about 10 seconds (100 passes of 100 ms) and stops early once a reply
            // sets isOk.
            for (int i = 0; i < 100; i++)
            {
                if (isOk)
                {
                    break;
                }
                try
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
            }
            // The port is closed whether or not a reply arrived, so replies that come later are
            // not received.
            m_port.doClose();
            m_port = null;

            if (!isOk)
            {
                d("false");
            }
            else
            {
                d("ok msg: "+okMsg);
            }

            if (isPtyOk(keyword, okMsg))
            {
                d("pty ok");
                d("expire: " + expire.ToLongDateString());
            }
            else
            {
                d("pty error");
            }

            // ON_NORMAL is returned on this path too; the outcome of validation is read through
            // getStatus, getExpire and getPermitList.
            return DongleMgr.ON_NORMAL;
        }

        public bool isPtyOk(string input, string msg)
        {
            // The reply is comma-separated: a year/month/day field, any number of permission
            // fields, and a final hex checksum; fewer than two fields fails.
            string[] ary = msg.Split(',');
            if (ary.Length < 2)
            {
                return false;
            }

            // The checked text is the keyword, the literal "3733", the date field, then each
            // middle field with a comma in front; the checksum field itself is left out.
            string calc = input + "3733" + ary[0];
            for (int i = 1; i < ary.Length - 1; i++)
            {
                calc = calc + "," + ary[i];
            }
            char[] cAry = calc.ToCharArray();
            // sum is a byte, so it wraps modulo 256: characters 'A' and 'B' give 65 + 66 = 131,
            // which the final field must state as hex "83".
            byte sum = 0;
            for (int i = 0; i < cAry.Length; i++)
            {
                sum += (byte)cAry[i];
            }

            // Convert.ToInt32 with base 16 throws FormatException on non-hex text, and nothing
            // here catches it.
            int md5Check = Convert.ToInt32(ary[ary.Length - 1],16);

            if (md5Check != sum)
            {
                return false;
            }

            // Too few date parts throw on indexing, and an impossible date throws from the
            // DateTime constructor.
            string[] dateAry = ary[0].Split('/');
            int _year = Convert.ToInt32(dateAry[0]);
            int _month = Convert.ToInt32(dateAry[1]);
            int _day = Convert.ToInt32(dateAry[2]);
            expire = new DateTime(_year, _month, _day);

            // The permission list is replaced by the middle fields, in order.
            listPermit.Clear();
            for (int i = 1; i < ary.Length - 1; i++)
            {
                listPermit.Add(ary[i]);
            }

            // An exact "specs" or "specs2" element selects OFF_SPEC_S; any other list, including
            // an empty one, gives OFF_NORMAL.
            if (listPermit.Contains("specs"))
            {
                status = OFF_SPEC_S;
            }
            else if (listPermit.Contains("specs2"))
            {
                status = OFF_SPEC_S;
            }
            else
            {
                status = OFF_NORMAL;
            }

            return true;
        }


        public void d(string msg)
        {
        }

        /// <summary>
        /// Records every message. Any of "ok", "OK" or "Ok" sets isOk. From then on, each later
        /// message also overwrites okMsg with its text before the first space.
        /// </summary>
        public void delegate1(string msg)
        {
            serialMsg.Add(msg);

            if (msg.Contains("ok"))
            {
                isOk = true;
            }
            if (msg.Contains("OK"))
            {
                isOk = true;
            }
            if (msg.Contains("Ok"))
            {
                isOk = true;
            }

            if (isOk)
            {
                okMsg = msg.Split(' ')[0];
            }
        }

        public int getStatus()
        {
            return status;
        }

        /// <summary>
        /// Returns the internal list itself, so callers see later changes made by isPtyOk.
        /// </summary>
        public List<string> getPermitList()
        {
            return listPermit;
        }

        public DateTime getExpire()
        {
            return expire;
        }
    }
}
