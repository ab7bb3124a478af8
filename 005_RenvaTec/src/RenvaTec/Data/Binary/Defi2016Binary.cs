/*
 * Converts between a byte layout of a 48-byte header followed by 96-byte packets and the rows of
 * the inherited `innr` table. The parse path checks the header checksum, title and format byte,
 * then sets the legends. It then decodes every packet whose checksum matches into one scaled float
 * row, with time and metric offsets from the first row that has a GPS fix. `ToCSV`, `getCsvHeader`
 * and the `data` property turn those rows back into absolute unix milliseconds and 1/128
 * arc-second coordinates. The build path is `prepareDmyBuild`, then `putDmyInnrData` once per row,
 * then `dmyBuild`, which writes the same layout from raw values and checksums it.
 */
using QuavoZa;
using TellaVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RenvaTec.Data.Binary
{
  public class Defi2016Binary : IBinary
  {
    public const string TITLE = "SportsDisplay-F";
    /// <summary>
    /// Every header and packet ends in a checksum byte: the XOR of all the bytes before it in the
    /// same block.
    /// </summary>
    private const int HEADER_SIZE = 48;
    private const int PACKET_SIZE = 96;
    /// <summary>
    /// The format byte sits at offset 16, after the title in bytes 0 to 14.
    /// </summary>
    private const int ADR_FORMATVER = 16;
    private const int LEN_TITLE = 15;
    public string title { get; private set; } = "";
    /// <summary>
    /// `parse` accepts a file only when its byte 16 equals this value, and `dmyBuild` writes this
    /// same value there, so a built file passes that check.
    /// </summary>
    public byte formatVer { get; private set; }
    public byte checkSum { get; private set; }
    /// <summary>
    /// The writer in `dmyBuild` and the reader in `parseDataBody` both get this value, so a built
    /// file reads back in the same byte order.
    /// </summary>
    private const bool isLittleEndianMotorolaFormat = false;

    //解析用変数
    #region
    public const string L_LogIndex = "logIndex";
    public const string L_AdvSpeed = "Speed(ADV)[km/h]";
    public const string L_ObdSpeed = "Speed(OBD)[km/h]";
    public const string L_AdvRpm = "RPM(ADV)[rpm]";
    public const string L_ObdRpm = "RPM(OBD)[rpm]";
    public const string L_AdvTurbo = "TURBO(ADV)[kPa]";
    public const string L_ObdTrubo = "TURBO(OBD)[kPa]";
    public const string L_AdvOilPress = "Oil(ADV)[kPa]";
    public const string L_ObdOilPress = "Oil(OBD)[kPa]";
    public const string L_AdvFPress = "Fuel(ADV)[kPa]";
    public const string L_ObdFPress = "Fuel(OBD)[kPa]";
    public const string L_AdvVacuum = "Vacuum(ADV)[kPa]";
    public const string L_ObdVacuum = "Vacuum(OBD)[kPa]";
    public const string L_AdvOilTmp = "Oil(ADV)[deg(C)]";
    public const string L_ObdOilTmp = "Oil(OBD)[deg(C)]";
    public const string L_AdvWaterTmp = "Water(ADV)[deg(C)]";
    public const string L_ObdWaterTmp = "Water(OBD)[deg(C)]";
    public const string L_AdvExTmp = "Exhaust(ADV)[deg(C)]";
    public const string L_ObdExTmp = "Exhaust(OBD)[deg(C)]";
    public const string L_AdvVolt = "Batt.(ADV)[v]";
    public const string L_ObdVolt = "Batt.(OBD)[v]";
    public const string L_AdvThrottle = "Throttle(ADV)[%]";
    public const string L_ObdThrottle = "Throttle(OBD)[%]";
    public const string L_AdvIntakeTmp = "Intake(ADV)[deg(C)]";
    public const string L_ObdIntakeTmp = "Intake(OBD)[deg(C)]";
    public const string L_AdvGear = "Gear(ADV)";
    public const string L_ObdGear = "Gear(OBD)";
    public const string L_SN = "Sensitivity(GPS)";
    public const string L_Gx = "GX(ADV)[G]";
    public const string L_Gy = "GY(ADV)[G]";
    public const string L_Gz = "GZ(ADV)[G]";
    public const string L_Roll = "Roll(ADV)[deg/s]";
    public const string L_Pitch = "Pitch(ADV)[deg/s]";
    public const string L_Yaw = "Yaw(ADV)[deg/s]";
    #endregion parse

    /// <summary>
    /// Holds the raw rows that `dmyBuild` writes; it is null until `prepareDmyBuild` runs.
    /// </summary>
    public InnerDataList dmyInnr { get; private set; }
    public void prepareDmyBuild()
    {
      dmyInnr = new InnerDataList();
      // These 41 names follow the order in which `dmyBuild` consumes a row, one value per write.
      string legends = "LogIndex,ADV_Speed,OBD_Speed,ADV_RPM,OBD_RPM,ADV_TURBO,OBD_TURBO,ADV_OilPress,OBD_OilPress,ADV_FPress,OBD_FPress,ADV_Vacuum,OBD_Vacuum,ADV_OilTmp,OBD_OilTmp,ADV_WaterTmp,OBD_WaterTmp,ADV_ExTmp,OBD_ExTmp,ADV_Volt,OBD_Volt,ADV_Throttle,OBD_Throttle,ADV_IntakeTmp,OBD_IntakeTmp,ADV_Gear,OBD_Gear,year,month,mday,msec,lat,lon,GPS_Spd,SN,GX,GY,GZ,ROLL,PITCH,YAW";
      dmyInnr.setLegends(legends);
      dmyInnr.data.Clear();
    }
    public void putDmyInnrData(string tsv)
    {
      string[] sp = tsv.TrimEnd().Split('\t');
      List<float> fary = new List<float>();
      foreach (string st in sp)
      {
        fary.Add((float)Convert.ToDouble(st));
      }
      dmyInnr.appendData(fary.ToArray() );
    }
    /// <summary>
    /// Writes the header, then one 96-byte packet per row of `dmyInnr`, then fills in every
    /// checksum byte; with no rows the result is the bare 48-byte header.
    /// </summary>
    public byte[] dmyBuild()
    {
      byte[] ans = null;
      title = Defi2016Binary.TITLE;
      using (MemoryStream mem = new MemoryStream())
      {
        using (BinaryWriterEx w = new BinaryWriterEx(mem))
        {
          w.setEndian(isLittleEndianMotorolaFormat);
          // The 15 title characters take offsets 0 to 14 and a zero byte takes offset 15, so the
          // format byte lands on `ADR_FORMATVER`.
          w.Write(title.ToArray<char>());
          w.Write((byte)0);
          w.Write(this.formatVer);
          // Zero-fills offsets 17 to 46, leaving offset 47 for the header checksum.
          for(int i = 17; i < Defi2016Binary.HEADER_SIZE - 1; i++)
            w.Write((byte)0);
          // This is a placeholder for the header checksum, which is overwritten after the stream
          // is complete.
          w.Write((byte)0);
          if(null != this.dmyInnr)
          {
            foreach (var data in this.dmyInnr.data)
            {
              // The packet field order mirrors `parseDataBody`, but the values are written raw,
              // without the parser's scaling. Each cast truncates the float; for example 123.9
              // written as a ushort gives 123.
              int n = 0;
              w.Write((uint)data[n++]);
              // These four zero bytes are the ones that `parseDataBody` skips with `Seek(4)`.
              for(int i = 0; i < 4; i++)
                w.Write((byte)0);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              // The eight single-byte fields are volts, throttle, intake temperature and gear, in
              // ADV and OBD pairs.
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              // Twelve zero bytes pad the packet to offset 64, where the date fields start.
              for (int i = 0; i < 12; i++)
                w.Write((byte)0);
              // The date is written as year, month and day, then milliseconds of the day, then
              // latitude and longitude as 32-bit values.
              w.Write((ushort)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((uint)data[n++]);
              w.Write((uint)data[n++]);
              w.Write((uint)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((byte)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              w.Write((ushort)data[n++]);
              // The checksum byte at offset 95 is filled in by the loop below.
              w.Write((byte)0);
            }
          }
          w.Flush();
          ans = mem.ToArray();
        }
      }
      // The checksums are written block by block over the finished bytes. With two rows the array
      // is 48 + 2 × 96 = 240 bytes long, and the checksums land at offsets 47, 143 and 239.
      if (null != ans)
      {
        int n = 0;
        putCheckSum(ref ans, 0, HEADER_SIZE);
        n += HEADER_SIZE;
        Platform.console("anslen:" + ans.Length.ToString());
        while(n < ans.Length)
        {
          putCheckSum(ref ans, n, PACKET_SIZE);
          n += PACKET_SIZE;
        }
      }
      return ans;
    }

    /// <summary>
    /// Only whole-file reads are supported: a nonzero `fromUnixtimeMs` throws, and `durationMs` is
    /// not used.
    /// </summary>
    public override void parse(byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
    {
      if(fromUnixtimeMs != 0)
      {
        throw new NotImplementedException("このフォーマットのfromUnixtime処理は未実装です");
      }
      //checkサム
      if(calcCheckSum(ary, 0, HEADER_SIZE) != ary[HEADER_SIZE - 1])
      {
        throw new IOException("Checksum error");
      }
      // The first 15 bytes are decoded as UTF-8 and must equal `TITLE`.
      string title = Encoding.UTF8.GetString(ary, 0, LEN_TITLE);
      if (title.CompareTo(TITLE) != 0)
      {
        throw new IOException("Title error");
      }
      if(formatVer != ary[ADR_FORMATVER])
      {
        throw new IOException("Format error");
      }
      this.title = title;
      // This builds 38 columns: time plus x and y at 0 to 2, then the values that `parseDataBody`
      // fills from index 3 in this order. A column added here needs a matching read there, or the
      // two sides shift apart.
      string legends = "progtime[ms],xMetric[m],yMetric[m]" +
        ","+ L_LogIndex +
        "," + L_AdvSpeed +
        "," + L_ObdSpeed +
        "," + L_AdvRpm +
        "," + L_ObdRpm +
        "," + L_AdvTurbo +
        "," + L_ObdTrubo +
        "," + L_AdvOilPress +
        "," + L_ObdOilPress +
        "," + L_AdvFPress +
        "," + L_ObdFPress +
        "," + L_AdvVacuum +
        "," + L_ObdVacuum +
        "," + L_AdvOilTmp +
        "," + L_ObdOilTmp +
        "," + L_AdvWaterTmp +
        "," + L_ObdWaterTmp +
        "," + L_AdvExTmp +
        "," + L_ObdExTmp +
        "," + L_AdvVolt +
        "," + L_ObdVolt +
        "," + L_AdvThrottle +
        "," + L_ObdThrottle +
        "," + L_AdvIntakeTmp +
        "," + L_ObdIntakeTmp +
        "," + L_AdvGear +
        "," + L_ObdGear +
        "," + L_GpsSpd +
        "," + L_SN +
        "," + L_Gx +
        "," + L_Gy +
        "," + L_Gz +
        "," + L_Roll +
        "," + L_Pitch +
        "," + L_Yaw;
      innr.setLegends (legends);

      // `parseDataBody` sizes each row from the legends, so they must be set before it runs.
      parseDataBody(ary);
    }
    /// <summary>
    /// Walks the packets after the header and appends one row per valid packet. The position,
    /// scaling and time and coordinate origins are all handled here.
    /// </summary>
    private void parseDataBody(byte[] ary)
    {
      bool isFirst = true;
      using (MemoryStream mem = new MemoryStream(ary))
      using (BinaryReaderEx r = new BinaryReaderEx(mem))
      {
        r.setEndian(isLittleEndianMotorolaFormat);
        r.BaseStream.Seek(HEADER_SIZE, SeekOrigin.Begin);
        while (true)
        {
          try
          {
            // A packet with a bad checksum is skipped as a whole, because the read has already
            // moved the stream past it. A trailing piece shorter than 96 bytes makes the checksum
            // indexing throw, and the catch ends the loop.
            byte[] buf = r.ReadBytes(PACKET_SIZE);
            if (calcCheckSum(buf, 0, PACKET_SIZE) != buf[PACKET_SIZE - 1])
            {
              continue;
            }
          }
          catch (Exception)
          {
            break;
          }
          // The reader steps back to the start of the checked packet so the fields can be read in
          // order.
          r.BaseStream.Seek(-PACKET_SIZE, SeekOrigin.Current);
          float[] fary = new float[innr.legends.Count];
          // Indexes 0 to 2 are left for time and metric x and y, which are filled in once the date
          // and position are known.
          int n = 3;
          UInt32 multiFlag = r.ReadUInt32();
          fary[n++] = (float)multiFlag;
          // Skips the four reserved bytes after the flag word.
          r.BaseStream.Seek(4, SeekOrigin.Current);
          UInt16 advSpeed = r.ReadUInt16();
          // Speeds are in tenths: a raw 1234 becomes 123.4.
          fary[n++] = (float)(advSpeed / 10.0);
          UInt16 obdSpeed = r.ReadUInt16();
          fary[n++] = (float)(obdSpeed / 10.0);
          UInt16 advRpm = r.ReadUInt16();
          fary[n++] = (float)(advRpm);
          UInt16 obdRpm = r.ReadUInt16();
          fary[n++] = (float)(obdRpm);
          UInt16 advTurbo = r.ReadUInt16();
          // Turbo is stored with an offset of 1000: a raw 1500 becomes 0.5, and a raw 800 becomes
          // −0.2.
          fary[n++] = (float)((advTurbo - 1000.0) / 1000.0);
          UInt16 obdTurbo = r.ReadUInt16();
          fary[n++] = (float)((obdTurbo - 1000.0) / 1000.0);
          UInt16 advOilPress = r.ReadUInt16();
          fary[n++] = (float)(advOilPress / 1000.0);
          UInt16 obdOilPress = r.ReadUInt16();
          fary[n++] = (float)(obdOilPress / 1000.0);
          UInt16 advFuelPress = r.ReadUInt16();
          fary[n++] = (float)(advFuelPress / 1000.0);
          UInt16 obdFuelPress = r.ReadUInt16();
          fary[n++] = (float)(obdFuelPress / 1000.0);
          UInt16 advVacuum = r.ReadUInt16();
          fary[n++] = (float)(advVacuum / 1000.0);
          UInt16 obdVacuum = r.ReadUInt16();
          fary[n++] = (float)(obdVacuum / 1000.0);
          UInt16 advOilTmp = r.ReadUInt16();
          // Oil and water temperatures are in twentieths, so a raw 1800 becomes 90; exhaust below
          // uses fifths.
          fary[n++] = (float)(advOilTmp / 20.0);
          UInt16 obdOilTmp = r.ReadUInt16();
          fary[n++] = (float)(obdOilTmp / 20.0);
          UInt16 advWaterTmp = r.ReadUInt16();
          fary[n++] = (float)(advWaterTmp / 20.0);
          UInt16 obdWaterTmp = r.ReadUInt16();
          fary[n++] = (float)(obdWaterTmp / 20.0);
          UInt16 advExTmp = r.ReadUInt16();
          fary[n++] = (float)(advExTmp / 5.0);
          UInt16 obdExTmp = r.ReadUInt16();
          fary[n++] = (float)(obdExTmp / 5.0);
          byte advVolt = r.ReadByte();
          fary[n++] = (float)(advVolt / 10.0);
          byte obdVolt = r.ReadByte();
          fary[n++] = (float)(obdVolt / 10.0);
          byte advThrottle = r.ReadByte();
          // Throttle is scaled from 0–255 to a percentage: 255 gives 100, and 128 gives about
          // 50.2.
          fary[n++] = (float)(advThrottle / 255.0 * 100.0);
          byte obdThrottle = r.ReadByte();
          fary[n++] = (float)(obdThrottle / 255.0 * 100.0);
          byte advIntakeTmp = r.ReadByte();
          fary[n++] = (float)(advIntakeTmp / 1.0);
          byte obdIntakeTmp = r.ReadByte();
          fary[n++] = (float)(obdIntakeTmp / 1.0);
          byte advGear = r.ReadByte();
          fary[n++] = (float)(advGear / 1.0);
          byte obdGear = r.ReadByte();
          fary[n++] = (float)(obdGear / 1.0);
          // Skips the 12 padding bytes to reach the date at packet offset 64.
          r.BaseStream.Seek(12, SeekOrigin.Current);
          UInt16 year = r.ReadUInt16();
          byte month = r.ReadByte();
          byte mday = r.ReadByte();
          UInt32 msec = r.ReadUInt32();
          // The date is built as UTC midnight plus the milliseconds of the day. A year, month or
          // day that `DateTime` rejects throws here, outside the try, so the exception leaves
          // `parse`.
          DateTime date = new DateTime(year, month, mday, 0, 0, 0, DateTimeKind.Utc);
          date = date.AddMilliseconds(msec);
          Int32 lat = r.ReadInt32();
          Int32 lon = r.ReadInt32();
          // This converts 1e-7 degrees to 1/128 arc-seconds (460800 = 128 × 3600). For example, a
          // raw 356000000 is 35.6 degrees, which gives 16404480.
          double lat128 = lat / 1.0e7 * 460800.0;
          double lon128 = lon / 1.0e7 * 460800.0;
          // Until a packet has a nonzero latitude and longitude, every row is stamped with time 0
          // and position 0, and the time origin is reset each time. The origin therefore ends up
          // at the first packet with a GPS fix.
          if(isFirst == true)
          {
            innr.orgUnixtimeMs = Util.getUnixtimeMs(date);
            fary[0] = 0;
            if (lat128 != 0 && lon128 != 0)
            {
              innr.orgLonx128 = lon128;
              innr.orgLaty128 = lat128;
              isFirst = false;
            }
            fary[1] = 0;
            fary[2] = 0;
          }
          else
          {
            fary[0] = (float)(Util.getUnixtimeMs(date) - innr.orgUnixtimeMs);
            // x and y are the distances east and north of the origin, measured along one axis
            // each, and are negated when the point lies west or south of it.
            double dx = FLSingleton.getLineLength128(innr.orgLonx128, innr.orgLaty128, lon128, innr.orgLaty128);
            double dy = FLSingleton.getLineLength128(innr.orgLonx128, innr.orgLaty128, innr.orgLonx128, lat128);
            if(lon128 < innr.orgLonx128)
            {
              dx *= -1;
            }
            if(lat128 < innr.orgLaty128)
            {
              dy *= -1;
            }
            fary[1] = (float)dx;
            fary[2] = (float)dy;
          }
          // GPS speed and the sensitivity byte follow the position; speed is in tenths.
          UInt16 gpsSpd = r.ReadUInt16();
          fary[n++] = (float)(gpsSpd / 10.0);
          byte sn = r.ReadByte();
          fary[n++] = (float)(sn / 1.0);
          UInt16 xG = r.ReadUInt16();
          // Accelerations and rates are stored with an offset of 4000 in thousandths: a raw 5000
          // gives 1.0, and a raw 3000 gives −1.0.
          fary[n++] = (float)((xG - 4000) / 1000.0);
          UInt16 yG = r.ReadUInt16();
          fary[n++] = (float)((yG - 4000) / 1000.0);
          UInt16 zG = r.ReadUInt16();
          fary[n++] = (float)((zG - 4000) / 1000.0);
          UInt16 roll = r.ReadUInt16();
          fary[n++] = (float)((roll - 4000) / 1000.0);
          UInt16 pitch = r.ReadUInt16();
          fary[n++] = (float)((pitch - 4000) / 1000.0);
          UInt16 yaw = r.ReadUInt16();
          fary[n++] = (float)((yaw - 4000) / 1000.0);
          r.BaseStream.Seek(1, SeekOrigin.Current);//チェックサム飛ばし
          innr.appendData(fary);
        }
      }
    }
    /// <summary>
    /// XORs every byte from `org` up to, but not including, the last byte of the block. For
    /// example, the bytes 0x01, 0x02, 0x04 give 0x07.
    /// </summary>
    private byte calcCheckSum(byte[] buf, int org, int count)
    {
      int endp = org + count - 1;//checkSumのぶん
      byte check = 0;
      for (int p = org; p < endp; p++)
      {
        check ^= buf[p];
      }
      return check;
    }
    /// <summary>
    /// Stores the block's checksum in its own last byte, so `calcCheckSum` over the same range
    /// later matches.
    /// </summary>
    private void putCheckSum(ref byte[] buf, int org, int count)
    {
      int endp = org + count-1;//checkSumのぶん
      buf[endp] = calcCheckSum(buf, org, count);
    }

    /// <summary>
    /// 後の処理が複雑なCSVに変換
    /// </summary>
    public string ToCSV()
    {
      string ans = "Unixtime_ms,lonx128,laty128,spd[km/h]";
      // This uses the length of the first row, so it throws when no rows were parsed.
      int n = innr.data[0].Length;
      // The origin is converted from 1/128 arc-seconds back to degrees, which
      // `convMeterToLatLonDeg` takes as its reference.
      double sttLon = innr.orgLonx128 / 128 / 3600;
      double sttLat = innr.orgLaty128 / 128 / 3600;
      for (int i = 3; i < innr.legends.Count; i++)
      {
        ans += "," + innr.legends[i];
      }
      ans += "\n";
      int gpsSpdIdx = innr.getIndex(L_GpsSpd);
      // Starting at −1000 lets the first row, at time 0, pass the spacing test.
      float prevTime = -1000;
      foreach(float[] data in innr.data)
      {
        string line = "";
        // A row is skipped unless more than 110 ms have passed since the last kept row. With times
        // 0, 50, 100 and 120, only 0 and 120 are written.
        if ((data[0] - prevTime) <= 110)
          continue;
        for(int i = 0; i < n; i++)
        {
          switch(i)
          {
            case 0:
              line = (data[i] + innr.orgUnixtimeMs).ToString();
              break;
            case 1:
              // Metric x and y are turned back into absolute coordinates in 1/128 arc-seconds,
              // rounded to whole numbers. Column 2 is consumed here, which is why the case for it
              // is empty.
              double[] ddeg = FLSingleton.convMeterToLatLonDeg(data[i], data[i + 1], sttLon, sttLat);
              line += "," + (ddeg[0]*128*3600).ToString("F0");
              line += "," + (ddeg[1] * 128 * 3600).ToString("F0");
              // GPS speed is put right after the coordinates, and it appears again later among the
              // remaining columns.
              line += "," + data[gpsSpdIdx].ToString();
              break;
            case 2:
              break;
            default:
              line += "," + data[i];
              break;
          }
        }
        prevTime = data[0];
        ans += line + "\n";
      }
      return ans;
    }

    /// <summary>
    /// Reads a .dsd file.
    /// </summary>
    public void parse(string path)
    {
      parse(File.ReadAllBytes(path));
    }

    /// <summary>
    /// The header line of ToCSV, without its line end.
    /// </summary>
    public string getCsvHeader()
    {
      // This matches the header line that `ToCSV` writes, so the two stay aligned column for
      // column.
      string ans = "Unixtime_ms,lonx128,laty128,spd[km/h]";
      for (int i = 3; i < innr.legends.Count; i++)
      {
        ans += "," + innr.legends[i];
      }
      return ans;
    }

    /// <summary>
    /// The index refers to the row layout of `innr`, which `data` keeps.
    /// </summary>
    public int getIndex(string name)
    {
      return innr.getIndex(name);
    }

    /// <summary>
    /// The rows as ToCSV turns them, column for column: 0 unix ms, 1 and 2 lon/lat in 1/128 arc-second,
    /// the rest as parsed (so getIndex finds them); no rows are dropped.
    /// </summary>
    public List<double[]> data
    {
      get
      {
        // This uses the same origin conversion as `ToCSV`, but returns doubles and keeps every
        // row.
        double sttLon = innr.orgLonx128 / 128 / 3600;
        double sttLat = innr.orgLaty128 / 128 / 3600;
        var rows = new List<double[]>();
        foreach (float[] d in innr.data)
        {
          double[] da = Array.ConvertAll(d, v => (double)v);
          da[0] = d[0] + innr.orgUnixtimeMs;
          double[] ddeg = FLSingleton.convMeterToLatLonDeg(d[1], d[2], sttLon, sttLat);
          da[1] = ddeg[0] * 128 * 3600;
          da[2] = ddeg[1] * 128 * 3600;
          rows.Add(da);
        }
        return rows;
      }
    }
  }
}
