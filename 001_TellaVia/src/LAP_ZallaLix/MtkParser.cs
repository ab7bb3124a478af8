/*
 * Converts a log that arrives as chunks of hex text into NMEA RMC sentences and feeds them to the
 * shared GPS composite. After mtkLogParseInit and parseMtkFormatHeaderByCmd, chunks are queued
 * with appendMsgAry. They are drained either all at once by convertMtkToRmc, which runs
 * parseMtkForLoop in a progress dialog's worker, or a few at a time by parseMtkForThread. Each
 * chunk goes through parseMtk, which reads it with shiftString; the position counted across all
 * chunks decides, via updateMtkParseStatus, whether characters are skipped as header or passed to
 * parseMtkElement. That method assembles fixed-size records whose field widths come from the
 * format mask, decodes time, position, height and speed, and builds each sentence with
 * getDummyRMC.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

using TellaVia;
using System.ComponentModel;
using System.Windows.Forms;

namespace LAP_ZallaLix {
    public class MtkParser {

        /// <summary>
        /// Parse stages, chosen by updateMtkParseStatus from the cumulative read position alone;
        /// parseMtk uses NOTSTART to take the leading 32 characters once, and ENTERED_DATASECTION
        /// to switch from skipping 16-character steps to record decoding.
        /// </summary>
        private const int MPS_NOTSTART = 0;
        private const int MPS_FORMAT_PARESED = 1;
        private const int MPS_ENTERED_DATASECTION = 2;

        /// <summary>
        /// Record-scan modes for parseMtkElement: NORMAL fills a record of fixed length, while EX,
        /// and EX2 which is handled the same way, appends characters until a resynchronising
        /// pattern appears; the mode carries over from one message to the next.
        /// </summary>
        private const int MTKNODE_MODE_NORMAL = 0;
        private const int MTKNODE_MODE_EX = 1;
        private const int MTKNODE_MODE_EX2 = 2;

        /// <summary>
        /// Set only by mtkLogParseInit; both drain loops stop before parsing a message while it is
        /// false.
        /// </summary>
        private bool m_isMtkLogParseInit;

        /// <summary>
        /// Count of characters consumed since mtkLogParseInit across all messages;
        /// updateMtkParseStatus compares it with the section thresholds, so it must not be reset
        /// per message.
        /// </summary>
        private int m_mtkReadPos;
        /// <summary>
        /// Index into the current message, set to 0 by the drain loops before each message and
        /// advanced by shiftString together with m_mtkReadPos.
        /// </summary>
        private int m_mtkReadBufPos;
        private int m_mktReadPassedDataLen;

        private ArrayList m_MtkFormatArray;
        /// <summary>
        /// Hex text of the record being assembled; it outlives a single message, so a record split
        /// across two messages is completed by the next call.
        /// </summary>
        private String m_mtk_fmt_node_buf = "";

        private Regex bbbPtn
            = new Regex("BBBBBBBB"
                        , RegexOptions.Compiled
                    );
        /// <summary>
        /// Searched anywhere in m_mtk_fmt_node_buf, since Regex.Match is not anchored and '.'
        /// accepts any character: in EX or EX2 mode, FF2A, any two characters and eight B's end the
        /// skip, returning the mode to NORMAL and emptying the buffer.
        /// </summary>
        private Regex bbbPtnHeader
        = new Regex("FF2A.{2}BBBBBBBB"
                    , RegexOptions.Compiled
                );
        /// <summary>
        /// Same effect as bbbPtnHeader for AAAA, any ten characters and eight B's.
        /// </summary>
        private Regex bbbPtnDynamic
        = new Regex("AAAA.{10}BBBBBBBB"
                    , RegexOptions.Compiled
                );
        /// <summary>
        /// In NORMAL mode, fourteen A's here or sixteen F's from fffPtn anywhere in a partly filled
        /// record switch to EX mode.
        /// </summary>
        private Regex aaaPtn
        = new Regex("AAAAAAAAAAAAAA"
                    , RegexOptions.Compiled
                );
        private Regex fffPtn
        = new Regex("FFFFFFFFFFFFFFFF"
                    , RegexOptions.Compiled
                );

        /// <summary>
        /// Status elements taken from the singleton when the parser is built; their m_gpsComposit
        /// receives every generated sentence.
        /// </summary>
        TellaVia.AutoStatusElements m_elements
            = TellaVia.FLSingleton.getInstance().getAutoStatusElements();

        Form_SerialPort form;
        ProgressDialog pd;
        /// <summary>
        /// True only while convertMtkToRmc is showing its dialog.
        /// </summary>
        private bool mIsParsing;
        public bool isGL770v102;
        /// <summary>
        /// cnt_Total grows by each appended message length; cnt_Operated grows only in
        /// parseMtkForThread, because parseMtkForLoop keeps its own local sum.
        /// </summary>
        private int cnt_Operated;
        private int cnt_Total;

        /// <summary>
        /// Queue of hex-text messages waiting to be parsed, filled by appendMsgAry and drained from
        /// the front.
        /// </summary>
        private ArrayList m_msgAry = new ArrayList();
        private int m_mtkParseStatus;

        /// <summary>
        /// Byte widths of the log fields, 0 when a field is absent; parseMtkFormatHeader sets them
        /// from the format mask and mtkLogParseInit zeroes them. Decoding reads twice as many
        /// characters because each byte is two hex digits.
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
        /// Current record-scan mode, one of the MTKNODE_MODE values; as an int field it starts at
        /// NORMAL.
        /// </summary>
        private int m_mtk_fmt_node_mode;

        /// <summary>
        /// Time and date text for the sentence, derived from m_utc; m_hhmmss may get a millisecond
        /// suffix.
        /// </summary>
        private String m_hhmmss = "";
        private String m_ddMMyy = "";

        /// <summary>
        /// Values decoded from the latest record; a decoded field with width 0 reads as 0 because
        /// the converters return 0 for text that is too short.
        /// </summary>
        int m_utc;
        ushort m_valid;
        double m_latitude;
        double m_longitude;
        float m_height;
        float m_speed;
        float m_track;
        ushort m_dsta;
        float m_dage;
        ushort m_pdop;
        ushort m_hdop;
        ushort m_vdop;
        ushort m_nsat;
        uint m_sid;
        Int16 m_ele;
        ushort m_azi;
        ushort m_snr;
        ushort m_rcr;
        ushort m_ms;

        /// <summary>
        /// Sum of the field widths from the mask; parseMtkElement waits for this plus 2 bytes, that
        /// is (size + 2) * 2 characters.
        /// </summary>
        int m_mtk_fmt_node_size;

        public bool isParsing() {
            return mIsParsing;
        }

        public void setForm(Form_SerialPort form) {
            this.form = form;
        }

        public void Dispose() {

        }
        /// <summary>
        /// Runs the queued log through parseMtkForLoop inside a modal progress dialog. If a GPS
        /// composite exists afterwards, it sets the logging mode to converted and calls doVisit on
        /// the status elements.
        /// </summary>
        public void convertMtkToRmc() {
            mIsParsing = true;

            pd = new ProgressDialog("フォーマット変換中", ProgressDialog_DoWork, " ");
            DialogResult dlgrslt = pd.ShowDialog();

            // The dialog result only selects which message box, if any, is shown; the code after
            // it runs for all three outcomes.
            if (dlgrslt == DialogResult.Cancel) {
                MessageBox.Show("キャンセルされました");
            } else if (dlgrslt == DialogResult.Abort) {
                Exception error = pd.Error;
                MessageBox.Show("エラー: " + error.Message);
            } else if (dlgrslt == DialogResult.OK) {
                int result = (int)pd.Result;
            }

            pd.Dispose();
            mIsParsing = false;

            TellaVia.AutoStatusElements asele = TellaVia.FLSingleton.getInstance().getAutoStatusElements();
            if (asele.m_gpsComposit == null) {
                return;
            }
            TellaVia.FLSingleton.getInstance().setLoggingMode(TellaVia.FLSingleton.LOGMODE_CONVERTED);
            TellaVia.FLSingleton.getInstance().getAutoStatusElements().doVisit();

            return;
        }
        /// <summary>
        /// Worker body for the dialog: sender is its BackgroundWorker, used for progress reports;
        /// after the loop the queue is cleared, including messages that failed, and the result is
        /// set to 1.
        /// </summary>
        void ProgressDialog_DoWork(object sender, DoWorkEventArgs e) {
            BackgroundWorker myBackgroundWorker = (BackgroundWorker)sender;
            System.DateTime st = DateTime.Now;
            parseMtkForLoop(myBackgroundWorker, st);
            m_msgAry.Clear();
            e.Result = 1;
        }
        public int getOperated() {
            return cnt_Operated;
        }
        public int getTotal() {
            return cnt_Total;
        }
        /// <summary>
        /// Formats the counters as "(operated/total)", for example "(4096/16384)".
        /// </summary>
        public string getParseStatus() {
            return "(" + cnt_Operated + "/" + cnt_Total + ")";
        }
        public int getMsgStackSize() {
            return m_msgAry.Count;
        }
        /// <summary>
        /// Incremental drain that holds back the newest message.
        /// </summary>
        public string parseMtkTopMsg() {
            return parseMtkForThread(false);
        }
        /// <summary>
        /// Parses queued messages from the front and removes them. With isAll false it waits until
        /// at least three are queued and then leaves the newest one: 5 queued means 4 parsed and
        /// removed, 1 left. With isAll true every queued message is parsed.
        /// </summary>
        public string parseMtkForThread(bool isAll) {
            int sz = m_msgAry.Count;

            if (!isAll) {
                if (sz < 3) {
                    return getParseStatus();
                }
                sz--;
            }

            for (int i = 0; i < sz; i++) {
                String msg = (String)m_msgAry[i];
                // A message that throws is passed over: its length is not added to cnt_Operated,
                // but it is still removed below.
                try {
                    // Before mtkLogParseInit the method returns an empty string without parsing
                    // anything, and the queue is kept.
                    if (!m_isMtkLogParseInit) {
                        return "";
                    }
                    m_mtkReadBufPos = 0;
                    // Refreshes the stage from the cumulative position before the message, since
                    // parseMtk branches on it at entry.
                    updateMtkParseStatus();

                    parseMtk(msg);
                    cnt_Operated += msg.Length;

                } catch (System.Exception e) {

                }
            }
            // Removes only the first sz entries, so with isAll false the newest message stays for
            // the next call.
            m_msgAry.RemoveRange(0, sz);

            return getParseStatus(); ;
        }
        /// <summary>
        /// Parses every queued message in order without removing any; the caller clears the queue.
        /// Progress uses a local sum seeded from cnt_Operated, and the field itself is not updated.
        /// </summary>
        public void parseMtkForLoop(BackgroundWorker bw, System.DateTime sttime) {
            long procSum = cnt_Operated;
            long procMax = cnt_Total;
            for (int i = 0; i < m_msgAry.Count; i++) {
                String msg = (String)m_msgAry[i];

                // An exception abandons only the current message: its length is not added to
                // procSum and the loop goes on with the next one.
                try {

                    if (!m_isMtkLogParseInit) {
                        break;
                    }

                    m_mtkReadBufPos = 0;
                    updateMtkParseStatus();

                    parseMtk(msg);
                    procSum += msg.Length;
                    // Percent of all appended characters: 50000 done of 200000 gives 25. The speed
                    // figure is characters per second divided by 1000.
                    int ratio = (int)(procSum * 100 / procMax);

                    System.TimeSpan ts = System.DateTime.Now - sttime;
                    bw.ReportProgress(ratio, ratio + " % (" + procSum + "/" + procMax + ") "
                        + (int)(((double)procSum / ts.TotalSeconds) / 1000) + "kB/s");

                } catch (System.Exception e) {

                }
            }
        }

        /// <summary>
        /// Queues one chunk of hex text and adds its length to the total that the progress figures
        /// divide by.
        /// </summary>
        public void appendMsgAry(String msg) {
            cnt_Total += msg.Length;
            m_msgAry.Add(msg);
        }
        public bool getIsMtkLogParseInit() {
            return m_isMtkLogParseInit;
        }
        /// <summary>
        /// Starts a new log: replaces the queue, so messages appended before are dropped while
        /// their lengths stay in cnt_Total. It resets both cumulative counters and the stage and
        /// zeroes every field width. The record buffer, scan mode and m_mtk_fmt_node_size keep
        /// their values.
        /// </summary>
        public void mtkLogParseInit() {

            m_msgAry = new ArrayList();
            m_isMtkLogParseInit = true;

            m_mtkReadPos = 0;
            m_mktReadPassedDataLen = 0;

            m_MtkFormatArray = new ArrayList();
            {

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
        }

        /// <summary>
        /// Consumes one message. At NOTSTART it first takes 32 characters (4, then 8, then 20)
        /// without using them, which moves the cumulative position to 32 and the stage to
        /// MPS_FORMAT_PARESED. Steps of 16 from 32 then land exactly on 1024, where parseMtkElement
        /// takes over. The loop ends when either runs out of characters.
        /// </summary>
        public void parseMtk(String msg) {
            String work = "";
            if (m_mtkParseStatus == MPS_NOTSTART) {
                // FF1E
                // 0003             : message ID
                // 0003             : message version
                // xxxx xxxx        : source
                // FFFF_FFFF_FFFF_FFFF
                // xxxx xxxx
                // 0000 0000
                // 6FD980AD
                // 3601 or 00FFFFFF
                shiftString(4, msg, ref work);
                work = "";
                shiftString(8, msg, ref work);
                shiftString(20, msg, ref work);

                // FF2A
                // 0007
                // xxxx xxxx        : format define header
                // xxxx 
                // 0000 0000
                updateMtkParseStatus();
            }

            int step = 4 * 4;
            while (true) {
                if (m_mtkParseStatus == MPS_ENTERED_DATASECTION) {
                    if (parseMtkElement(msg, ref work) < 0) {
                        break;
                    }
                } else if(shiftString(step, msg, ref work) < 0) {
                    break;
                }

                // work collects the consumed text but is discarded on each pass.
                work = "";

                int mod = m_mtkReadPos % (4 * 8);
                updateMtkParseStatus();
            }
            m_mktReadPassedDataLen += msg.Length;
        }

        /// <summary>
        /// Maps the cumulative character position to a stage: 0x2 * 2 = 4, 0x6 * 2 = 12 and 0x200 *
        /// 2 = 1024 characters, that is 2, 6 and 512 bytes of hex text. Positions 5 to 11 keep the
        /// previous stage, and from 1024 on the stage stays ENTERED_DATASECTION.
        /// </summary>
        public void updateMtkParseStatus() {
            if (m_mtkReadPos <= Convert.ToInt32("2", 16) * 2) {
                m_mtkParseStatus = MPS_NOTSTART;
            }
            if (m_mtkReadPos >= Convert.ToInt32("6", 16) * 2) {
                m_mtkParseStatus = MPS_FORMAT_PARESED;
            }
            if (m_mtkReadPos >= Convert.ToInt32("200", 16) * 2) {
                m_mtkParseStatus = MPS_ENTERED_DATASECTION;
            }
        }

        /// <summary>
        /// Feeds characters two at a time into m_mtk_fmt_node_buf and decodes a record each time it
        /// holds (m_mtk_fmt_node_size + 2) * 2 characters. With mask 0x3F (30 bytes) that is 64
        /// characters: the first 60 are decoded and the last 4 are ignored. It loops until
        /// shiftString runs out, returns that negative value and leaves any partial record in the
        /// buffer for the next message.
        /// </summary>
        public int parseMtkElement(String msg, ref String work) {
            int ret = 0;
            while (true) {
                //// 制御データ

                if (m_mtk_fmt_node_mode == MTKNODE_MODE_EX
                    || m_mtk_fmt_node_mode == MTKNODE_MODE_EX2) {
                    String elementStr = "";
                    ret = shiftString(2, msg, ref elementStr);

                    m_mtk_fmt_node_buf = m_mtk_fmt_node_buf + elementStr;
                    work += elementStr;
                    if (ret < 0) {
                        return ret;
                    }

                    // The buffer keeps growing in this mode until either pattern appears anywhere
                    // in it; a match empties it, so the next pair starts a new record.
                    Match match = bbbPtnDynamic.Match(m_mtk_fmt_node_buf);
                    if (match.Success) {
                        m_mtk_fmt_node_mode = MTKNODE_MODE_NORMAL;
                        m_mtk_fmt_node_buf = "";
                    }

                    match = bbbPtnHeader.Match(m_mtk_fmt_node_buf);
                    if (match.Success) {
                        m_mtk_fmt_node_mode = MTKNODE_MODE_NORMAL;
                        m_mtk_fmt_node_buf = "";
                    }


                } else if (m_mtk_fmt_node_buf.Length < ((m_mtk_fmt_node_size + 2) * 2)) {

                    String elementStr = "";
                    ret = shiftString(2, msg, ref elementStr);
                    m_mtk_fmt_node_buf = m_mtk_fmt_node_buf + elementStr;
                    work += elementStr;
                    if (ret < 0) {
                        return ret;
                    }
                    
                    // The buffer is not cleared on the switch, so the run of A's or F's stays in
                    // it and counts toward the EX patterns.
                    Match match = aaaPtn.Match(m_mtk_fmt_node_buf);
                    if (match.Success) {
                        m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
                    }

                    match = fffPtn.Match(m_mtk_fmt_node_buf);
                    if (match.Success) {
                        m_mtk_fmt_node_mode = MTKNODE_MODE_EX;
                    }
                } else {

                    // Fields lie back to back in mask-bit order; cursor advances by each width
                    // times two even for fields that are not decoded, so later offsets still line
                    // up.
                    int cursor = 0;
                    String hexStr = "";

                    //// データ

                    // UTC UTCTime GPS time (seconds.milliseconds) in seconds
                    for (int i = cursor; i < cursor + (m_mtk_fmt_0utc * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    // Seconds since 1970-01-01 as a signed 32-bit value stored low byte first:
                    // "80510100" gives 0x00015180 = 86400, which is 1970-01-02 00:00:00, so
                    // m_hhmmss is "000000" and m_ddMMyy is "020170".
                    m_utc = I4(hexStr);

                    DateTime origin = DateTime.Parse("1970/1/1 00:00:00");
                    DateTime dt = origin.AddSeconds(m_utc);

                    m_hhmmss = dt.ToString("HHmmss");
                    m_ddMMyy = dt.ToString("ddMMyy");

                    cursor += m_mtk_fmt_0utc * 2;

                    // VALID MNGNS/solution validity see below
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_1valid * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    // U2 swaps the two bytes, so "0300" reads as 3.
                    m_valid = U2(hexStr);
                    cursor += m_mtk_fmt_1valid * 2;

                    // LAT LatitudeLatitude(degrees)
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_2latitude * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    // R8 keeps the byte order of the text and lets BitConverter use the host
                    // order, so on a little-endian host the eight bytes are read low byte first.
                    m_latitude = R8(hexStr);
                    cursor += m_mtk_fmt_2latitude * 2;

                    // LONG LongitudeLongitude(degrees)
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_3longitude * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    m_longitude = R8(hexStr);
                    cursor += m_mtk_fmt_3longitude * 2;

                    // ALT Heighthat above MSL (unit m with resolution of 0.1)
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_4height * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    m_height = R4(hexStr);
                    cursor += m_mtk_fmt_4height * 2;

                    // SOG[IAS v1.3]
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_5speed * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    m_speed = R4(hexStr);
                    cursor += m_mtk_fmt_5speed * 2;

                    // COG
                    hexStr = "";
                    // From COG to SNR the cursor is only advanced by each width; none of these
                    // values are decoded from the buffer.
                    cursor += m_mtk_fmt_6track * 2;

                    // DSTA
                    hexStr = "";
                    cursor += m_mtk_fmt_7dsta * 2;

                    // DAGE
                    hexStr = "";
                    cursor += m_mtk_fmt_8dage * 2;

                    // PDOP
                    hexStr = "";
                    cursor += m_mtk_fmt_9pdop * 2;

                    // HDOP
                    hexStr = "";
                    cursor += m_mtk_fmt_10hdop * 2;

                    // VDOP
                    hexStr = "";
                    m_vdop = U2(hexStr);
                    cursor += m_mtk_fmt_11vdop * 2;

                    // NSAT
                    hexStr = "";
                    cursor += m_mtk_fmt_12nsat * 2;

                    // SID
                    hexStr = "";
                    cursor += m_mtk_fmt_13sid * 2;

                    // ELE
                    hexStr = "";
                    cursor += m_mtk_fmt_14ele * 2;

                    // AZI
                    hexStr = "";
                    cursor += m_mtk_fmt_15azi * 2;

                    // SNR
                    hexStr = "";
                    cursor += m_mtk_fmt_16snr * 2;

                    // RCR
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_17rcr * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    m_rcr = U2(hexStr);
                    cursor += m_mtk_fmt_17rcr * 2;

                    // MS
                    hexStr = "";
                    for (int i = cursor; i < cursor + (m_mtk_fmt_18ms * 2); i++) {
                        hexStr = hexStr + m_mtk_fmt_node_buf[i];
                    }
                    m_ms = U2(hexStr);
                    // Milliseconds are appended as three digits, so 7 ms gives ".007".
                    if(m_mtk_fmt_18ms > 0) {
                        m_hhmmss = m_hhmmss + "." + m_ms.ToString("000");
                    }
                    cursor += m_mtk_fmt_18ms * 2;

                    hexStr = "";
                    // Clearing here starts the next record even when this one is dropped below.
                    m_mtk_fmt_node_buf = "";

                    // With a VALID field present, values 0 and 1 drop the record without a
                    // sentence; without the field every record is sent.
                    if ((m_mtk_fmt_1valid > 0) && (m_valid < 2)) {
                        // has valid node, but invalid
                        continue;
                    }

                    // nmea 0183 sentence
                    String s = getDummyRMC();

                    // If m_gpsComposit is null the call throws, which ends this message's parsing
                    // in the calling drain loop.
                    m_elements.m_gpsComposit.parseNMEA0183(s);
                }
            }
        }


        /// <summary>
        /// Turns non-negative decimal degrees into degrees-and-minutes text: the integer part, then
        /// the minutes with two integer and thirteen fraction digits, so 35.5 gives "35" +
        /// "30.0000000000000". Callers pass Math.Abs, so the hemisphere letter carries the sign.
        /// </summary>
        public String degToRmcDegMin(double val) {
            int i = (int)val;
            double d = (val - i) * 60;
            return "" + i + d.ToString("00.0000000000000");
        }
        /// <summary>
        /// Builds one sentence from the decoded fields in this order: time, status A, latitude with
        /// hemisphere, longitude with hemisphere, speed in knots, height, date, direction, and a
        /// final A. The checksum covers the body between '$' and '*' and is written as two
        /// lowercase hex digits.
        /// </summary>
        public String getDummyRMC() {
            String retV;
            retV = "GPRMC,";
            // UTCの時刻。hhmmss(時分秒)形式（必ず2桁であること）
            retV += m_hhmmss; // 測位時刻

            // 測位ステータス A=測位中、V=データ無効
            retV += ",A,";

            // 緯度dddmm.mmmm(度分) 形式（googleMapは "dd.dddd" 形式だが。仕様違反になるので注意)
            retV += degToRmcDegMin(Math.Abs(m_latitude));
            // A latitude of exactly 0 takes the S branch, and a longitude of 0 likewise takes W.
            if (m_latitude > 0) {
                retV += ",N,"; // Nの北緯
            } else {
                retV += ",S,"; // Sの南緯
            }

            // 経度dddmm.mmmm(度分) 形式
            retV += degToRmcDegMin(Math.Abs(m_longitude));
            if (m_longitude > 0) {
                retV += ",E,"; // Eの東経
            } else {
                retV += ",W,"; // Wの西経
            }

            // 速度 000.0～999.9 ノット
            retV += (m_speed * 0.539956803).ToString("000.0") + ","; // ノットに変換 [km/h * 0.539956803 = knot]

            // 標高
            retV += (double)m_height + ",";

            // UTCの日付。ddmmyy(日月年)
            retV += m_ddMMyy + ",";

            // 進行方向 000.0～359.9度
            retV += m_azi + ",";

            // 磁気方向--- 非対応
            retV += "A,";

            //---------------------------------------
            return "$" + retV + "*" + Convert.ToString(getCheckSum(retV), 16).PadLeft(2, '0') + "\r\n";
        }
        /// <summary>
        /// XOR of all characters, each cut to its low byte: "AB" gives 0x41 ^ 0x42 = 0x03, and an
        /// empty string gives 0.
        /// </summary>
        public byte getCheckSum(String msg) {
            if (msg.Length == 0) {
                return 0;
            }
            byte xor = (byte)msg[0];
            for (int i = 1; i < msg.Length; i++) {
                xor ^= (byte)msg[i];
            }
            return xor;
        }

        /// <summary>
        /// Integer converters for hex text stored low byte first: the flip helpers reverse the byte
        /// pairs, then Convert parses base 16, so "FFFFFFFF" yields -1 from I4 and 4294967295 from
        /// U4. Text shorter than the width gives 0.
        /// </summary>
        private int I4(String msg) {
            if (msg.Length < 8) {
                return 0;
            }
            String asc = flip4(msg);
            return Convert.ToInt32(asc, 16);
        }
        private Int16 I2(String msg) {
            if (msg.Length < 4) {
                return 0;
            }
            String asc = flip2(msg);
            return Convert.ToInt16(asc, 16);
        }
        private uint U4(String msg) {
            if (msg.Length < 8) {
                return 0;
            }
            String asc = flip4(msg);
            return Convert.ToUInt32(asc, 16);
        }
        private UInt16 U2(String msg) {
            if (msg.Length < 4) {
                return 0;
            }
            String asc = flip2(msg);
            return Convert.ToUInt16(asc, 16);
        }
        /// <summary>
        /// Turns sixteen hex characters into eight bytes in text order: the loop walks backwards
        /// but writes bytes[7 - pos], so bytes[k] comes from characters 2k and 2k+1.
        /// "000000000000F03F" gives 1.0 on a little-endian host.
        /// </summary>
        private double R8(String msg) {
            if (msg.Length < 16) {
                return 0;
            }
            byte[] bytes = new byte[8];
            int pos = 0;
            for (int i = 14; 0 <= i; i -= 2) {
                byte b = Convert.ToByte("" + msg[i] + "" + msg[i + 1], 16);
                bytes[7 - pos] = b;
                pos++;
            }
            return BitConverter.ToDouble(bytes, 0);
        }
        /// <summary>
        /// Same scheme for four bytes: "0000803F" gives 1.0f on a little-endian host.
        /// </summary>
        private float R4(String msg) {
            if (msg.Length < 8) {
                return 0;
            }
            byte[] bytes = new byte[4];
            int pos = 0;
            for (int i = 6; 0 <= i; i -= 2) {
                byte b = Convert.ToByte("" + msg[i] + "" + msg[i + 1], 16);
                bytes[3 - pos] = b;
                pos++;
            }
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Reverses the eight byte pairs of a string of at least 16 characters: "0102030405060708"
        /// becomes "0807060504030201".
        /// </summary>
        private String flip8(String fmt) {
            String retStr = "";
            retStr = retStr + fmt[14 + 0];
            retStr = retStr + fmt[14 + 1];

            retStr = retStr + fmt[12 + 0];
            retStr = retStr + fmt[12 + 1];

            retStr = retStr + fmt[10 + 0];
            retStr = retStr + fmt[10 + 1];

            retStr = retStr + fmt[8 + 0];
            retStr = retStr + fmt[8 + 1];


            retStr = retStr + fmt[6 + 0];
            retStr = retStr + fmt[6 + 1];

            retStr = retStr + fmt[4 + 0];
            retStr = retStr + fmt[4 + 1];

            retStr = retStr + fmt[2 + 0];
            retStr = retStr + fmt[2 + 1];

            retStr = retStr + fmt[0 + 0];
            retStr = retStr + fmt[0 + 1];

            return retStr;
        }
        /// <summary>
        /// Four-byte version: "78563412" becomes "12345678".
        /// </summary>
        private String flip4(String fmt) {
            String retStr = "";
            retStr = retStr + fmt[6 + 0];
            retStr = retStr + fmt[6 + 1];

            retStr = retStr + fmt[4 + 0];
            retStr = retStr + fmt[4 + 1];

            retStr = retStr + fmt[2 + 0];
            retStr = retStr + fmt[2 + 1];

            retStr = retStr + fmt[0 + 0];
            retStr = retStr + fmt[0 + 1];

            return retStr;
        }
        /// <summary>
        /// Two-byte version: "3412" becomes "1234".
        /// </summary>
        private String flip2(String fmt) {
            String retStr = "";
            retStr = retStr + fmt[2 + 0];
            retStr = retStr + fmt[2 + 1];

            retStr = retStr + fmt[0 + 0];
            retStr = retStr + fmt[0 + 1];

            return retStr;
        }

        // データ本体のフォーマット定義を解析する
        public void parseMtkFormatHeaderByCmd(String fmt) {
            // This reverses the first four byte pairs and parseMtkFormatHeader reverses them
            // again, so the mask is read in the order written: "0000003F" sets bits 0 to 5.
            // Characters after the eighth are ignored.
            String retStr = "";
            retStr = retStr + fmt[6 + 0];
            retStr = retStr + fmt[6 + 1];

            retStr = retStr + fmt[4 + 0];
            retStr = retStr + fmt[4 + 1];

            retStr = retStr + fmt[2 + 0];
            retStr = retStr + fmt[2 + 1];

            retStr = retStr + fmt[0 + 0];
            retStr = retStr + fmt[0 + 1];
            parseMtkFormatHeader(retStr);
        }
        /// <summary>
        /// Reads the mask as a 32-bit value; for each of bits 0 to 18 that is set, it assigns that
        /// field's byte width and adds it to m_mtk_fmt_node_size. Mask 0x3F gives UTC 4 + VALID 2 +
        /// LAT 8 + LON 8 + height 4 + speed 4 = 30 bytes. Widths of clear bits are not touched, so
        /// mtkLogParseInit's zeroing must come first.
        /// </summary>
        private void parseMtkFormatHeader(String fmt) {
            String retStr = "";
            retStr = retStr + fmt[6 + 0];
            retStr = retStr + fmt[6 + 1];

            retStr = retStr + fmt[4 + 0];
            retStr = retStr + fmt[4 + 1];

            retStr = retStr + fmt[2 + 0];
            retStr = retStr + fmt[2 + 1];

            retStr = retStr + fmt[0 + 0];
            retStr = retStr + fmt[0 + 1];
            fmt = retStr;

            uint nums = Convert.ToUInt32(fmt, 16);
            uint flag = 0;

            m_mtk_fmt_node_size = 0;

            flag = 1;
            if ((nums & (flag << 0)) > 0) {
                m_mtk_fmt_0utc = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_0utc;
            }
            if ((nums & (flag << 1)) > 0) {
                m_mtk_fmt_1valid = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_1valid;
            }
            if ((nums & (flag << 2)) > 0) {
                m_mtk_fmt_2latitude = 8;
                m_mtk_fmt_node_size += m_mtk_fmt_2latitude;
            }
            if ((nums & (flag << 3)) > 0) {
                m_mtk_fmt_3longitude = 8;
                m_mtk_fmt_node_size += m_mtk_fmt_3longitude;
            }



            if ((nums & (flag << 4)) > 0) {
                m_mtk_fmt_4height = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_4height;
            }
            if ((nums & (flag << 5)) > 0) {
                m_mtk_fmt_5speed = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_5speed;
            }
            if ((nums & (flag << 6)) > 0) {
                m_mtk_fmt_6track = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_6track;
            }
            if ((nums & (flag << 7)) > 0) {
                m_mtk_fmt_7dsta = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_7dsta;
            }

            if ((nums & (flag << 8)) > 0) {
                m_mtk_fmt_8dage = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_8dage;
            }
            if ((nums & (flag << 9)) > 0) {
                m_mtk_fmt_9pdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_9pdop;
            }
            if ((nums & (flag << 10)) > 0) {
                m_mtk_fmt_10hdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_10hdop;
            }
            if ((nums & (flag << 11)) > 0) {
                m_mtk_fmt_11vdop = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_11vdop;
            }



            if ((nums & (flag << 12)) > 0) {
                m_mtk_fmt_12nsat = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_12nsat;
            }
            if ((nums & (flag << 13)) > 0) {
                m_mtk_fmt_13sid = 4;
                m_mtk_fmt_node_size += m_mtk_fmt_13sid;
            }
            if ((nums & (flag << 14)) > 0) {
                m_mtk_fmt_14ele = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_14ele;
            }
            if ((nums & (flag << 15)) > 0) {
                m_mtk_fmt_15azi = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_15azi;
            }



            if ((nums & (flag << 16)) > 0) {
                m_mtk_fmt_16snr = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_16snr;
            }
            if ((nums & (flag << 17)) > 0) {
                m_mtk_fmt_17rcr = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_17rcr;
            }
            if ((nums & (flag << 18)) > 0) {
                m_mtk_fmt_18ms = 2;
                m_mtk_fmt_node_size += m_mtk_fmt_18ms;
            }

            // A mask with the height bit also tells the shared status elements that height is
            // available.
            if (m_mtk_fmt_4height > 0) {
                TellaVia.FLSingleton.getInstance().getAutoStatusElements().isHeightEnable(true);
            }
        }


        /// <summary>
        /// Appends size characters of the current message from m_mtkReadBufPos to distination,
        /// advances both positions and returns the characters left, which is 0 when the message is
        /// used up exactly. If the message ends first it returns -1 without advancing, and what was
        /// appended stays: length 10, position 8, size 4 appends two characters and returns -1.
        /// </summary>
        private int shiftString(int size, String source, ref String distination) {
            for (int i = m_mtkReadBufPos; i < m_mtkReadBufPos + size; i++) {

                try {
                    if (i >= source.Length) {
                        return -1;
                    }
                    distination = distination + source[i];
                } catch (Exception e) {

                }
            }

            m_mtkReadBufPos += size;
            m_mtkReadPos += size;

            return source.Length - m_mtkReadBufPos;
        }

    }
}
