/*
 * Builds checksummed NMEA-style commands and performs one request-reply exchange with retries over
 * an ISerialPort. The checksum is the XOR of every character between '$' and '*', written as two
 * uppercase hex digits. watchSerialPort sends the command, then either scans text lines for one
 * with a valid checksum containing the expected reply, or reads a headed 4096-byte block with a
 * trailing XOR byte; matches go to the status object's resQueue or binQueue, and running out of
 * retries sets opType to ERROR.
 */
namespace QuavoZa.Serial.TsiLogger
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Holds one request, the reply text it waits for, a per-read timeout and a retry count.
    /// Requests containing "$mivalia,40," expect a binary block; all others expect a text line.
    /// </summary>
    public class Cmd
    {
        /// <summary>
        /// Example: "ABC" gives 0x41 ^ 0x42 ^ 0x43 = 0x40, so the result is "$ABC*40\r\n".
        /// </summary>
        public static string getCheckSumedCmd (string cmd)
        {

            return '$' + cmd + "*" + Cmd.getCheckSum0x00String (cmd) + "\r\n";
        }

        /// <summary>
        /// Pads to two digits, so an XOR of 0x0A becomes "0A"; empty input returns "".
        /// </summary>
        public static string getCheckSum0x00String (string cmd)
        {
            var ary = cmd.ToCharArray ();

            if (ary.Length == 0)
            {
                return "";
            }

            var pty = Cmd.getPtyByte (ary);
            if (pty < 16)
            {
                return "0" + string.Format ("{0:X}", (int)pty);
            }
            return string.Format ("{0:X}", (int)pty);
        }

        /// <summary>
        /// Each char is cast to byte, so only its low 8 bits enter the XOR.
        /// </summary>
        private static byte getPtyByte (char[] ary)
        {
            byte pty = 0;
            pty = (byte)ary[0];
            for (var idx = 1; idx < ary.Length; idx++)
            {
                pty ^= (byte)ary[idx];
            }
            return pty;
        }

        private static byte getPtyByte2 (byte[] ary)
        {
            byte pty = 0;
            pty = ary[0];

            var size = ary.Length;
            for (var idx = 1; idx < size; idx++)
            {
                pty ^= ary[idx];
            }
            return pty;
        }

        /// <summary>
        /// Strips the leading '$' and trailing whitespace, splits on '*', and compares the XOR of
        /// the body's UTF-8 bytes with the hex field after the first '*'. Example: "$ABC*40" is
        /// true. Missing '*' or an unparsable hex field gives false.
        /// </summary>
        public static bool checkPty (string nmea)
        {
            var msg = nmea.TrimStart ('$').TrimEnd ().Split ('*');
            if (msg.Length == 1)
            {
                return false;
            }

            try
            {
                var ptyTmp = Cmd.getPtyByte2 (Encoding.UTF8.GetBytes (msg[0].ToCharArray ()));
                var pty = Convert.ToByte (msg[1], 16);
                if (ptyTmp == pty)
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Example: "$ABC*40\r\n" gives "ABC". Split always yields at least one element, so ms[0]
        /// exists.
        /// </summary>
        public static string getMessageBody (string nmea)
        {
            string[] ms = nmea.TrimStart ('$').TrimEnd ('\n').TrimEnd ('\r').Split ('*');

            if (ms.Length == 0)
            {
                return "";
            }
            return ms[0];
        }

        public string cmd { get; private set; } = "";
        public string ack { get; set; } = "";

        private int timeout_ms { get; set; } = 200; // ms
        private int retry { get; set; } = 3;

        private Cmd (string cmd, string ack, int timeout_ms = 200, int retry = 3)
        {
            this.cmd = Cmd.getCheckSumedCmd (cmd);
            this.ack = ack;
            this.timeout_ms = timeout_ms;
            this.retry = retry;
        }

        /// <summary>
        /// Sole public way to build a Cmd; the stored cmd is already framed with '$', checksum and
        /// CRLF.
        /// </summary>
        public static Cmd I (string cmd, string ack, int timeout_ms = 100, int retry = 6)
        {
            return new Cmd (cmd, ack, timeout_ms, retry);
        }

        /// <summary>
        /// Resets vmStatus.retry, then sends up to retry times, stopping at the first success. On
        /// the binary path, input is drained before each send until ReadByte returns 0 or less, so
        /// a zero byte also ends the draining.
        /// </summary>
        public bool watchSerialPort (ref ISerialPort serial, ref VmConnectStatus vmStatus)
        {
            vmStatus.retry = 0;
            if (this.cmd.Contains ("$mivalia,40,"))
            {
                var i = 0;
                for (; i < this.retry; i++)
                {
                    while (serial.ReadByte () > 0)
                    {
                        // ignore all
                    }
                    serial.WriteLine (this.cmd);
                    vmStatus.d (this.cmd);
                    if (this.watchSerialPortBin (ref i, ref serial, ref vmStatus))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (var i = 0; i < this.retry; i++)
                {
                    serial.WriteLine (this.cmd);
                    vmStatus.d (this.cmd);
                    if (this.watchSerialPortText (ref i, ref serial, ref vmStatus))
                    {
                        return true;
                    }
                }
            }

            vmStatus.d ("retry count out at " + this.cmd);
            vmStatus.opType = VmConnectStatus.OperationState.ERROR;

            return false;
        }

        /// <summary>
        /// The expected reply is "$mivalia,41,", then exactly 4096 raw bytes, then one byte equal to
        /// the XOR of those 4096 bytes. The whole exchange must finish within timeout_ms.
        /// </summary>
        private bool watchSerialPortBin (ref int i, ref ISerialPort serial, ref VmConnectStatus vmStatus)
        {
            // An empty ack means no reply is awaited and the send alone counts as success.
            if (this.ack.Length == 0)
            {
                return true;
            }

            var start = DateTime.Now.Ticks;
            // A DateTime tick is 100 ns, so timeout_ms * 10 * 1000 ticks equals timeout_ms; for
            // 100 ms that is 1,000,000 ticks.
            var end = start + (long)this.timeout_ms * 10 * 1000;
            var readComment = false;
            var readBin = false;
            var commentString = "";
            Byte pty_w_total = 0x00;
            var binSize = (UInt32)4096;
            var bin = new byte[binSize];

            while (DateTime.Now.Ticks < end)
            {
                int readChar;
                // Until the header is complete, one byte is read per pass; bytes before the first
                // '$' are dropped.
                if (!readBin || !readComment)
                {
                    readChar = serial.ReadByte ();

                    if (readChar == -1)
                    {
                        continue;
                    }

                    var c = (char)readChar;

                    if (!readComment)
                    {
                        if (c == '$')
                        {
                            readComment = true;
                            pty_w_total = 0x00;
                            commentString += c.ToString ();
                        }
                        continue;

                    }

                    if (!readBin)
                    {
                        commentString += c.ToString ();
                        // Anything longer than the header is a different reply, and the attempt
                        // fails at once without counting a retry.
                        if (commentString.Length > "$mivalia,41,".Length)
                        {
                            return false;
                        }

                        // The header is compared after every character and reading goes on until
                        // it matches exactly.
                        if (commentString.CompareTo ("$mivalia,41,") != 0)
                        {
                            continue;
                        }
                        readBin = true;
                        continue;
                    }
                }

                pty_w_total = 0x00;
                // Each byte waits until it arrives or the shared deadline passes; bytes not read
                // by the deadline keep their zero value, and the parity check below decides the
                // outcome.
                for (var i_mivalia = 0u; i_mivalia < binSize; i_mivalia++)
                {
                    while (DateTime.Now.Ticks < end)
                    {
                        var binByte = serial.ReadByte ();
                        if (binByte != -1)
                        {
                            bin[i_mivalia] = (Byte)binByte;
                            pty_w_total ^= (Byte)binByte;
                            break;
                        }
                    }
                }

                // The parity byte must be ready immediately after the block; a -1 read fails the
                // attempt.
                readChar = serial.ReadByte ();
                if (readChar == -1)
                {
                    return false;
                }
                if (pty_w_total != (Byte)readChar)
                {
                    return false;
                }

                // The block is queued only after its parity matches.
                vmStatus.binQueue.Enqueue (bin);
                return true;
            }

            // Only a deadline reached before the header completes counts as a retry here.
            vmStatus.retry++;
            vmStatus.d ("retry " + i);
            return false;
        }

        /// <summary>
        /// Reads lines until one with a valid checksum contains ack; lines failing the checksum or
        /// lacking ack are skipped. An empty read is treated as a timeout, counts a retry and fails
        /// the attempt.
        /// </summary>
        private bool watchSerialPortText (ref int i, ref ISerialPort serial, ref VmConnectStatus vmStatus)
        {
            if (this.ack.Length == 0)
            {
                return true;
            }

            string line;
            while (true)
            {

                line = serial.ReadLine (this.timeout_ms);
                if (line.Length == 0)
                {
                    System.Console.WriteLine ("brake timeout: " + this.cmd);
                    vmStatus.retry++;
                    vmStatus.d ("retry " + i);
                    return false;
                }

                if (Cmd.checkPty (line))
                {
                    line = Cmd.getMessageBody (line);
                    vmStatus.d (line);
                    if (line.Contains (ack))
                    {
                        break;
                    }
                }
            }

            // The stored line is the body without '$' and checksum, which the save methods split
            // on commas.
            vmStatus.resQueue.Enqueue (line);
            return true;

        }
    }
}
