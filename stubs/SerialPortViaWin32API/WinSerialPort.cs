// Stands in for the SerialPortViaWin32API library: 005's ISerialPort over System.IO.Ports.SerialPort.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using QuavoZa.Serial;
using QuavoZa.Serial.TsiLogger;

namespace SerialPortViaWin32API
{
    /// <summary>
    /// Reads are synchronous: bytes come in through Read into a buffer that ReadByte and ReadLine
    /// take from, so a line cut by a timeout is completed by the next call.
    /// </summary>
    public class WinSerialPort : ISerialPort
    {
        private const int BYTE_TIMEOUT_MS = 50;
        private SerialPort port;
        private VmConnectStatus vmStatus;
        private readonly List<byte> pending = new List<byte>();
        private readonly byte[] chunk = new byte[8192];

        public List<string> GetSerialPortList()
        {
            return SerialPort.GetPortNames().ToList();
        }

        public bool OpenSerial8N1(string portName, uint baudRate)
        {
            Close();
            try
            {
                port = new SerialPort(portName, (int)baudRate, Parity.None, 8, StopBits.One);
                port.Handshake = Handshake.None;
                port.Encoding = Encoding.ASCII;
                port.Open();
                trace("open " + portName + " " + baudRate);
                return true;
            }
            catch (Exception e)
            {
                trace("cannot open " + portName + ": " + e.Message);
                port = null;
                return false;
            }
        }

        public void Close()
        {
            pending.Clear();
            if (port == null)
            {
                return;
            }
            try
            {
                port.Close();
            }
            catch (Exception)
            {
            }
            port = null;
        }

        public void Write(byte[] buffer, uint offset, uint size)
        {
            port?.Write(buffer, (int)offset, (int)size);
        }

        public void WriteLine(string line)
        {
            port?.Write(line + "\r\n");
        }

        public void setVmConnectStatus(VmConnectStatus vmStatus)
        {
            this.vmStatus = vmStatus;
        }

        /// <summary>
        /// One byte, or -1 when none comes within a short time.
        /// </summary>
        public int ReadByte()
        {
            if (pending.Count == 0 && !fill(BYTE_TIMEOUT_MS))
            {
                return -1;
            }
            int b = pending[0];
            pending.RemoveAt(0);
            return b;
        }

        /// <summary>
        /// The next non-empty line without its line end, or "" when none is complete within
        /// timeout_ms.
        /// </summary>
        public string ReadLine(int timeout_ms)
        {
            var end = DateTime.Now.AddMilliseconds(timeout_ms);
            var from = 0;
            while (true)
            {
                var nl = pending.IndexOf((byte)'\n', from);
                if (nl >= 0)
                {
                    var line = Encoding.ASCII.GetString(pending.GetRange(0, nl).ToArray()).TrimEnd('\r');
                    pending.RemoveRange(0, nl + 1);
                    from = 0;
                    if (line.Length > 0)
                    {
                        trace("< " + (line.Length > 80 ? line.Substring(0, 80) + "..." : line));
                        return line;
                    }
                    continue;
                }
                from = pending.Count;
                var left = (int)(end - DateTime.Now).TotalMilliseconds;
                if (left <= 0 || !fill(left))
                {
                    return "";
                }
            }
        }

        private bool fill(int timeout_ms)
        {
            if (port == null)
            {
                return false;
            }
            try
            {
                port.ReadTimeout = Math.Max(1, timeout_ms);
                var n = port.Read(chunk, 0, chunk.Length);
                pending.AddRange(chunk.Take(n));
                return n > 0;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (Exception e)
            {
                trace("read error: " + e.Message);
                return false;
            }
        }

        private void trace(string msg)
        {
            vmStatus?.d(msg);
        }
    }
}
