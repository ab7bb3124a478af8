/*
 * Converts a Defi2016Binary file into CsvRmc records by rebuilding each data row as a CSV text
 * line and passing it to the CSV row parser. Rows are thinned so that kept rows have first-column
 * values more than 110 apart. Columns are reordered so that the speed column follows the first
 * three. The shared CSV plot settings are refreshed at the end even if conversion fails partway.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

using RenvaTec.Data.Binary;


namespace FensaTo.net
{
    class DsdfBinFileReader : Dp3BinFileReader
    {

        public DsdfBinFileReader()
        {
        }

        public DsdfBinFileReader(string filename)
        {
            Defi2016Binary dbin = new Defi2016Binary();
            // Parsing runs outside the try block, so a parse failure reaches the caller directly
            // instead of being logged.
            dbin.parse(filename);

            m_strFileName = filename;
            m_RmcArrayList = new ArrayList();

            try
            {

              CsvRmc.parseHeader(dbin.getCsvHeader(), m_strFileName);

              int speedColumn = dbin.getIndex("Speed(GPS)[km/h]");
              // The column count is taken from the first row, so a file with no rows throws here;
              // the exception is logged and the list stays empty.
              int columnCount = dbin.data[0].Length;
              double oldTime = -1000;

              foreach (double[] da in dbin.data){
                string csv = "";
                // oldTime starts at -1000, so a first row with a value above -890 is always kept.
                // With values 0, 100 and 200, only 0 and 200 are kept.
                if(da[0] > oldTime+110){
                  for(int i=0;i<columnCount;i++){
                    // Column 2 is written straight after column 1 and skipped in its own slot, and
                    // the speed value is also repeated in its own slot. With five columns and
                    // speed at index 4, the line is c0,c1,c2,c4,c3,c4.
                    switch(i){
                      case 2:
                        break;
                      case 0:
                        csv = da[i].ToString("F0");
                        break;
                      case 1:
                        csv += "," + da[i].ToString("F0"); // time
                        csv += "," + da[i+1].ToString("F0"); // ax
                        csv += "," + da[speedColumn].ToString(CultureInfo.InvariantCulture);
                        break;
                      default:
                        csv += "," + da[i].ToString(CultureInfo.InvariantCulture);
                        break;
                    }
                  }
                  oldTime = da[0];
                  csv += "\n";
                  CsvRmc rmc = CsvRmc.parseLine(csv);
                  m_RmcArrayList.Add(rmc);
                }
              }

            }
            catch (Exception e1)
            {
                // Any exception is only logged, so rows added before it remain in the list.
                Log.d(e1.ToString());
            }
            WorldSingleton.getInstance().refreshCsvPlotSurfaceInfo();
        }


        protected override void parseHeader()
        {
            return;
        }
    }
}
