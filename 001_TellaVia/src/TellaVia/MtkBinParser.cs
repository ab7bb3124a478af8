/*
 * Parses a binary log that arrives as chunks of hexadecimal text into position records, writes
 * them as CSV rows, and keeps the latest one for an RMC-style sentence. Callers reset state with
 * mtkLogParseInit, give the record layout bitmask through parseMtkFormatHeaderByCmd, queue chunks
 * with appendMsgAry, and drain the queue with parseMtkForThread or parseMtkTopMsg. parseMtk keeps
 * a running hex-character offset across chunks and skips the first 1024 characters (0x200 bytes)
 * as header. After that, parseMtkElement assembles fixed-size records one byte at a time and
 * carries a partial record over into the next chunk. Extension blocks, marked by runs of A or F
 * characters, are consumed until a run of B characters appears, and progress counts are sent to
 * the form.
 */
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System;

namespace TellaVia
{
    public class MtkBinParser
    {
        /// <summary>
        /// Queue of received hex-text chunks. appendMsgAry adds to the end and parseMtkForThread
        /// removes from the front; mtkLogParseInit replaces the queue, dropping anything still in
        /// it.
        /// </summary>
        private ArrayList m_msgAry = new ArrayList();
        /// <summary>
        /// Until mtkLogParseInit sets this, parseMtkForThread returns an empty string without
        /// parsing or dequeuing anything.
        /// </summary>
        private bool m_isMtkLogParseInit;
        /// <summary>
        /// rmcMessage
        /// </summary>
        private string m_hhmmss = "";
        /// <summary>
        /// Time and date of the most recently decoded record, set in parseMtkElement and read by
        /// the CSV row and getDummyRMC; a millisecond suffix is appended to the time.
        /// </summary>
        private string m_ddMMyy = "";

        /// <summary>
        /// regex
        /// </summary>
        private Regex bbbPtn = new Regex("BBBBBBBB", RegexOptions.Compiled);
        /// <summary>
        /// In normal mode, a record buffer containing 14 A characters or 16 F characters switches
        /// to extension mode, and bbbPtn's run of 8 B characters ends it.
        /// </summary>
        private Regex aaaPtn = new Regex("AAAAAAAAAAAAAA", RegexOptions.Compiled);
        private Regex fffPtn = new Regex("FFFFFFFFFFFFFFFF", RegexOptions.Compiled);

        /// <summary>
        /// parse
        /// </summary>
        private const string TAG = "MtkBinParser";

        /// <summary>
        /// Parse stages chosen by updateMtkParseStatus from m_mtkReadPos; only
        /// MPS_ENTERED_DATASECTION makes parseMtk decode records.
        /// </summary>
        private const int MPS_NOTSTART = 0;
        private const int MPS_FORMAT_PARESED = 1;
        private const int MPS_ENTERED_DATASECTION = 2;

        /// <summary>
        /// Record assembly modes for parseMtkElement; EX and EX2 are handled identically there,
        /// both consuming bytes until bbbPtn matches.
        /// </summary>
        private const int MTKNODE_MODE_NORMAL = 0;
        private const int MTKNODE_MODE_EX = 1;
        // B8-B3 specification. and MTK document specification are different.
        private const int MTKNODE_MODE_EX2 = 2;

        /// <summary>
        /// Hex characters consumed since mtkLogParseInit, summed over all chunks; this offset
        /// decides the parse stage.
        /// </summary>
        private int m_mtkReadPos;
        /// <summary>
        /// Index into the chunk currently being parsed; parseMtkForThread resets it to 0 before
        /// each chunk.
        /// </summary>
        private int m_mtkReadBufPos;
        private int m_mktReadPassedDataLen;
        private ArrayList m_MtkFormatArray;
        /// <summary>
        /// Hex characters of the record being assembled. It is kept between chunks, so a record
        /// split across two chunks is completed from the next one.
        /// </summary>
        private string m_mtk_fmt_node_buf = "";
        private bool mIsParsing = false;

