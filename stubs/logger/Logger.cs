// Stands in for a serial GPS lap logger (TSI/MTK protocol, and the mivalia_g28v01 DP3 block reader) on a pty linked as /dev/ttyUSB<n>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace LoggerStandIn
{
    class Pt
    {
        public double utc, lat, lon, kmh = double.NaN, height, course = double.NaN;
    }

    class Logger
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcflush(int fd, int queue);
        [DllImport("libc", SetLastError = true)] static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] static extern int poll(int[] fds, uint n, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int unlink(string path);
        [DllImport("libc", SetLastError = true)] static extern int readlink(string path, byte[] buf, IntPtr n);

        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_GETFL = 3, F_SETFL = 4, EEXIST = 17, EAGAIN = 11;
        // MTK field widths in bytes, by format bit (MtkParser.parseMtkFormatHeader)
        static readonly int[] Width = { 4, 2, 8, 8, 4, 4, 4, 2, 4, 2, 2, 2, 2, 4, 2, 2, 2, 2, 2 };
        const int BLOCK = 4096;

        static string model = "TSI_747PROj", mac = "001C88A1B2C3", terminalId = "77012345", version = "1.77", link;
        static uint mask = 0x3F, mask0;
        static byte[] log = new byte[0], dp3 = new byte[0];
        static readonly Dictionary<string, string> config = new Dictionary<string, string>();
        static volatile bool running = true;
        static int master;

        static int Main(string[] args)
        {
            string track = null;
            int points = 40;
            double speed = 60, start = 1700000000;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--model": model = v; break;
                    case "--mac": mac = v; break;
                    case "--serial": terminalId = v; break;
                    case "--ver": version = v; break;
                    case "--fmt": mask = Convert.ToUInt32(v, 16); break;
                    case "--track": track = v; break;
                    case "--points": points = int.Parse(v); break;
                    case "--speed": speed = double.Parse(v, CultureInfo.InvariantCulture); break;
                    case "--start": start = double.Parse(v, CultureInfo.InvariantCulture); break;
                    case "--port": link = v; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: logger [--model TSI_747PROj] [--mac 001C88A1B2C3] [--serial 77012345] [--ver 1.77] [--fmt 0000003F]\n" +
                    "  [--track file.csv|file.nmea | --points 40 --speed 60 --start 1700000000] [--port /dev/ttyUSB0]");
                return 2;
            }
            mask0 = mask;
            List<Pt> pts = track != null ? ReadTrack(track) : MakeTrack(points, speed, start);
            Course(pts);
            log = BuildMtkLog(pts);
            dp3 = BuildDp3(pts);

            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("cannot open a pty: errno " + Marshal.GetLastWin32Error());
                return 1;
            }
            string pts_ = Marshal.PtrToStringAnsi(ptsname(master));
            // our own open end keeps the pty alive (no EIO) while the host closes and reopens the port
            int slave = open(pts_, O_RDWR | O_NOCTTY);
            var tio = new byte[256];
            tcgetattr(slave, tio);
            cfmakeraw(tio);
            tcsetattr(slave, 0, tio);
            fcntl(master, F_SETFL, fcntl(master, F_GETFL, 0) | O_NONBLOCK);
            if (!Link(pts_))
            {
                return 1;
            }

            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGHUP) };
            new Thread(() => { UnixSignal.WaitAny(signals); running = false; }) { IsBackground = true }.Start();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) if (l.Trim() == "quit") running = false; }) { IsBackground = true }.Start();

            Say("port=" + link);
            Say("pty=" + pts_);
            Say("model=" + model + " mac=" + mac + " serial=" + terminalId + " ver=" + version + " fmt=" + mask.ToString("X8") + " points=" + pts.Count);
            Say("rcd_adr=" + log.Length);
            Say("ready");

            try
            {
                Serve(slave);
            }
            finally
            {
                unlink(link);
            }
            Say("closed " + link);
            return 0;
        }

        static void Say(string s)
        {
            try { Console.WriteLine(s); } catch (IOException) { } // nobody reads our output any more: keep answering
        }

        static void Serve(int slave)
        {
            var line = new StringBuilder();
            var buf = new byte[8192];
            var pfd = new int[2];
            while (running)
            {
                pfd[0] = master; pfd[1] = 1; // struct pollfd: fd, events POLLIN, revents
                if (poll(pfd, 1, 200) <= 0)
                {
                    continue;
                }
                long n = (long)read(master, buf, (IntPtr)buf.Length);
                if (n <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    char c = (char)buf[i];
                    if (c == '\r' || c == '\n')
                    {
                        try
                        {
                            if (line.Length > 0) Answer(line.ToString(), slave);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
                        {
                            Say("< " + line + " (not understood: " + e.Message + ")"); // a device ignores it
                        }
                        line.Clear();
                    }
                    else
                    {
                        line.Append(c);
                    }
                }
            }
        }

        static bool Link(string pts)
        {
            if (link != null)
            {
                if (readlink(link, new byte[256], (IntPtr)256) > 0) unlink(link); // a link left by an earlier run
                if (symlink(pts, link) == 0) return true;
            }
            else
            {
                for (int i = 0; i < 256; i++)
                {
                    link = "/dev/ttyUSB" + i;
                    if (symlink(pts, link) == 0) return true;
                    if (Marshal.GetLastWin32Error() != EEXIST) break;
                }
            }
            Console.Error.WriteLine("cannot link " + link + " to " + pts + ": errno " + Marshal.GetLastWin32Error() + " (/dev needs root; or give --port <path>)");
            return false;
        }

        // ---- the protocol ----

        static string Sum(string body)
        {
            byte x = 0;
            foreach (char c in body) x ^= (byte)c;
            return x.ToString("X2");
        }

        static void Answer(string l, int slave)
        {
            int d = l.IndexOf('$');
            if (d < 0) return;
            string[] m = l.Substring(d + 1).Split('*');
            string body = m[0];
            if (m.Length > 1 && m[1].Trim().Length > 0 && m[1].Trim() != Sum(body))
            {
                Say("< " + l.Substring(d) + " (bad checksum, ignored)");
                return;
            }
            Say("< " + body);
            string[] f = body.Split(',');
            string cmd = f[0], sub = f.Length > 1 ? f[1] : "";
            if (cmd == "PTSI000")
            {
                Reply(slave, "PTSI001," + model);
            }
            else if (cmd == "PMTK492")
            {
                Reply(slave, "PMTK592," + mac);
            }
            else if (cmd == "PTSI770")
            {
                Reply(slave, "PTSI770," + sub + "," + (f.Length > 2 ? f[2] : "") + "," + terminalId);
            }
            else if (cmd == "PTSI999")
            {
                Reply(slave, "PTSI999," + sub + ",2014," + version + ",6.10");
            }
            else if (cmd == "mivalia" && sub == "40" && f.Length > 2)
            {
                int block = int.Parse(f[2]);
                var data = Enumerable.Repeat((byte)0xFF, BLOCK).ToArray();
                if ((long)block * BLOCK < dp3.Length) Array.Copy(dp3, block * BLOCK, data, 0, Math.Min(BLOCK, dp3.Length - block * BLOCK));
                byte x = 0;
                foreach (byte b in data) x ^= b;
                var head = Encoding.ASCII.GetBytes("$mivalia,41,");
                Send(slave, head.Concat(data).Concat(new[] { x }).ToArray());
                Say("> mivalia,41,<block " + block + ", 4096 bytes>");
            }
            else if (cmd == "PMTK182" && sub == "2" && f.Length > 2)
            {
                string v;
                if (f[2] == "2") v = mask.ToString("X8");
                else if (f[2] == "8") v = log.Length.ToString("X8");
                else if (!config.TryGetValue(f[2], out v)) v = "0";
                Reply(slave, "PMTK182,3," + f[2] + "," + v);
            }
            else if (cmd == "PMTK182" && sub == "7" && f.Length > 3)
            {
                long adr = Convert.ToInt64(f[2], 16), size = Convert.ToInt64(f[3], 16);
                var hex = new StringBuilder((int)size * 2);
                for (long a = adr; a < adr + size; a++) hex.Append((a < log.Length ? log[a] : (byte)0xFF).ToString("X2"));
                Reply(slave, "PMTK182,8," + adr.ToString("X8") + "," + hex, "PMTK182,8," + adr.ToString("X8") + ",<" + size + " bytes>");
            }
            else if (cmd == "PMTK182" && sub == "6")
            {
                log = new byte[0];
                dp3 = new byte[0];
                Say("erased");
                Say("rcd_adr=0");
                Reply(slave, "PMTK001,182,6,3");
            }
            else if (cmd == "PMTK182" && sub == "14")
            {
                Say("baud=" + (f.Length > 2 ? f[2] : ""));
                Reply(slave, "PMTK001,182,14,3");
            }
            else if (cmd == "PMTK182" && (sub == "3" || sub == "8"))
            {
                // a reply, not a command (seen when the host echoes)
            }
            else if (cmd.StartsWith("PMTK") && int.TryParse(cmd.Substring(4), out int no) && no < 500 && no != 1)
            {
                // any other MTK command: a set stores its value for the matching query, all get "succeeded"
                if (cmd == "PMTK182" && sub == "1" && f.Length > 3) config[f[2]] = f[3];
                if (cmd == "PMTK182" && sub == "1" && f.Length > 3 && f[2] == "2") mask = Convert.ToUInt32(f[3], 16); // the log format, for records logged from now on
                if (cmd == "PMTK104") { config.Clear(); mask = mask0; } // full cold start: factory settings
                Reply(slave, "PMTK001," + no + (cmd == "PMTK182" ? "," + sub : "") + ",3");
            }
        }

        static void Reply(int slave, string body, string shown = null)
        {
            Send(slave, Encoding.ASCII.GetBytes("$" + body + "*" + Sum(body) + "\r\n"));
            Say("> " + (shown ?? body));
        }

        // Writes all of it; if the host has closed the port and left the buffer full, its unread input is dropped.
        static void Send(int slave, byte[] data)
        {
            int off = 0, waited = 0;
            while (off < data.Length && running)
            {
                var part = off == 0 ? data : data.Skip(off).ToArray();
                long n = (long)write(master, part, (IntPtr)part.Length);
                if (n > 0) { off += (int)n; waited = 0; continue; }
                if (n < 0 && Marshal.GetLastWin32Error() != EAGAIN) return;
                Thread.Sleep(5);
                if ((waited += 5) >= 2000) { tcflush(slave, 0); waited = 0; }
            }
        }

        // ---- the track ----

        static List<Pt> MakeTrack(int n, double kmh, double start)
        {
            // a circle of 150 m radius, one point a second
            var pts = new List<Pt>();
            double r = 150, lat0 = 35.3717, lon0 = 138.9270, w = kmh / 3.6 / r;
            for (int i = 0; i < n; i++)
            {
                double a = w * i;
                pts.Add(new Pt
                {
                    utc = start + i, kmh = kmh, height = 550 + 5 * Math.Sin(a),
                    lat = lat0 + r * Math.Sin(a) / 111320,
                    lon = lon0 + r * (1 - Math.Cos(a)) / (111320 * Math.Cos(lat0 * Math.PI / 180)),
                });
            }
            return pts;
        }

        // CSV lines "utc,lat,lon[,km/h[,height m]]" (utc: unix seconds or a UTC date-time), or NMEA $GPRMC (+ $GPGGA height)
        static List<Pt> ReadTrack(string file)
        {
            var pts = new List<Pt>();
            var ic = CultureInfo.InvariantCulture;
            double height = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                string l = raw.Trim();
                string[] f = l.Split('*')[0].Split(',');
                try
                {
                    if (l.StartsWith("$") && f[0].EndsWith("GGA") && f.Length > 9 && f[9].Length > 0)
                    {
                        height = double.Parse(f[9], ic);
                    }
                    else if (l.StartsWith("$") && f[0].EndsWith("RMC") && f.Length > 9 && f[2] == "A")
                    {
                        var t = DateTime.ParseExact(f[9] + f[1].Split('.')[0], "ddMMyyHHmmss", ic, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                        double frac = f[1].Contains('.') ? double.Parse("0." + f[1].Split('.')[1], ic) : 0;
                        pts.Add(new Pt
                        {
                            utc = Unix(t) + frac, height = height,
                            lat = NmeaDeg(f[3]) * (f[4] == "S" ? -1 : 1), lon = NmeaDeg(f[5]) * (f[6] == "W" ? -1 : 1),
                            kmh = double.Parse(f[7], ic) * 1.852, course = f[8].Length > 0 ? double.Parse(f[8], ic) : double.NaN,
                        });
                    }
                    else if (!l.StartsWith("$") && f.Length >= 3)
                    {
                        var p = new Pt();
                        p.utc = double.TryParse(f[0], NumberStyles.Float, ic, out double u) ? u
                            : Unix(DateTime.Parse(f[0], ic, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                        p.lat = double.Parse(f[1], ic);
                        p.lon = double.Parse(f[2], ic);
                        if (f.Length > 3 && f[3].Trim().Length > 0) p.kmh = double.Parse(f[3], ic);
                        if (f.Length > 4 && f[4].Trim().Length > 0) p.height = double.Parse(f[4], ic);
                        pts.Add(p);
                    }
                }
                catch (FormatException)
                {
                    // a header or a line of another kind
                }
            }
            return pts;
        }

        static double Unix(DateTime t) => (t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        static double NmeaDeg(string s)
        {
            double v = double.Parse(s, CultureInfo.InvariantCulture);
            int deg = (int)(v / 100);
            return deg + (v - deg * 100) / 60;
        }

        // fills speed and course left open, from the next (or previous) point
        static void Course(List<Pt> pts)
        {
            for (int i = 0; i < pts.Count; i++)
            {
                Pt a = pts[i > 0 && i == pts.Count - 1 ? i - 1 : i], b = pts[i > 0 && i == pts.Count - 1 ? i : Math.Min(i + 1, pts.Count - 1)];
                double dy = (b.lat - a.lat) * 111320, dx = (b.lon - a.lon) * 111320 * Math.Cos(a.lat * Math.PI / 180);
                if (double.IsNaN(pts[i].kmh)) pts[i].kmh = b.utc > a.utc ? Math.Sqrt(dx * dx + dy * dy) / (b.utc - a.utc) * 3.6 : 0;
                if (double.IsNaN(pts[i].course)) pts[i].course = (Math.Atan2(dx, dy) * 180 / Math.PI + 360) % 360;
            }
        }

        // ---- the MTK log (what MtkParser decodes) ----

        static byte[] BuildMtkLog(List<Pt> pts)
        {
            var ms = new MemoryStream();
            var head = new byte[512]; // sector header: record count, format; the host skips it
            BitConverter.GetBytes((ushort)pts.Count).CopyTo(head, 0);
            BitConverter.GetBytes(mask).CopyTo(head, 2);
            ms.Write(head, 0, head.Length);
            foreach (Pt p in pts)
            {
                byte[] r = Record(p, 0);
                // 7 x 0xAA or 8 x 0xFF inside a record would switch the parser to skip mode: move the point 1 cm
                for (int k = 1; Hex(r).Contains("AAAAAAAAAAAAAA") || Hex(r).Contains("FFFFFFFFFFFFFFFF"); k++) r = Record(p, k * 1e-7);
                ms.Write(r, 0, r.Length);
            }
            return ms.ToArray();
        }

        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");

        static byte[] Record(Pt p, double shift)
        {
            var r = new List<byte>();
            for (int bit = 0; bit < Width.Length; bit++)
            {
                if ((mask & (1u << bit)) == 0) continue;
                byte[] v;
                switch (bit)
                {
                    case 0: v = BitConverter.GetBytes((int)Math.Floor(p.utc)); break;
                    case 1: v = BitConverter.GetBytes((ushort)2); break; // SPS fix
                    case 2: v = BitConverter.GetBytes(p.lat + shift); break;
                    case 3: v = BitConverter.GetBytes(p.lon); break;
                    case 4: v = BitConverter.GetBytes((float)p.height); break;
                    case 5: v = BitConverter.GetBytes((float)p.kmh); break;
                    case 6: v = BitConverter.GetBytes((float)p.course); break;
                    case 12: v = new byte[] { 8, 10 }; break; // satellites in use, in view
                    case 17: v = BitConverter.GetBytes((ushort)1); break; // recorded by time
                    case 18: v = BitConverter.GetBytes((ushort)Math.Round((p.utc - Math.Floor(p.utc)) * 1000)); break;
                    default: v = new byte[Width[bit]]; break;
                }
                r.AddRange(v);
            }
            byte x = 0;
            foreach (byte b in r) x ^= b;
            r.Add((byte)'*');
            r.Add(x);
            return r.ToArray();
        }

        // ---- the DP3 image (.mivalia layout) that a mivalia_g28v01 serves in blocks ----

        static byte[] BuildDp3(List<Pt> pts)
        {
            bool height = (mask & 0x10) != 0;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(height ? 0x1100 : 0x100);
            w.Write(0);
            w.Write(0);
            w.Write(pts.Count * 16 + 256);
            w.Write(Encoding.ASCII.GetBytes(new string('0', 16)));
            var macBytes = new byte[96];
            Encoding.ASCII.GetBytes(mac, 0, Math.Min(mac.Length, 13), macBytes, 0);
            w.Write(macBytes);
            w.Write(256);
            w.Write(256 + pts.Count * 16);
            var dates = new List<int[]>();
            for (int i = 0; i < pts.Count; i++)
            {
                int ymd = int.Parse(Jst(pts[i]).ToString("yyyyMMdd"));
                if (dates.Count == 0 || dates[dates.Count - 1][0] != ymd) dates.Add(new[] { ymd, 256 + 16 * i });
            }
            for (int i = 0; i < 15; i++)
            {
                int[] d = i + Math.Max(0, dates.Count - 15) < dates.Count ? dates[i + Math.Max(0, dates.Count - 15)] : new[] { 0, 0 };
                w.Write(d[0]);
                w.Write(d[1]);
            }
            foreach (Pt p in pts)
            {
                DateTime t = Jst(p);
                BE(w, t.Hour * 100000 + t.Minute * 1000 + t.Second * 10 + t.Millisecond / 100, 4);
                BE(w, (int)(p.lon * 460800), 4);
                BE(w, (int)(p.lat * 460800), 4);
                BE(w, (int)(p.kmh * 10), 2);
                BE(w, height ? (int)(p.height * 10 + 0.5) : (int)p.course, 2);
            }
            w.Flush();
            return ms.ToArray();
        }

        static DateTime Jst(Pt p) => new DateTime(1970, 1, 1).AddSeconds(p.utc).AddHours(9);

        static void BE(BinaryWriter w, int v, int size)
        {
            for (int i = size - 1; i >= 0; i--) w.Write((byte)(v >> (8 * i)));
        }
    }
}
