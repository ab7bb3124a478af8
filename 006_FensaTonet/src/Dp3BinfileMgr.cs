/*
 * Holds one reader per loaded log file and picks the reader class from the file extension. Add
 * first checks that the file can be opened for reading. It then builds the matching reader, which
 * parses the whole file in its constructor, and appends it. Split hands every stored reader, in
 * index order, to a splitter's visit method.
 */
using System;
using System.Collections;
using System.IO;

using System.Windows.Forms;

namespace FensaTo.net
{
    class Dp3BinfileMgr : ArrayList
    {
        public const int ST_NOFILE = -1;
        public Dp3BinfileMgr()
        {
        }

        // 戻り値：index
        public int Add(String filename)
        {
            FileStream fs;
            try
            {
                // The file is opened only to prove it exists and is readable; it is closed
                // straight away, and each reader reopens it by name.
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e1)
            {
                e1.ToString();
                // Returns -1 when the file cannot be opened.
                return ST_NOFILE;
            }

            try
            {
                fs.Close();
            }
            catch (Exception e1)
            {
                e1.ToString();
            }

            Dp3BinFileReader br;
            // Stays -1 for an unrecognised extension, which is the same value as ST_NOFILE, so a
            // caller cannot tell the two cases apart.
            int index = -1;

            try
            {
                // The extension is lower-cased, so .MIVALIA and .mivalia pick the same reader.
                String exten = Path.GetExtension(filename);
                exten = exten.ToLower();
                if(exten == ".mivalia"){
                    br = new Dp3BinFileReader(filename);
                    // br is typed as a reader, not a string, so this call resolves to the
                    // inherited ArrayList.Add(object) and returns the new element's index rather
                    // than recursing.
                    index = this.Add(br);
                }
                if (exten==".dp3x")
                {
                    br = new Dp3xBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".dbn")
                {
                    br = new DbnBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".vbo")
                {
                    br = new VboBinFileReader(filename);
                    index = this.Add(br);
                }
                // Both .bin and .binx go to DigBinFileReader, just as .dp3x and .dpd both go to
                // Dp3xBinFileReader.
                if (exten == ".bin")
                {
                    br = new DigBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".binx")
                {
                    br = new DigBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".dpd")
                {
                    br = new Dp3xBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".csv")
                {
                    br = new CsvFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".dsd")
                {
                    br = new DsdfBinFileReader(filename);
                    index = this.Add(br);
                }
                if (exten == ".pos")
                {
                    br = new PosBinFileReader(filename);
                    index = this.Add(br);
                }
            }
            catch (Exception e1)
            {
                // A reader whose constructor throws is never added; the user sees a message box
                // and the method returns -1.
                MessageBox.Show("データ解析中にエラーを検出しました。:" + e1.ToString());
            }

            return index;
        }

        public void Split(Dp3LogfileDataSplitter splitter)
        {
            // The cast requires every element to be a Dp3BinFileReader; anything else added
            // through the base ArrayList.Add would make it throw.
            for (int i = 0; i < this.Count; i++)
            {
                splitter.visit((Dp3BinFileReader)this[i]);
            }
        }

    }
}
