/*
 * Collects NMEA sentences from a serial GPS and writes them out as a binary track. GPSVisitor
 * queues the raw strings it receives from the port delegate. visit then passes each one to
 * AsGpsComposit.parseNMEA0183, which builds AsGpsRmcLeaf or AsGpsGsvLeaf objects by splitting on
 * commas. RMC points of 2.5 km/h or less are held in a buffer and join the track only when a
 * faster point follows within one second; GSV leaves fill four slots by message number.
 * ToDp3Binary or ToDp3BinaryHeight then writes a 256-byte header with up to 15 date offsets,
 * followed by one record per point. m_RmcArray is shared by parsing, writing and the geometry
 * queries, and flush empties it.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace TellaVia
{
    /// <summary>
    /// Holds the parsed track: m_RmcArray for accepted points, m_GsvArray for up to four
    /// satellite-view slots, m_zeroOrgRmcAry for slow points waiting to be confirmed, and the MAC
    /// string copied into the file header.
    /// </summary>
    class AsGpsComposit : AutoStatus
    {
        /// <summary>
        /// Last RMC leaf parsed, set even when the point is only buffered.
        /// </summary>
        private AsGpsRmcLeaf m_rmc_current;
        private System.Collections.ArrayList m_RmcArray;
        private System.Collections.ArrayList m_GsvArray;
        private System.Collections.ArrayList m_MtkArray;
        /// <summary>
        /// Slow-point buffer: a zero-speed point restarts it, points up to 2.5 km/h are appended,
        /// and a point above 2.5 km/h moves its contents into m_RmcArray.
        /// </summary>
        private System.Collections.ArrayList m_zeroOrgRmcAry = new System.Collections.ArrayList();
        private string m_LoggerMacAddress = "";

        public AsGpsComposit()
        {
          if (m_RmcArray == null) { m_RmcArray = new System.Collections.ArrayList(); }
          if (m_GsvArray == null) { m_GsvArray = new System.Collections.ArrayList(); }
          if (m_MtkArray == null) { m_MtkArray = new System.Collections.ArrayList(); }
          m_LoggerMacAddress = "";
        }

        /// <summary>
        /// Must be set before ToDp3Binary for the header to carry it; only its first 13 characters
        /// are written.
        /// </summary>
        public void setLoggerMacAddress(string mac)
        {
            m_LoggerMacAddress = mac;
        }

        public override string ToString()
        {
          return "";
        }

        /// <summary>
        /// 点列の中に，与点との最短距離を求める
        /// </summary>
        /// <param name="lonX128"></param>
        /// <param name="latY128"></param>
        /// <returns></returns>
        public double getNearestPointLength(int lonX128, int latY128)
        {
          // Returned unchanged when the list has fewer than two points, since the scan starts at
          // index 1; distances come from FLSingleton.getLineLength128 in the X128 units.
          double min = 9.9999999999e9;
          for (int i = 1; i < m_RmcArray.Count; i++)
          {
            AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)m_RmcArray[i];
            double  d = FLSingleton.getLineLength128(rmc.getLonX128(), rmc.getLatY128(),
              lonX128, latY128);
            if (min > d)
            {
              min = d;
            }
          }
          return min;
        }

        /// <summary>
        /// 点列の中心の点を求める
        /// </summary>
        /// <param name="lonX128"></param>
        /// <param name="latY128"></param>
        public void getCenterPoint(ref int lonX128, ref int latY128)
        {
          //とりあえず，最大と最小の平均で点を決める
          int maxX = 0;
          int maxY = 0;
          // Sentinels: if no point has both coordinates nonzero, the result is (99999999 + 0) / 2
          // = 49999999 on both axes.
          int minX = 99999999;
          int minY = 99999999;

          for (int i = 1; i < m_RmcArray.Count; i++)
          {
            AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)m_RmcArray[i];
            // Points with a zero coordinate, such as leaves whose sentence failed to parse, stay
            // out of the box.
            if (rmc.getLonX128() != 0 && rmc.getLatY128() != 0)
            {
              if (maxX < rmc.getLonX128()) { maxX = rmc.getLonX128(); }
              if (maxY < rmc.getLatY128()) { maxY = rmc.getLatY128(); }
              if (minX > rmc.getLonX128()) { minX = rmc.getLonX128(); }
              if (minY > rmc.getLatY128()) { minY = rmc.getLatY128(); }
            }
          }
          // Midpoint of the bounding box, e.g. X from 100 to 300 gives 200.
          lonX128 = (minX + maxX) / 2;
          latY128 = (minY + maxY) / 2;
        }

        /// <summary>
        /// 測位ロガー形式で書きだす
        /// </summary>
        /// <param name="bw"></param>
        public override void ToDp3Binary(System.IO.BinaryWriter bw)
        {
          // In height mode the whole file, header included, is written by ToDp3BinaryHeight
          // instead.
          if (heightEnable)
          {
            ToDp3BinaryHeight(bw);
            return;
          }
          
          int msec = 0;

          // Requires at least one point: indexing an empty m_RmcArray throws here, outside the try
          // block below.
          AsGpsRmcLeaf rmcbk = (AsGpsRmcLeaf)m_RmcArray[0];
          System.Collections.ArrayList sameTimeRmc = new System.Collections.ArrayList();
          sameTimeRmc.Add(rmcbk);

          #region ヘッダ用に時系列分ける
          // dateList collects each new date; msecList holds the body byte offset where that date
          // starts.
          System.Collections.ArrayList dateList = new System.Collections.ArrayList();
          System.Collections.ArrayList msecList = new System.Collections.ArrayList();

          //ヘッダを構築する．ヘッダは年月日分
          dateList.Add(rmcbk.getDate());
          msecList.Add(msec);
          // This first pass only computes header data; nothing is written until the header block.
          for (int i = 1; i < m_RmcArray.Count; i++)
          {
            AsGpsRmcLeaf buf = (AsGpsRmcLeaf)m_RmcArray[i];
            // A change of time closes the previous group and adds 16 for each of its points, so
            // msec is 16 times the number of points before buf. Example: A and B share a time and
            // C has a new date; at C msec becomes 32 and C's date is recorded with offset 32.
            if (sameTimeRmc.Count > 0 && rmcbk.getTimeX10() != buf.getTimeX10())
            {
              for (int j = 0; j < sameTimeRmc.Count; j++)
              {
                msec += 16;
              }
              if (buf.getDate() != rmcbk.getDate())
              {
                dateList.Add(buf.getDate());
                msecList.Add(msec);
              }
              sameTimeRmc.Clear();
            }
            rmcbk = buf;
            sameTimeRmc.Add(buf);
          }
          #endregion

          #region ヘッダ構築
          try
          {
            int i = 0;
            int j = 0;
            if (heightEnable)
            {
              bw.Write((int)0x1100);
              i += 4;
            }
            else
            {
              bw.Write((int)0x100);
              i += 4;
            }
            // Header bytes are counted in i so the MAC padding below can fill to exactly 128
            // bytes.
            bw.Write((int)0);//write 4bytes zero
            i += 4;
            bw.Write((int)0);//write 4bytes zero
            i += 4;
            // This value and totalsize both count 256 header bytes plus 16 per point, e.g. 10
            // points give 416.
            bw.Write((int)(m_RmcArray.Count * 16 + 256));
            i += 4;
            for (j = 0; j < 8; j++)
            {
              bw.Write((char)'0');
            }
            i += 8;
            for (j = 0; j < 8; j++)
            {
              bw.Write((char)'0');
            }
            i += 8;
            // Each character is counted as one byte, which matches what the writer emits for ASCII
            // characters.
            char[] cMac = m_LoggerMacAddress.ToCharArray();
            for (j = 0; j < cMac.Length; ++j)
            {
              // Breaks at j == 13, so at most 13 characters (indices 0 to 12) are written.
              if (j > 12)
              {
                break;
              }
              bw.Write((char)cMac[j]);
              ++i;
            }          
            // Pads with zero chars up to byte 128: 16 bytes of ints, 16 chars of '0', the MAC,
            // then the padding.
            for (j = i; j < 128; j++)
            {
              bw.Write((char)0);
              ++i;
            }
            // From byte 128: body offset 256, total size, then 15 date pairs of 8 bytes, which
            // brings the header to 256 bytes.
            bw.Write((int)256);//256けで場所を知らせるオフセット．
            i += 4;
            uint totalsize = (uint)(256 + m_RmcArray.Count * 16);
            bw.Write((uint)totalsize);
            i += 4;
            // dateList values are yymmdd and are written as 20000000 + yymmdd, e.g. 240201 becomes
            // 20240201, each paired with 256 plus its body offset.
            int count = dateList.Count;
            int shift = 0;
            // With more than 15 dates only the last 15 are kept; e.g. 18 dates give shift 3, so
            // entries 3 to 17 are written.
            if (count > 15)
            {
              shift = count - 15;
            }
            //最大15個の日付とインデックスを埋め込む．
            for (int n = shift; n < count; n++)
            {
              //年月日
              bw.Write((int)(20000000 + (long)dateList[n]));
              i += 4;
              //オフセット
              //本文はヘッダ部分をずらして開始する．
              bw.Write((int)256 + (int)msecList[n]);
              i += 4;
            }
            // Unused slots are written as zero pairs, so the table always has 15 entries.
            for (int n = count; n < 15; n++)
            {
              bw.Write((int)0);
              i += 4;
              bw.Write((int)0);
              i += 4;
            }

          }
          catch (Exception ex1)
          {
            ex1.ToString();
            // The caller sees only this message; the original exception is not attached.
            throw new Exception("ヘッダ構築時に例外が発生しました。");
          }

          #endregion
          // Second pass: writes the point records in m_RmcArray order, right after the header.
          AsGpsRmcLeaf rmc2 = (AsGpsRmcLeaf)m_RmcArray[0];
          System.Collections.ArrayList sameTimeRmc2 = new System.Collections.ArrayList();
          sameTimeRmc2.Add(rmc2);

          // Points sharing one timestamp are spread across that second. For example, 3 points give
          // 10/3 = 3, so they get +0, +3 and +6 tenths. A group is written when a later point
          // carries a different time, and the last group after the last point.
          for (int i = 1; i <= m_RmcArray.Count; i++)
          {
            // One extra iteration with buf null flushes the final group.
            AsGpsRmcLeaf buf = (i < m_RmcArray.Count) ? (AsGpsRmcLeaf)m_RmcArray[i] : null;
            if (sameTimeRmc2.Count > 0 && (buf == null || rmc2.getTimeX10() != buf.getTimeX10()))
            {
              // 10 / divideNum is integer division: 3 points give a step of 3, and 11 or more
              // points give a step of 0, so they keep the same time.
              int divideNum = sameTimeRmc2.Count;
              for (int pnt = 0; pnt < sameTimeRmc2.Count; ++pnt) 
              {
                AsGpsRmcLeaf sbuf = (AsGpsRmcLeaf)sameTimeRmc2[pnt];
                // The spread is added for the write only, so the stored leaf keeps its time.
                sbuf.m_timex10 += (pnt * (10 / divideNum));
                // The leaf's writer keeps only the low 22 bits of the shifted time.
                sbuf.ToDp3Binary(bw);
                sbuf.m_timex10 -= (pnt * (10 / divideNum));
              }
              sameTimeRmc2.Clear();
            }
            rmc2 = buf;
            // After the final flush a null is added to the emptied group, and then the loop ends.
            sameTimeRmc2.Add(buf);
          }
        }//ToDp3Binary
        

        /// <summary>
        /// 高度付き測位ロガー形式で書きだす
        /// </summary>
        /// <param name="bw"></param>
        public override void ToDp3BinaryHeight(System.IO.BinaryWriter bw)
        {
          // Same two passes as ToDp3Binary, but the header tag is fixed to 0x1100 and each record
          // ends with height instead of direction.
          int msec = 0;

          AsGpsRmcLeaf rmcbk = (AsGpsRmcLeaf)m_RmcArray[0];
          System.Collections.ArrayList sameTimeRmc = new System.Collections.ArrayList();
          sameTimeRmc.Add(rmcbk);

          #region ヘッダ用に時系列分ける
          System.Collections.ArrayList dateList = new System.Collections.ArrayList();
          System.Collections.ArrayList msecList = new System.Collections.ArrayList();

          //ヘッダを構築する．ヘッダは年月日分
          dateList.Add(rmcbk.getDate());
          msecList.Add(msec);
          for (int i = 1; i < m_RmcArray.Count; i++)
          {
            AsGpsRmcLeaf buf = (AsGpsRmcLeaf)m_RmcArray[i];
            if (sameTimeRmc.Count > 0 && rmcbk.getTimeX10() != buf.getTimeX10())
            {
              for (int j = 0; j < sameTimeRmc.Count; j++)
              {
                msec += 16;
              }
              if (buf.getDate() != rmcbk.getDate())
              {
                dateList.Add(buf.getDate());
                msecList.Add(msec);
              }
              sameTimeRmc.Clear();
            }
            rmcbk = buf;
            sameTimeRmc.Add(buf);
          }
          #endregion

          #region ヘッダ構築
          try
          {
            int i = 0;
            int j = 0;
            bw.Write((int)0x1100);
            i += 4;
            bw.Write((int)0);//write 4bytes zero
            i += 4;
            bw.Write((int)0);//write 4bytes zero
            i += 4;
            bw.Write((int)(m_RmcArray.Count * 16 + 256));
            i += 4;
            for (j = 0; j < 8; j++)
            {
              bw.Write((char)'0');
            }
            i += 8;
            for (j = 0; j < 8; j++)
            {
              bw.Write((char)'0');
            }
            i += 8;
            char[] cMac = m_LoggerMacAddress.ToCharArray();
            for (j = 0; j < cMac.Length; ++j)
            {
              if (j > 12)
              {
                break;
              }
              bw.Write((char)cMac[j]);
              ++i;
            }
            for (j = i; j < 128; j++)
            {
              bw.Write((char)0);
              ++i;
            }
            bw.Write((int)256);//256けで場所を知らせるオフセット．
            i += 4;
            uint totalsize = (uint)(256 + m_RmcArray.Count * 16);
            bw.Write((uint)totalsize);
            i += 4;
            int count = dateList.Count;
            int shift = 0;
            if (count > 15)
            {
              shift = count - 15;
            }
            //最大15個の日付とインデックスを埋め込む．
            for (int n = shift; n < count; n++)
            {
              //年月日
              bw.Write((int)(20000000 + (long)dateList[n]));
              i += 4;
              //オフセット
              //本文はヘッダ部分をずらして開始する．
              bw.Write((int)256 + (int)msecList[n]);
              i += 4;
            }
            for (int n = count; n < 15; n++)
            {
              bw.Write((int)0);
              i += 4;
              bw.Write((int)0);
              i += 4;
            }

          }
          catch (Exception ex1)
          {
            ex1.ToString();
            throw new Exception("ヘッダ構築時に例外が発生しました。");
          }

          #endregion
          AsGpsRmcLeaf rmc2 = (AsGpsRmcLeaf)m_RmcArray[0];
          System.Collections.ArrayList sameTimeRmc2 = new System.Collections.ArrayList();
          sameTimeRmc2.Add(rmc2);

          // Same grouping and time spread as the body loop in ToDp3Binary.
          for (int i = 1; i <= m_RmcArray.Count; i++)
          {
            AsGpsRmcLeaf buf = (i < m_RmcArray.Count) ? (AsGpsRmcLeaf)m_RmcArray[i] : null;
            if (sameTimeRmc2.Count > 0 && (buf == null || rmc2.getTimeX10() != buf.getTimeX10()))
            {
              int divideNum = sameTimeRmc2.Count;
              for (int pnt = 0; pnt < sameTimeRmc2.Count; ++pnt)
              {
                AsGpsRmcLeaf sbuf = (AsGpsRmcLeaf)sameTimeRmc2[pnt];
                sbuf.m_timex10 += (pnt * (10 / divideNum));
                sbuf.ToDp3BinaryHeight(bw);
                sbuf.m_timex10 -= (pnt * (10 / divideNum));
              }
              sameTimeRmc2.Clear();
            }
            rmc2 = buf;
            sameTimeRmc2.Add(buf);
          }
        }//ToDp3BinaryHeight

        /// <summary>
        /// NMEAをパースして所定の所にためる。
        /// </summary>
        /// <param name="msg">sentences to parse</param>
        public void parseNMEA0183(string msg)
        {
          #region RMC
          // The case-insensitive match can occur anywhere in msg, so any sentence containing "rmc"
          // is parsed as RMC.
          Regex regex = new Regex("rmc", RegexOptions.IgnoreCase);
    	    Match m = regex.Match(msg);
          if (m.Success)
          {
            // A leaf whose fields failed to parse keeps zeros, so its speed of 0 sends it to the
            // buffer reset below.
            AsGpsRmcLeaf gcmct = new AsGpsRmcLeaf(msg);
            m_rmc_current = gcmct;
            // Zero speed restarts the buffer with this point and returns, so the GSV check is
            // skipped for this msg.
            if (gcmct.getSpdKmhx10() == 0)
            {
              m_zeroOrgRmcAry.Clear();
              m_zeroOrgRmcAry.Add(gcmct);
              return;
            }
            else if (gcmct.getSpdKmhx10() > 25)
            {
              //2.5km/h超の時はその前までのが原点だった場合
              int idx = 0;
              // Example: buffered points at 12:00:00.0 and 12:00:00.5, then a 3.0 km/h point at
              // 12:00:02.0; the 15-tenth gap exceeds one second, the buffer is dropped and only
              // the new point is added.
              resetIfStopOver1sec(gcmct);
              // Otherwise the buffered points go into the track before this one, keeping time
              // order.
              for (idx = 0; idx < m_zeroOrgRmcAry.Count; idx++)
              {
                m_RmcArray.Add(m_zeroOrgRmcAry[idx]);
              }
              m_zeroOrgRmcAry.Clear();
              m_RmcArray.Add(gcmct);
            }
            else
            {
              // Nonzero speeds of 25 or less are only buffered; they reach m_RmcArray only if a
              // faster point follows within one second of the last buffered point.
              resetIfStopOver1sec(gcmct);
              m_zeroOrgRmcAry.Add(gcmct);
            }
          }
          #endregion
          #region GSV
          regex = new Regex("gsv", RegexOptions.IgnoreCase);
    	    m = regex.Match(msg);
          if (m.Success)
          {
    	      AsGpsGsvLeaf ggsvl = new AsGpsGsvLeaf(msg);
            // A sentence whose fields did not parse has no message number and is left out.
            if (ggsvl.getMessageId() < 1)
            {
              return;
            }
            // The first GSV fills all four slots with this leaf, so the slot index below is always
            // in range.
            while (m_GsvArray.Count < 4)
            {
              m_GsvArray.Add(ggsvl);
            }
            // Message numbers 1 to 4 map to slots 0 to 3, and higher numbers share slot 3, e.g.
            // message 6 goes to slot 3.
            int index = ggsvl.getMessageId() - 1;
            if (index >= 4)
            {
              index = 3;
            }
            m_GsvArray[index] = ggsvl;
          }
          #endregion
        }

        /// <summary>
        /// 前の点から１秒を超えて経過していたら，ためていたデータを削除する
        /// </summary>
        /// <param name="rmc"></param>
        private void resetIfStopOver1sec(AsGpsRmcLeaf rmc)
        {
          if (m_zeroOrgRmcAry.Count > 0)
          {
            AsGpsRmcLeaf last = (AsGpsRmcLeaf)m_zeroOrgRmcAry[m_zeroOrgRmcAry.Count - 1];
            // Time is hhmmss times ten: 1234567 gives hour 12, minute 34 and 567 tenths of
            // seconds, so total = 12*36000 + 34*600 + 567 in tenths.
            int hour1 = (last.getTimeX10() / 100000);
            int min1 = (last.getTimeX10() - hour1 * 100000) / 1000;
            int sec1 = last.getTimeX10() - 1000 * (last.getTimeX10() / 1000);
            int total1 = hour1 * 3600 * 10 + min1 * 60 * 10 + sec1;

            int hour2 = (rmc.getTimeX10() / 100000);
            int min2 = (rmc.getTimeX10() - hour2 * 100000) / 1000;
            int sec2 = rmc.getTimeX10() - 1000 * (rmc.getTimeX10() / 1000);
            int total2 = hour2 * 3600 * 10 + min2 * 60 * 10 + sec2;

            // A gap of more than 10 tenths (over one second) after the last buffered point clears
            // the buffer.
            if ((total2 > total1 + 10))
            {
              m_zeroOrgRmcAry.Clear();
            }
          }
        }

        /// <summary>
        /// 最後のContainerを返す。
        /// </summary>
        /// <returns></returns>
        public AsGpsRmcLeaf getCurrentRmcLeaf()
        {
          // Can be a leaf that is not in m_RmcArray, since buffered points are stored here too.
          return m_rmc_current;
        }
        /// <summary>
        /// 最後のContainerを返す。
        /// </summary>
        /// <returns></returns>
        public AsGpsRmcLeaf getLastRmcLeaf()
        {
          if (m_RmcArray.Count == 0)
          {
            return null;
          }
          return (AsGpsRmcLeaf)m_RmcArray[m_RmcArray.Count - 1];
        }
        /// <summary>
        /// 最後のContainerのすべてを返す．
        /// </summary>
        /// <returns></returns>
        public System.Collections.ArrayList getLastRmcLeafArray()
        {
          // Returns the live list, so changes made by the caller alter the track that ToDp3Binary
          // writes.
          return m_RmcArray;
        }
        /// <summary>
        /// 最後のContainerを返す。
        /// </summary>
        /// <returns></returns>
        public AsGpsGsvLeaf getLastGsvLeaf()
        {
          if (m_GsvArray.Count == 0)
          {
            return null;
          }
          // After the first GSV the list has four entries, so this is slot 3: the latest message
          // numbered 4 or higher, or the first GSV leaf if none has arrived.
          return (AsGpsGsvLeaf)m_GsvArray[m_GsvArray.Count - 1];
        }
        /// <summary>
        /// 最後のContainerのすべてを返す．
        /// </summary>
        /// <returns></returns>
        public System.Collections.ArrayList getLastGsvLeafArray()
        {
          return m_GsvArray;
        }

        /// <summary>
        /// すべてのキューをクリアする。
        /// </summary>
        public void flush()
        {
          // m_zeroOrgRmcAry and m_rmc_current are kept, so buffered slow points can still join the
          // next track.
          m_RmcArray.Clear();
          m_GsvArray.Clear();
          m_MtkArray.Clear();
        }

    }//AsGpsContainer class

    class AsGpsCommonLeaf : AutoStatus
    {
      /// <summary>
      /// Comma-separated fields of the sentence, with index 0 holding the sentence tag.
      /// </summary>
      protected System.Collections.ArrayList m_GpsSplit = new System.Collections.ArrayList();
      protected int m_SystemTime;

      protected void split(string msg)
      {
        // Appends to m_GpsSplit rather than replacing it, and stamps m_SystemTime with
        // Environment.TickCount; each leaf calls it once from its constructor.
        string an = msg;
        string[] strAry;
        strAry = an.Split(',');
        int i = 0;
        for (i = 0; i < strAry.Length; i++)
        {
          m_GpsSplit.Add(strAry[i]);
        }
        m_SystemTime = System.Environment.TickCount;
      }


      protected bool isParityOk(string msg)
      {
        // String.Split returns at least one element, so after split this returns true whatever msg
        // holds.
        if (m_GpsSplit.Count == 0) 
        {
          return false;
        }
        return true;
      }
      public override string ToString()
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public override void ToDp3Binary(System.IO.BinaryWriter bw)
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public override void ToDp3BinaryHeight(System.IO.BinaryWriter bw)
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }// class AsGpsCommonLeaf

    /// <summary>
    /// AsGpsCommonLeafから派生させて，具体的にNMEAコンテナを定義する。
    /// </summary>
    class AsGpsRmcLeaf : AsGpsCommonLeaf
    {
        
      /// <summary>
      /// Coordinates are degrees times 460800, e.g. 139.75 degrees gives 64396800.
      /// </summary>
      private int m_LonX128;
      private int m_LatY128;
      private short m_SpdKmhx10;
      private ushort m_heightX10;
      private short m_DirectionDeg;
      private bool m_isDGPS;
      private long m_date;
      /// <summary>
      /// Public so the composite can shift it temporarily while writing.
      /// </summary>
      public int m_timex10;
      /// <summary>
      /// Set to 1 when the time conversion goes past 2400000, so gps_convYYMMDDlong moves the date
      /// on by one day.
      /// </summary>
      private int m_dayShift;

      public AsGpsRmcLeaf(string nmeaMsg)
      {
        try
        {
          // Any parse failure is swallowed by the catch below, keeping the fields set so far and
          // leaving the rest at zero.
          split(nmeaMsg);
          if (isParityOk(nmeaMsg))
          {
            // Fields used: 1 time, 3 latitude, 5 longitude, 7 speed in knots, 8 scaled into
            // m_heightX10, 9 date as ddmmyy.
            m_LonX128 = (int)(460800.0 * convGpsTxtToKmlDeg((string)m_GpsSplit[5]));
            m_LatY128 = (int)(460800.0 * convGpsTxtToKmlDeg((string)m_GpsSplit[3]));
            // Knots to tenths of km/h: 10 knots gives 10 * 1.852 * 10 = 185.2, stored as 185.
            m_SpdKmhx10 = (short)(double.Parse((string)m_GpsSplit[7]) * 1.852 * 10);
            // A positive FLSingleton.isSpdDebug() value replaces the parsed speed, e.g. 5 gives
            // 50.
            if (FLSingleton.isSpdDebug() > 0)
            {
              m_SpdKmhx10 = (short)(FLSingleton.isSpdDebug() * 10);
            }
            // Adding 0.5 before truncation rounds to the nearest tenth, e.g. 12.36 gives 124.1,
            // stored as 124.
            m_heightX10 = (ushort)((10.0 * double.Parse((string)m_GpsSplit[8])) + 0.5);
            m_date = int.Parse((string)m_GpsSplit[9]);
            double buff = 0;
            // hhmmss.s times ten: 123456.7 becomes 1234567.
            buff = double.Parse((string)m_GpsSplit[1]) * 10;
            // Example: 160000.0 gives 1600000; adding 900000 would exceed 2400000, so 1500000 is
            // subtracted instead, giving 100000 and a day shift. 100000.0 gives 1000000 + 900000 =
            // 1900000 with no shift.
            if (buff + (3600.0 * 250) > (240000.0 * 10))
            {
              buff = buff - (150000.0 * 10);
              m_dayShift = 1;
            }
            else
            {
              buff = buff + 3600.0 * 250.0;
              m_dayShift = 0;
            }
            m_timex10 = (int)buff;
            // Must run after m_dayShift is set, since it reads that flag.
            gps_convYYMMDDlong();
          }
        }
        catch (Exception)
        {
          //十分やばいけど，飛ばす．
          return;
        }
      }

      /// <summary>
      /// 日付をまたいだ時は１日ずらして，年月日の順に並べ替える
      /// </summary>
      private void gps_convYYMMDDlong()
      {
        // Month lengths for a common year; February gains a day below when the two-digit year is
        // divisible by 4.
        byte[] dayMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        // ddmmyy is split as, e.g., 310124 into day 31, month 1 and year 24.
        long day = m_date / 10000;
        long mon = ((m_date - day * 10000) / 100);
        long year = m_date - day * 10000 - (mon * 100);

        if (m_dayShift == 1)
        {
          if (mon <= dayMonth.Length)
          {

            day++;
            byte num = dayMonth[mon - 1];
            if ((year % 4) == 0 && mon == 2)
            {
              num++;
            }
            // Example with a day shift: 31/01/24 becomes day 32, above 31, so month 2 day 1;
            // 31/12/24 rolls over to year 25, month 1, day 1.
            if (num < (byte)day)
            {
              mon++;
              day = 1;
              if (mon > 12)
              {
                mon = 1;
                year++;
              }
            }
          }
        }
        // Reordered to yymmdd, e.g. 240201.
        m_date = year * 10000 + mon * 100 + day;
      }

      public override string ToString()
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public override void ToDp3Binary(System.IO.BinaryWriter bw)
      {
        // Only the low 22 bits of the time are kept, which covers values up to 4194303.
        uint timex10 = ((uint)m_timex10 & 0x3fffff);
        uint lon128 = (uint)m_LonX128;
        uint lat128 = (uint)m_LatY128;
        ushort spd = (ushort)m_SpdKmhx10;
        ushort dir = (ushort)m_DirectionDeg;
             
        // Record order: time, longitude, latitude, speed, then direction.
        build4(bw, timex10);
        build4(bw, lon128);
        build4(bw, lat128);
        build2(bw, spd);
        build2(bw, dir);
      }
      /// <summary>
      /// Same record as ToDp3Binary, but with height in place of direction; it is not an override,
      /// and the composite calls it through an AsGpsRmcLeaf reference.
      /// </summary>
      public void ToDp3BinaryHeight(System.IO.BinaryWriter bw)
      {
        uint timex10 = ((uint)m_timex10 & 0x3fffff);
        uint lon128 = (uint)m_LonX128;
        uint lat128 = (uint)m_LatY128;
        ushort spd = (ushort)m_SpdKmhx10;

        build4(bw, timex10);
        build4(bw, lon128);
        build4(bw, lat128);
        build2(bw, spd);
        build2(bw, (ushort)m_heightX10);
      }

      /// <summary>
      /// GPSから送られてくる形式dddmm.mmmmをKMLの形式ddd.dddddddddに変換する
      /// </summary>
      /// <param name="msg"></param>
      /// <returns></returns>
      private double convGpsTxtToKmlDeg(string msg)
      {
        //整数部はドット．
        //小数部はGPSの計算式に従って計算する．GPSの整数部のあまりを変換．
        //余りの數＋（等分の分数/60）→小数点各位
        long deg = 0;
        double ky = 0;
        double add = 0;
        // ddmm.mmmm input: 13945.5 gives deg 139 and 45.5 minutes, returning 139 + 45.5/60 =
        // 139.758....
        ky = double.Parse(msg);
        deg = (long)(ky / 100.0);
        add = (ky - (deg * 100));
        add /= 60.0;
        return deg + add;
      }

      /// <summary>
      /// 経度を返す ×（460800/128）系．
      /// 460800/128 =3600
      /// 3600で最大360度.
      /// </summary>
      /// <returns></returns>
      public int getLonX128()
      {
        return m_LonX128;
      }
      /// <summary>
      /// 緯度を返す．×（460800/128）系
      /// 460800/128 =3600
      /// 3600で最大360度.
      /// </summary>
      /// <returns></returns>
      public int getLatY128()
      {
        return m_LatY128;
      }
      /// <summary>
      /// 速度を返す,0.1km/h表示
      /// </summary>
      /// <returns></returns>
      public short getSpdKmhx10()
      {
        return m_SpdKmhx10;
      }

      public short getDirectionDeg()
      {
        return m_DirectionDeg;
      }

      public long getDate()
      {
        return m_date;
      }
      public int getTimeX10()
      {
        return m_timex10;
      }

    }//class AsGpsRmcLeaf

    class AsGpsGsvLeaf : AsGpsCommonLeaf
    {
        
      /// <summary>
      /// GSV fields: 1 total messages, 2 message number, 3 satellites in view, and SNR values at 7,
      /// 11 and 15 for the first three satellites.
      /// </summary>
      private int m_totalMsgNum;
      private int m_messageId;
      private int m_totalSatNum;
      private short m_sat1SNR;
      private short m_sat2SNR;
      private short m_sat3SNR;
      private short m_sat4SNR;

      public AsGpsGsvLeaf(string nmeaMsg)
      {
        try
        {
          split(nmeaMsg);
          if (isParityOk(nmeaMsg))
          {
            // If parsing fails here, m_messageId stays 0, and parseNMEA0183 drops the sentence on
            // that value.
            m_totalMsgNum = int.Parse((string)m_GpsSplit[1]);
            m_messageId = int.Parse((string)m_GpsSplit[2]);
            m_totalSatNum = int.Parse((string)m_GpsSplit[3]);
            try
            {
              // An SNR field that fails to parse, such as an empty one, stops the remaining SNRs
              // but keeps the counts already parsed.
              if (m_GpsSplit.Count > 7) { m_sat1SNR = (short)int.Parse((string)m_GpsSplit[7]); }
              if (m_GpsSplit.Count > 11) { m_sat2SNR = (short)int.Parse((string)m_GpsSplit[11]); }
              if (m_GpsSplit.Count > 15) { m_sat3SNR = (short)int.Parse((string)m_GpsSplit[15]); }
            }
            catch (Exception)
            {
              //十分やばいけど，飛ばす．
              return;
            }
          }
        }
        catch (Exception)
        {
          //十分やばいけど，飛ばす．
          return;
        }
      }

      public override string ToString()
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public override void ToDp3Binary(System.IO.BinaryWriter bw)
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public int getTotalMsgNum()
      {
        return m_totalMsgNum;
      }

      public int getMessageId()
      {
        return m_messageId;
      }

      public int getTotalSatNum()
      {
        return m_totalSatNum;
      }

      public short getSat1SNR()
      {
        return m_sat1SNR;
      }

      public short getSat2SNR()
      {
        return m_sat2SNR;
      }

      public short getSat3SNR()
      {
        return m_sat3SNR;
      }

      public short getSat4SNR()
      {
        return m_sat4SNR;
      }


    }// class AsGpsGsvLeaf

    /// <summary>
    /// Splits the sentence and appends its raw text as one line to a text file on drive C; any
    /// error is ignored.
    /// </summary>
    class AsGpsMtkLeaf : AsGpsCommonLeaf
    {
        
      private int m_totalMsgNum;
      private int m_messageId;
      private int m_totalSatNum;
      private short m_sat1SNR;
      private short m_sat2SNR;
      private short m_sat3SNR;
      private short m_sat4SNR;

      public AsGpsMtkLeaf(string nmeaMsg)
      {
        try
        {
          split(nmeaMsg);
          if (isParityOk(nmeaMsg))
          {
            StreamWriter sw = new StreamWriter(@"c:\out.txt", true);
            sw.WriteLine(nmeaMsg);
            sw.Close();
            //デバッグ用
          }
        }
        catch (Exception)
        {
          //十分やばいけど，飛ばす．
          return;
        }
      }

      public override string ToString()
      {
        throw new Exception("The method or operation is not implemented.");
      }

      public override void ToDp3Binary(System.IO.BinaryWriter bw)
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    /// <summary>
    /// Visitor base: each subclass receives the AutoStatusElements it works on.
    /// </summary>
    abstract class ASVisitor
    {
      public abstract void visit(AutoStatusElements elements);
    }
    class GPSVisitor : ASVisitor
    {
      /// <summary>
      /// Raw sentences queued by reciveMsg until the next visit.
      /// </summary>
      private System.Collections.ArrayList m_gpsMsgs;
      public GPSVisitor()
      {
        if (m_gpsMsgs == null) { m_gpsMsgs = new System.Collections.ArrayList(); }
      }

      /// <summary>
      /// GPSを開くごとのイベントとしてこの関数をセットする。
      /// </summary>
      /// <param name="com"></param>
      public void setOpenedGps(string com)
      {
        // An unknown port name returns here, leaving no receiver registered.
        SerialPortMdl smdl = FLSingleton.getInstance().getSerialPortInstanceByComName(com);
        if (smdl == null) { return; }
        // From then on, each message from that port is queued by reciveMsg.
        smdl.setDelegateMsgReceptor(reciveMsg);
      }

      public void reciveMsg(string msg)
      {
        if (m_gpsMsgs == null) { return; }
        m_gpsMsgs.Add(msg);
      }
      /// <summary>
      /// GPSメッセージを解釈して，さらにGPSの状態が変化した場合は通知する。
      /// </summary>
      /// <param name="elements"></param>
      public override void visit(AutoStatusElements elements)
      {
        // Parses the queued sentences in arrival order, then empties the queue.
        for (int i = 0; i < m_gpsMsgs.Count; i++)
        {
          elements.m_gpsComposit.parseNMEA0183((string)m_gpsMsgs[i]);
        }
        m_gpsMsgs.Clear();
      }
    }
}