        private int m_mtkParseStatus;
        /// <summary>
        /// Byte size of each record field, 0 when the format bitmask leaves the field out.
        /// parseMtkFormatHeader sets them and mtkLogParseInit zeroes them, and their order is the
        /// order of the fields within a record.
        /// </summary>
        private int m_mtk_fmt_0utc;
        private int m_mtk_fmt_1valid;
        private int m_mtk_fmt_2latitude;
        private int m_mtk_fmt_3longitude;
        private int m_mtk_fmt_4height;
        private int m_mtk_fmt_5speed;
        private int m_mtk_fmt_6track;
        private int m_mtk_fmt_7dsta;
        private int m_mtk_fmt_8dage;
        private int m_mtk_fmt_9pdop;
        private int m_mtk_fmt_10hdop;
        private int m_mtk_fmt_11vdop;
        private int m_mtk_fmt_12nsat;
        private int m_mtk_fmt_13sid;
        private int m_mtk_fmt_14ele;
        private int m_mtk_fmt_15azi;
        private int m_mtk_fmt_16snr;
        private int m_mtk_fmt_17rcr;
        private int m_mtk_fmt_18ms;
        /// <summary>
        /// Current MTKNODE_ mode; it starts at the default 0, which is normal mode.
        /// </summary>
        private int m_mtk_fmt_node_mode;
        /// <summary>
        /// Sum of the selected field sizes in bytes; parseMtkElement waits for this many bytes plus
        /// two before decoding a record.
        /// </summary>
        private int m_mtk_fmt_node_size;

        private int m_utc;
        private ushort m_valid;
        private double m_latitude;
        private double m_longitude;
        private float m_height;
        private float m_speed;
        private float m_track;
        private ushort m_dsta;
        private float m_dage;
        private ushort m_pdop;
        private ushort m_hdop;
        private ushort m_vdop;
        private ushort m_nsat;
        private uint m_sid;
        private short m_ele;
        private ushort m_azi;
        private ushort m_snr;
        private ushort m_rcr;
        private ushort m_ms;

        public bool isParsing()
        {
            return mIsParsing;
        }

        /// <summary>
        /// Optional receiver of progress messages; parseMtkForThread skips reporting while this is
        /// null.
        /// </summary>
        Form_SerialPort form = null;

        public void setForm(Form_SerialPort form)
        {
            this.form = form;
        }
        /// <summary>
        /// save
        /// </summary>
        private FileStream fs_MtkBin = null;

        /// <summary>
        /// CSV output. It stays null until setCsvPath succeeds, and while it is null
        /// parseMtkElement only logs instead of writing rows.
        /// </summary>
        private StreamWriter sw_csv = null;
        /// <summary>
        /// if closed => set filepath.
        /// </summary>
        /// <param name="csv_path"></param>
        public void setCsvPath(string csv_path)
        {
            // An already open writer is kept and the new path is ignored, so Dispose must run
            // first to switch files. A failed open is logged and leaves the writer null.
            UtilSingleton.d(TAG, "setCsvPath");
            try
            {
                if (sw_csv == null)
                {
                    sw_csv = new StreamWriter(csv_path);
                }
            }
            catch (System.Exception e)
            {
                UtilSingleton.d(TAG, e.ToString());
            }
        }

        public void Dispose()
        {
            // Clearing the writer lets setCsvPath open another file. isHeaderOut is not reset
            // here, so a later file gets no header line.
            UtilSingleton.d(TAG, "Dispose");
            if (sw_csv != null)
            {
                try
                {
                    sw_csv.Close();
                    sw_csv = null;
                }
                catch (System.Exception) { }
            }
        }


        /// <summary>
        /// Counts in hex characters of text parsed and queued; for example, 10 and 20 give the
        /// status "(10/20)".
        /// </summary>
        private int cnt_Operated;
        private int cnt_Total;
        public int getOperated()
        {
            return cnt_Operated;
        }
        public int getTotal()
        {
            return cnt_Total;
        }
        public string getParseStatus()
        {
            return "(" + cnt_Operated + "/" + cnt_Total + ")";
        }

