/*
 * Decodes a logger file into rows of the inherited `innr` table, optionally limited to a time
 * window. `parseHeader` reads the format version, the MAC string, the start of the record area and
 * up to 15 (date, address) pairs. `parseBody` then reads 16-byte records, converts each record's
 * time with the date that applies at its address, and turns the positions into metric offsets from
 * an origin. That origin is either the one set in the analysis view model or the first record
 * read. Progress is reported to that view model while reading, and after all rows are appended
 * `parse` asks `innr` to derive its acceleration columns.
 */
using QuavoZa;
using TellaVia;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace RenvaTec.Data.Binary
{
  public class Dp3Binary : IBinary
  {
    private const int HEADER_SIZE = 48;
    private const int PACKET_SIZE = 96;
    private const int ADR_FORMATVER = 16;
    private const int LEN_TITLE = 15;
    /// <summary>
    /// Each record is an int32 time, an int32 x and an int32 y, then two int16 fields: 4 + 4 + 4 +
    /// 2 + 2 = 16 bytes.
    /// </summary>
    private const int ONE_RECOARD_SIZE = 16;

    /// <summary>
    /// This is true only for format version 0x1100; it decides whether the third column is labelled
    /// altitude or azimuth.
    /// </summary>
    public bool isHeightEnable { get; private set;}
    public string macaddress { get; set; } = "";
    public int dataOrigin { get; private set; } = -1;
    public int dataEnd { get; private set; } = -1;
    public int formatVersion { get; private set; }
    /// <summary>
    /// Pairs a date number with a byte address: records at addresses above `adr` take `ymd` as
    /// their day.
    /// </summary>
    public class YmdAdr
    {
      public int ymd { get; set; }
      public int adr { get; set; }
      public YmdAdr(int ymd, int adr)
      {
        this.ymd = ymd;
        this.adr = adr;
      }
    }
    public List<YmdAdr> listYmdAdr { get; private set; } = new List<YmdAdr>();
    /// <summary>
    /// The window is given as a start and a duration. With no duration, the end stays at
    /// `double.MaxValue` and reading runs to the end of the file.
    /// </summary>
    public override void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
    {
      this.fromUnixtimeMs = fromUnixtimeMs;
      if (durationMs != double.MaxValue)
      {
        toUnixtimeMs = durationMs + fromUnixtimeMs;
      }
      parseHeader(ary);
      
      //追加イベントログがある場合には、先頭行にあった方がいいので
      //データ部分を解析するより前にlegendを繋げておく。
      if (isHeightEnable)
      {
        // Both legend sets have the same 11 columns; only the third label differs, and `parseBody`
        // fills it from the same int16 field either way.
        string ss = L_ProgtimeMs + "," + L_GpsSpd + "," + L_GpsAltitude + "," +
          L_xMetric + "," + L_yMetric + "," +
          L_DistanceMetric + "," +
          L_HeadingDir + "," +
          L_GX + "," + L_GY + "," + L_R + "," +
          L_RuntimeMs;
        innr.setLegends(ss);
      }
      else
      {
        string ss = L_ProgtimeMs + "," + L_GpsSpd + "," +  L_GpsAzimuth + "," +
          L_xMetric + "," + L_yMetric + "," +
          L_DistanceMetric + "," +
          L_HeadingDir + "," +
          L_GX + "," + L_GY + "," + L_R + "," +
          L_RuntimeMs;
        innr.setLegends(ss);
      }
      parseBody(ary);

      // These run after all rows are appended, since they work on the whole table.
      innr.calcLonxAcc();
      innr.calcRadiusAndLatyAcc();
    }
    private double fromUnixtimeMs;
    private double toUnixtimeMs = double.MaxValue;
    /// <summary>
    /// The header is read with the opposite endian setting from the records in `parseBody`.
    /// </summary>
    private void parseHeader(byte[] ary)
    {
      using (MemoryStream mem = new MemoryStream(ary))
      using (BinaryReaderEx r = new BinaryReaderEx(mem))
      {
        r.setEndian(false);

        r.BaseStream.Seek(0, SeekOrigin.Begin);
        formatVersion = r.ReadInt32();
        if(formatVersion == 0x1100)
        {
          isHeightEnable = true;
        }
        r.BaseStream.Seek(32, SeekOrigin.Begin);
        byte[] tmp = r.ReadBytes(12);
        macaddress = Encoding.UTF8.GetString(tmp, 0, 12);
        innr.mac = macaddress;
        r.BaseStream.Seek(128, SeekOrigin.Begin);
        dataOrigin = r.ReadInt32();
        // A stored origin of zero falls back to 0x100.
        if(dataOrigin == 0)
        {
          dataOrigin = 0x100;
        }
        dataEnd = r.ReadInt32();
        // The value just read is replaced, so `dataEnd` always ends up as the file length.
        dataEnd = (int)r.BaseStream.Length;
        // Reads 15 (date, address) pairs starting at offset 136. A zero date becomes 19700101 and,
        // like any value outside the open range, is dropped, so `listYmdAdr` holds only the pairs
        // in range, in file order.
        for (int i = 0; i < LEN_TITLE; i++)
        {
          int val = r.ReadInt32();
          if(val == 0)
          {
            val = 19700101;
          }
          int adr = r.ReadInt32();
          if(val > 19700102 && val < 29700102)
          {
            listYmdAdr.Add(new YmdAdr(val, adr));
          }
        }
        r.BaseStream.Seek(dataOrigin, SeekOrigin.Begin);
      }
    }
    /// <summary>
    /// Reads records from `dataOrigin` for as long as a whole record remains before the end of the
    /// array.
    /// </summary>
    private void parseBody(byte[] ary)
    {
      RenvaTec.AppVm.AnalyzeVm vmReady = AppSingleton.getInstance().analyzeVm;
      int RangeEndAdr = ary.Length - ONE_RECOARD_SIZE;
      double xOrg = 0;
      double yOrg = 0;
      double sx = 0, sy = 0;
      double prevX = 0, prevY = 0;
      double prevTimeMs = 0;
      bool first = true;
      double advDistance = 0;

      RenvaTec.AppVm.POI poi = AppSingleton.getInstance().analyzeVm.poi;
      // A point of interest in the view model sets the origin, converted from degrees to 1/128
      // arc-seconds; otherwise the first record read sets it.
      if(poi != null)
      {
        xOrg = poi.cp[0] * 128 * 3600;
        yOrg = poi.cp[1] * 128 * 3600;
      }
      
      using (MemoryStream mem = new MemoryStream(ary))
      {
        int estimateLen = (int)(mem.Length / ONE_RECOARD_SIZE);
        innr.data.Capacity = estimateLen;
        using (BinaryReaderEx r = new BinaryReaderEx(mem))
        {
          r.setEndian(true);
          r.BaseStream.Seek(dataOrigin, SeekOrigin.Begin);

          if (fromUnixtimeMs > 0)
          {
            long size = (mem.Length - dataOrigin) / ONE_RECOARD_SIZE;
            size /= 2;
            // Halving search on record index, which assumes record times ascend through the file.
            // The step is halved rounding up and the index kept within the last record, so the
            // search ends no more than two records from the target.
            for (long step = size; step > 1; step = (step + 1) / 2)
            {
              mem.Seek(dataOrigin + size * ONE_RECOARD_SIZE, SeekOrigin.Begin); // 16 は16行でhmssのlongが上がる単位
              int val = r.ReadInt32();
              double d = convertHmssToUnixtimeMs(val, r);
              if (d == fromUnixtimeMs)
              {
                break;
              }
              else if (d < fromUnixtimeMs)
              {
                size += step;
                if ((dataOrigin + size * ONE_RECOARD_SIZE) >= mem.Length)
                {
                  size = (mem.Length - dataOrigin) / ONE_RECOARD_SIZE - 1;
                }
              }
              else
              {
                size -= step;
                if (size < 0)
                {
                  size = 0;
                }
              }
            }
            // Reading starts two records before where the search ended, clamped to the record
            // area, so the linear scan below can pass over early records and find the first one in
            // the window.
            long mgn = size - 2;
            if (mgn < 0) { mgn = 0; }
            if ( (mgn * ONE_RECOARD_SIZE + dataOrigin) >= mem.Length)
            {
              mgn = (mem.Length - dataOrigin) / ONE_RECOARD_SIZE;
              mgn--;
            }
            mem.Seek(dataOrigin + mgn * ONE_RECOARD_SIZE, SeekOrigin.Begin);
          }
          else
          {
            r.BaseStream.Seek(dataOrigin, SeekOrigin.Begin);
          }
          while(r.BaseStream.Position <= RangeEndAdr)
          {
            float[] lineAry = new float[innr.legends.Count];
            int hmsi = r.ReadInt32();
            double unitxtimeMs = convertHmssToUnixtimeMs(hmsi, r);
            if(fromUnixtimeMs > 0)
            {
              vmReady.progress0to1 = (float)((unitxtimeMs - fromUnixtimeMs) / (toUnixtimeMs - fromUnixtimeMs));
            }
            else
            {
              vmReady.progress0to1 = (float)r.BaseStream.Position / r.BaseStream.Length;
            }
            // A record before the window is passed over by skipping its remaining 12 bytes; the
            // first record after the window ends the whole read.
            if(unitxtimeMs < fromUnixtimeMs)
            {
              mem.Seek(12, SeekOrigin.Current);
              continue;
            }
            else
            {
              if(unitxtimeMs > toUnixtimeMs)
              {
                vmReady.progress0to1 = 1f;
                break;
              }
            }
            int x = r.ReadInt32();
            int y = r.ReadInt32();
            int cn = 0;
            // The first kept record sets the time and position origins and gets zeros everywhere
            // except speed and the third field. A POI coordinate of exactly zero is replaced by
            // the record's own coordinate.
            if (first == true)
            {
              if(xOrg == 0)
              {
                xOrg = x;
              }
              if(yOrg == 0)
              {
                yOrg = y;
              }
              prevTimeMs = unitxtimeMs;
              innr.orgLonx128 = xOrg;
              innr.orgLaty128 = yOrg;
              innr.orgUnixtimeMs = unitxtimeMs;
              lineAry[cn++] = 0;
              lineAry[cn++] = (float)(r.ReadInt16() / 10.0);
              lineAry[cn++] = r.ReadInt16();
              lineAry[cn++] = 0;
              lineAry[cn++] = 0;
              lineAry[cn++] = 0;
              lineAry[cn++] = 0;
              lineAry[cn++] = 0;
              first = false;
              sx = 0;
              sy = 0;
            }
            else
            {
              double dx = FLSingleton.getLineLength128(x, y, xOrg, y);
              double dy = FLSingleton.getLineLength128(x, y, x, yOrg);

              advDistance += FLSingleton.getLineLength128(x, y, prevX, prevY);

              if (x < xOrg)
              {
                dx *= -1;
              }
              if (y < yOrg)
              {
                dy *= -1;
              }
              // `prevTimeMs` is set only on the first record, so column 0 is the elapsed time
              // since the first kept record. Heading is computed from the previous metric position
              // to this one.
              lineAry[cn++] = (float)(unitxtimeMs - prevTimeMs);
              lineAry[cn++] = (float)(r.ReadInt16() / 10.0);
              lineAry[cn++] = r.ReadInt16();
              lineAry[cn++] = (float)dx;
              lineAry[cn++] = (float)dy;
              lineAry[cn++] = (float)advDistance;
              lineAry[cn++] = getHeadingDeg(sx, sy, dx, dy);
              lineAry[cn++] = 0;
              sx = dx;
              sy = dy;
            }
            prevX = x;
            prevY = y;

            innr.appendData(lineAry);
          }
        }

      }
    }

    CultureInfo cultureInfo = new CultureInfo("ja-JP");
    int targetYmd = int.MinValue;
    /// <summary>
    /// Turns a time-of-day number and the reader's current address into unix milliseconds. The day
    /// comes from the last `listYmdAdr` entry whose address is below the current position; the loop
    /// assumes the addresses ascend. If no entry applies, the day from the previous call is kept,
    /// and it starts as 19700101.
    /// </summary>
    private double convertHmssToUnixtimeMs(int hmss, BinaryReaderEx r)
    {
      int adr = (int)r.BaseStream.Position;
      if(targetYmd == int.MinValue)
      {
        targetYmd = 19700101; //指定が無かったらでっち上げ
      }
      foreach(var ady in listYmdAdr)
      {
        if(adr <= ady.adr)
        {
          break;
        }
        targetYmd = ady.ymd;
      }
      int year = targetYmd / 10000;
      int ymdRmn = targetYmd - year * 10000;
      int month = ymdRmn / 100;
      int day = ymdRmn - month * 100;
      DateTime baseDate = DateTime.Parse
        (
          String.Format("{0,4:D}/{1,2:D}/{2,2:D} 0:00:00", year, month, day),
          cultureInfo, System.Globalization.DateTimeStyles.AdjustToUniversal
        );
      // The number is read as hours, minutes, seconds and tenths. For example, 1234567 gives 12 h,
      // 34 min, 56 s and 700 ms.
      int hour = hmss / 100000;
      hmss -= hour * 100000;
      int minute = hmss / 1000;
      hmss -= minute * 1000;
      int second = hmss / 10;
      hmss -= second * 10;
      int msec = hmss * 100;
      // Nine hours are subtracted from the hour before the minutes, seconds and milliseconds are
      // added.
      DateTime dateTime = baseDate.AddHours(hour-9);
      dateTime = dateTime.AddMinutes(minute);
      dateTime = dateTime.AddSeconds(second);
      dateTime = dateTime.AddMilliseconds(msec);
      return Util.getUnixtimeMs(dateTime);
    }
  }
}