        public int getMsgStackSize()
        {
            return m_msgAry.Count;
        }

        /// <summary>
        /// Parses all but the newest queued chunk, and only once at least three chunks are queued.
        /// </summary>
        public string parseMtkTopMsg()
        {
            return parseMtkForThread(false);
        }
        public string parseMtkForThread(bool isAll)
        {
            // With isAll false, nothing is parsed until three chunks are queued, and the newest
            // chunk stays queued. For example, five queued chunks give j = 4, so indexes 0 to 3
            // are parsed and one chunk is left.
            int j = m_msgAry.Count;
            if (!isAll)
            {
                if (j < 3)
                {
                    return getParseStatus();
                }
                j--;
            }

            for (int i = 0; i < j; i++)
            {
                string target = (string)m_msgAry[i];
                try
                {
                    // Returning here leaves every chunk in the queue.
                    if (!m_isMtkLogParseInit)
                    {
                        return "";
                    }

                    // Each chunk is read from its own start while m_mtkReadPos keeps the running
                    // offset; updateMtkParseStatus sets the stage for that offset before parsing
                    // begins.
                    m_mtkReadBufPos = 0;
                    updateMtkParseStatus();

                    parseMtk(target);
                    // This line runs only when parseMtk does not throw, so a failing chunk is not
                    // counted as operated, although it is still removed below.
                    cnt_Operated += target.Length;
                    if (form != null)
                    {
                        // The message is the header tag, then the status text, then the two raw
                        // counts, separated by commas.
                        form.DelegateMsgReceptor("%MSG_HEADER%," + getParseStatus()
                            + "," + getOperated() + "," + getTotal());
                    }

                    continue;
                }
                catch (System.Exception) { }
                // 例外はスルー
            }
            // Removes exactly the chunks visited in the loop, including any that threw.
            m_msgAry.RemoveRange(0, j);

            return getParseStatus();
        }

        public void appendMsgAry(string msg)
        {
            // Counts hex characters, the same unit used to advance cnt_Operated.
            cnt_Total += msg.Length;
            m_msgAry.Add(msg);
        }

        /// <summary>
        /// 受信した hex text をバイナリに変換してファイルに追記
        /// </summary>
        public void saveMsgAryAsBin(string path)
        {
            // Writes only chunks that are still queued, because parseMtkForThread removes the ones
            // it parses. Each pair of hex characters becomes one byte and an odd trailing
            // character is dropped; for example, "0A1" writes the single byte 0x0A. Any conversion
            // or I/O failure is swallowed.
            FileStream fs_bin = null;
            try
            {
                fs_bin = new FileStream(path, FileMode.Append);
                foreach (string msg in m_msgAry)
                {
                    for (int i = 0; i < (msg.Length - 1); i += 2)
                    {
                        string s = msg.Substring(i, 2);
                        byte b = System.Convert.ToByte(s, 16);
                        fs_bin.WriteByte(b);
                    }
                }
                fs_bin.Close();
            }
            catch (System.Exception) { }
            fs_bin = null;
        }


        public bool getIsMtkLogParseInit()
        {
            return m_isMtkLogParseInit;
        }

        /// <summary>
        /// Must run before parsing and before parseMtkFormatHeaderByCmd, because it zeroes every
        /// field size that the header call then sets.
        /// </summary>
        public void mtkLogParseInit()
        {
            m_msgAry = new ArrayList();

            m_isMtkLogParseInit = true;

            m_mtkReadPos = 0;
            m_mktReadPassedDataLen = 0;

            m_MtkFormatArray = new ArrayList();

            m_mtkParseStatus = MPS_NOTSTART;
            m_mtk_fmt_0utc = 0;
            m_mtk_fmt_1valid = 0;
            m_mtk_fmt_2latitude = 0;
            m_mtk_fmt_3longitude = 0;
            m_mtk_fmt_4height = 0;
            m_mtk_fmt_5speed = 0;
            m_mtk_fmt_6track = 0;
            m_mtk_fmt_7dsta = 0;
            m_mtk_fmt_8dage = 0;
            m_mtk_fmt_9pdop = 0;
            m_mtk_fmt_10hdop = 0;
            m_mtk_fmt_11vdop = 0;
            m_mtk_fmt_12nsat = 0;
            m_mtk_fmt_13sid = 0;
            m_mtk_fmt_14ele = 0;
            m_mtk_fmt_15azi = 0;
            m_mtk_fmt_16snr = 0;
            m_mtk_fmt_17rcr = 0;
            m_mtk_fmt_18ms = 0;
        }

        public void parseMtk(String msg)
        {
            string work = "";

            // At the start of the log, 32 hex characters (4 + 8 + 20) are consumed in three steps
            // before the header-skipping loop begins.
            if (m_mtkParseStatus == MPS_NOTSTART)
            {
                // log direction(4byte) skip.
                shiftString(4, msg, ref work);
                work = "";
                // skip time(8byte)
                shiftString(8, msg, ref work);
                // skip magocnt1(4) + magocnt2(4) + mtkformatsize(4) + seqnumber(4) + 4
                shiftString(20, msg, ref work);
                updateMtkParseStatus();
            }

            // Outside the data section, each pass consumes 16 hex characters until m_mtkReadPos
            // reaches 1024, where updateMtkParseStatus switches to record decoding.
            int nodeHeaderSize = 16;
            while (true)
            {
                // enter data section
                if (m_mtkParseStatus == MPS_ENTERED_DATASECTION)
                {
                    if (parseMtkElement(msg, ref work) < 0)
                    {
                        break;
                    }
                }
                else
                {
                    // shiftString returns 0, not a negative value, when the chunk ends exactly
                    // here; the loop then runs once more and stops on the next call's -1.
                    if (shiftString(nodeHeaderSize, msg, ref work) < 0)
                    {
                        // no more data
                        break;
                    }
                }

                work = "";

                updateMtkParseStatus();
            }

            m_mktReadPassedDataLen += msg.Length;
        }

        public void updateMtkParseStatus()
        {
            // Offsets are counted in hex characters, so each byte offset is doubled. Up to 4
            // characters gives NOTSTART, from 12 the format stage, and from 1024 (0x200 bytes) the
            // data section; between 5 and 11 the stage is left unchanged.
            if (m_mtkReadPos <= System.Convert.ToInt32("2", 16) * 2)
            {
                m_mtkParseStatus = MPS_NOTSTART;
            }

            // found format header(using Query)
            if (m_mtkReadPos >= System.Convert.ToInt32("6", 16) * 2)
            {
                m_mtkParseStatus = MPS_FORMAT_PARESED;
            }

            // 0x200 == Data logging is started
            if (m_mtkReadPos >= System.Convert.ToInt32("200", 16) * 2)
            {
                m_mtkParseStatus = MPS_ENTERED_DATASECTION;
            }
        }

        /// <summary>
        /// Assembles and decodes records from the current chunk. It returns only when shiftString
        /// reports the chunk is used up, so its result is always negative, and any partial record
        /// stays in m_mtk_fmt_node_buf for the next chunk.
        /// </summary>
        public int parseMtkElement(string msg, ref string work)
        {
            int rt = 0;
            while (true)
            {
                // special mode
                if (m_mtk_fmt_node_mode == MTKNODE_MODE_EX ||
                    m_mtk_fmt_node_mode == MTKNODE_MODE_EX2)
                {
                    // In extension mode, bytes are buffered until the buffer contains the B run;
                    // the whole buffer, including what came before the block, is then discarded.
                    string shifted = "";
                    rt = shiftString(2, msg, ref shifted);
                    m_mtk_fmt_node_buf += shifted;
                    work += shifted;
                    if (rt < 0)
                    {
                        // ignore incomplete data.
                        return rt;
                    }

                    Match m = bbbPtn.Match(m_mtk_fmt_node_buf);
                    if (m.Success == true)
                    {
                        m_mtk_fmt_node_mode = MTKNODE_MODE_NORMAL;
                        m_mtk_fmt_node_buf = "";
                    }
                }
                else
                {
                    // A record is complete at the node size plus two bytes, counted in hex
                    // characters. For example, UTC, valid, latitude, longitude, height and speed
                    // give 30 bytes, so 64 characters are collected; the last two bytes are not
                    // decoded.
                    if (m_mtk_fmt_node_buf.Length < (m_mtk_fmt_node_size + 2) * 2)
                    {
                        string shifted = "";
                        rt = shiftString(2, msg, ref shifted);
                        m_mtk_fmt_node_buf += shifted;
                        work += shifted;

                        if (rt < 0)
                        {
                            // ignore incomplete data.
                            return rt;
                        }

                        // BBBBBBBBBBBBBBBB               (08 byte)
                        // AAAAAAAAAAAAAAAAAAAAAAAAAAAAAA (14 byte)
                        // FFFFFFFFFFFFFFFF               (08 byte)
                        // If it is data extension mode

                        Match m = aaaPtn.Match(m_mtk_fmt_node_buf);
                        // Both patterns are tested on the whole buffer after every byte, so either
                        // run anywhere in a partly assembled record switches the mode.
                        if (m.Success == true)
                        {
                            m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
                        }

                        m = fffPtn.Match(m_mtk_fmt_node_buf);
                        if (m.Success == true)
                        {
                            m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
                        }
                        // Returns to collect the next byte before any decoding happens.
                        continue;
                    }

                    // Fields are read at offset cur in the fixed bit order, each taking twice its
                    // byte size in characters. A field of size 0 yields an empty string, which the
                    // converters turn into 0.
                    int cur = 0;
                    string work2 = "";
                    int i;
                    for (i = cur; i < cur + m_mtk_fmt_0utc * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_utc = I4(work2);
                    // The UTC field holds seconds since the Unix epoch; without a UTC field, m_utc
                    // is 0 and the epoch itself is formatted.
                    System.DateTime d0 = System.DateTime.Parse("1970/1/1 00:00:00");
                    System.DateTime d = d0.AddSeconds(m_utc);
                    m_hhmmss = d.ToString("HHmmss");
                    m_ddMMyy = d.ToString("ddMMyy");

                    cur += m_mtk_fmt_0utc * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_1valid * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_valid = U2(work2);
                    cur += m_mtk_fmt_1valid * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_2latitude * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_latitude = R8(work2);
                    cur += m_mtk_fmt_2latitude * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_3longitude * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_longitude = R8(work2);
                    cur += m_mtk_fmt_3longitude * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_4height * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_height = R4(work2);
                    cur += m_mtk_fmt_4height * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_5speed * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_speed = R4(work2);
                    cur += m_mtk_fmt_5speed * 2;

                    // Fields from track through snr are passed over by advancing cur, without
                    // reading their characters.
                    work2 = "";
                    cur += m_mtk_fmt_6track * 2;

                    work2 = "";
                    cur += m_mtk_fmt_7dsta * 2;

                    work2 = "";
                    cur += m_mtk_fmt_8dage * 2;

                    work2 = "";
                    cur += m_mtk_fmt_9pdop * 2;

                    work2 = "";
                    cur += m_mtk_fmt_10hdop * 2;

                    work2 = "";
                    m_vdop = U2(work2);
                    cur += m_mtk_fmt_11vdop * 2;

                    work2 = "";
                    cur += m_mtk_fmt_12nsat * 2;

                    work2 = "";
                    cur += m_mtk_fmt_13sid * 2;

                    work2 = "";
                    cur += m_mtk_fmt_14ele * 2;

                    work2 = "";
                    cur += m_mtk_fmt_15azi * 2;

                    work2 = "";
                    cur += m_mtk_fmt_16snr * 2;
                    work2 = "";

                    // The remaining fields continue from cur, which already includes the widths of
                    // the skipped fields.
                    for (i = cur; i < cur + m_mtk_fmt_17rcr * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_rcr = U2(work2);
                    cur += m_mtk_fmt_17rcr * 2;
                    work2 = "";

                    for (i = cur; i < cur + m_mtk_fmt_18ms * 2; i++)
                    {
                        work2 += m_mtk_fmt_node_buf[i];
                    }
                    m_ms = U2(work2);
                    // The millisecond value is appended as three decimal digits.
                    // Example: 5 gives ".005" and 250 gives ".250".
                    if (m_mtk_fmt_18ms > 0)
                    {
                        m_hhmmss += "." + m_ms.ToString("000");
                    }
                    else
                    {
                        m_hhmmss += ".0";
                    }
                    cur += m_mtk_fmt_18ms * 2;
                    work2 = "";

                    // The buffer is cleared before the CSV step, so the next record starts empty
                    // even when this one is skipped.
                    m_mtk_fmt_node_buf = "";

                    if (sw_csv != null)
                    {
                        // When the record has a valid field, a value below 2 skips the row;
                        // continue goes back to assembling the next record.
                        if (m_mtk_fmt_1valid > 0)
                        {
                            if (m_valid < 2)
                            {
                                continue;
                            }
                        }
                        // The header line is written only before the first row this instance
                        // writes.
                        if (!isHeaderOut)
                        {
                            sw_csv.WriteLine("\"RCR\",\"UTC DATE\",\"UTC TIME\",\"LATITUDE\",\"LONGITUDE\",\"ALTITUDE\",\"SPEED\"");
                            isHeaderOut = true;
                        }
                        // The date becomes yyyyMMdd through convddMMyy. Numbers use their default
                        // ToString formatting for the current culture, and speed gets one decimal
                        // place.
                        sw_csv.WriteLine("" + m_rcr
                        + "," + convddMMyy(m_ddMMyy)
                        + "," + m_hhmmss
                        + "," + m_latitude
                        + "," + m_longitude
                        + "," + m_height
                        + "," + m_speed.ToString("F1"));
                    }
                    else
                    {
                        UtilSingleton.d(TAG, "sw_csv is null");
                    }
                }
            }
        }


        /// <summary>
        /// Set once the header line is written; nothing shown clears it.
        /// </summary>
        private bool isHeaderOut = false;

        private string convddMMyy(string ddMMyy)
        {
            int iddMMyy = 0;
            int dd = 0;
            int MM = 0;
            int yy = 0;
            try
            {
                // Splits the six-digit number by division: dd comes from the top two digits, MM
                // from the middle two, and yy from the last two, with 2000 added. If the
                // conversion fails, all parts stay 0 and the result is "00000000".
                iddMMyy = Convert.ToInt32(ddMMyy);
                dd = iddMMyy / 10000;
                MM = (iddMMyy - (dd) * 10000) / 100;
                yy = iddMMyy - (dd) * 10000 - (MM) * 100;
                yy = yy + 2000;
            }
            catch (System.Exception) { }

            return yy.ToString("d4") + MM.ToString("d2") + dd.ToString("d2");
        }

        public string degToRmcDegMin(double val)
        {
            // Truncates to whole degrees and turns the fraction into minutes; for example, 35.5
            // gives 35 and 30, returning "3530.0000000000000". Callers pass absolute values.
            int deg = (int)val;
            double min = (val - deg) * 60; // fractional degrees to minutes
            return deg.ToString() + min.ToString("00.0000000000000");
        }

        /// <summary>
        /// Builds an RMC-style sentence from the values of the latest decoded record, with the
        /// checksum and CRLF appended.
        /// </summary>
        public string getDummyRMC()
        {
            string ret = "GPRMC,"; // Uniquely identifiable
            ret += m_hhmmss; // Time stamp
            ret += ",A,"; // GPS continuous reception
            ret += degToRmcDegMin(Math.Abs(m_latitude)); // Latitude
            // A latitude of exactly 0 is reported as S, and a longitude of exactly 0 as W.
            if (m_latitude > 0)
            {
                ret += ",N,"; // North / South
            }
            else
            {
                ret += ",S,"; // North / South
            }
            ret += degToRmcDegMin(Math.Abs(m_longitude));
            if (m_longitude > 0)
            {
                ret += ",E,"; // East / West
            }
            else
            {
                ret += ",W,"; // East / West
            }
            // The factor is the kilometre-to-nautical-mile ratio, so a km/h value becomes knots;
            // for example, 100 gives "054.0".
            ret += (m_speed * 0.539956803).ToString("000.0") + ","; // speed (knots)
            ret += ((double)m_height).ToString() + ","; // m_height
            ret += m_ddMMyy + ","; // Date
            ret += m_azi.ToString() + ","; // Azimuth
            ret += "A,"; // Modes
            // The checksum covers the text between "$" and "*", as in NMEA. Convert.ToString with
            // base 16 gives lowercase hex, padded to two digits, so 0x3 becomes "03".
            return "$" + ret + "*" + Convert.ToString(getCheckSum(ret), 16).PadLeft(2, '0') + "\r\n";
        }

        public byte getCheckSum(string msg)
        {
            // XOR of all character codes, each truncated to a byte; for example, "AB" gives 0x41 ^
            // 0x42 = 0x03.
            if (msg.Length == 0)
            {
                return 0x00;
            }
            byte base_cs = (byte)msg[0];
            for (int i = 1; i < msg.Length; i++)
            {
                base_cs ^= (byte)msg[i];
            }
            return base_cs;
        }

        private int I4(string msg)
        {
            // Record fields are little-endian hex, so flip4 reverses the byte order before Convert
            // reads them; for example, "78563412" becomes 0x12345678. Input that is too short
            // returns 0, which covers absent fields.
            if (msg.Length < 8)
            {
                return 0;
            }
            string tmp = flip4(msg);
            return Convert.ToInt32(tmp, 16);
        }

        private short I2(string msg)
        {
            if (msg.Length < 4)
            {
                return 0;
            }
            string tmp = flip2(msg);
            return Convert.ToInt16(tmp, 16);
        }

        private uint U4(string msg)
        {
            if (msg.Length < 8)
            {
                return 0;
            }
            string tmp = flip4(msg);
            return Convert.ToUInt32(tmp, 16);
        }

        private ushort U2(string msg)
        {
            if (msg.Length < 4)
            {
                return 0;
            }
            // Same scheme for two bytes; for example, "3412" becomes 0x1234, which is 4660.
            string tmp = flip2(msg);
            return Convert.ToUInt16(tmp, 16);
        }

        private double R8(string msg)
        {
            if (msg.Length < 16)
            {
                return 0.0;
            }
            // print R8 pos
            byte[] r8b = new byte[8];
            int pos_r8b = 0;
            // Byte k of the string lands in r8b[k], so the bytes keep their string order and
            // BitConverter reads them in the machine's byte order.
            for (int i = 14; i >= 0; i -= 2)
            {
                string tmp = "" + msg[i] + "" + msg[i + 1];
                r8b[7 - pos_r8b] = System.Convert.ToByte(tmp, 16);
                pos_r8b++;
            }

            return BitConverter.ToDouble(r8b, 0);
        }

        private float R4(string msg)
        {
            if (msg.Length < 8)
            {
                return 0;
            }
            // print R4 pos
            byte[] r4b = new byte[4];
            int pos_r4b = 0;
            // Same scheme as R8, applied to four bytes for a single-precision value.
            for (int i = 6; i >= 0; i -= 2)
            {
                string tmp = "" + msg[i] + "" + msg[i + 1];
                r4b[3 - pos_r4b] = System.Convert.ToByte(tmp, 16);
                pos_r4b++;
            }

            return BitConverter.ToSingle(r4b, 0);
        }

        // 数バイトデータを8byte毎に上位byteと下位byteを入れ替える。
        // どうってことはない。
        // ex 00010203 04050607 -> 07060504 03020100
        private string flip8(string fmt)
        {
            // Needs at least 16 characters and uses only the first 16.
            string ret = "";
            ret += fmt[14];
            ret += fmt[15];
            ret += fmt[12];
            ret += fmt[13];
            ret += fmt[10];
            ret += fmt[11];
            ret += fmt[8];
            ret += fmt[9];
            ret += fmt[6];
            ret += fmt[7];
            ret += fmt[4];
            ret += fmt[5];
            ret += fmt[2];
            ret += fmt[3];
            ret += fmt[0];
            ret += fmt[1];
            return ret;
        }

        // 4bytesのデータをflip
        private string flip4(string fmt)
        {
            // Reverses the byte order of the first 8 hex characters and keeps each two-character
            // pair intact; shorter input throws.
            string ret = "";
            ret += fmt[6];
            ret += fmt[7];
            ret += fmt[4];
            ret += fmt[5];
            ret += fmt[2];
            ret += fmt[3];
            ret += fmt[0];
            ret += fmt[1];
            return ret;
        }
        // 2bytesのデータをflip
        private string flip2(string fmt)
        {
            string ret = "";
            ret += fmt[2];
            ret += fmt[3];
            ret += fmt[0];
            ret += fmt[1];
            return ret;
        }

        public void parseMtkFormatHeaderByCmd(string fmt)
        {
            // Reverses the byte order here, and parseMtkFormatHeader reverses it again, so the
            // command string is read as a big-endian hex bitmask; for example, "0000003F" becomes
            // mask 0x3F.
            string work = "";
            work += fmt[6];
            work += fmt[7];
            work += fmt[4];
            work += fmt[5];
            work += fmt[2];
            work += fmt[3];
            work += fmt[0];
            work += fmt[1];

            parseMtkFormatHeader(work);
        }
        private void parseMtkFormatHeader(string fmt)
        {
            string work = "";
            work += fmt[6];
            work += fmt[7];
            work += fmt[4];
            work += fmt[5];
            work += fmt[2];
            work += fmt[3];
            work += fmt[0];
            work += fmt[1];

            uint mask = System.Convert.ToUInt32(work, 16);

            uint flag = 0;
            m_mtk_fmt_node_size = 0;
            // Bits 0 to 18 are tested in the order of the m_mtk_fmt_ fields. For example, mask
            // 0x3F selects UTC, valid, latitude, longitude, height and speed, giving 4 + 2 + 8 + 8
            // + 4 + 4 = 30 bytes. A cleared bit leaves that field's earlier size in place; only
            // mtkLogParseInit zeroes the sizes.
            flag = 0x0000001;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_0utc = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_0utc;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_1valid = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_1valid;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_2latitude = 8;
                m_mtk_fmt_node_size += m_mtk_fmt_2latitude;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_3longitude = 8;
                m_mtk_fmt_node_size += m_mtk_fmt_3longitude;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_4height = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_4height;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_5speed = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_5speed;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_6track = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_6track;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_7dsta = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_7dsta;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_8dage = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_8dage;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_9pdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_9pdop;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_10hdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_10hdop;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_11vdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_11vdop;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_12nsat = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_12nsat;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_13sid = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_13sid;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_14ele = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_14ele;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_15azi = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_15azi;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_16snr = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_16snr;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_17rcr = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_17rcr;
            }

            flag = flag << 1;
            if ((mask & flag) > 0)
            {
                m_mtk_fmt_18ms = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_18ms;
            }
        }

        private int shiftString(int size, string source, ref string distination)
        {
            // Copies size characters starting at m_mtkReadBufPos. When the chunk runs out it
            // returns -1 without advancing either position, although characters copied before the
            // end stay in distination.
            for (int i = m_mtkReadBufPos; i < m_mtkReadBufPos + size; i++)
            {
                try
                {
                    if (i >= source.Length)
                        return -1;
                    distination += source[i];
                }
                catch (System.Exception) { }
            }
            // Both offsets advance together: the local one within the chunk and the global one
            // that decides the parse stage.
            m_mtkReadBufPos += size;
            m_mtkReadPos += size;

            // Returns the number of characters left in the chunk, which is 0 when the chunk ends
            // exactly here.
            return source.Length - m_mtkReadBufPos;
        }
    }
}
