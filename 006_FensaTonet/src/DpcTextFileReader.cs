/*
 * Turns a text file into DpcRmc records, one per line, in the constructor. The lines carry no
 * usable time, so each record is given a synthetic time that grows by 20 per line.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;


namespace FensaTo.net
{
    class DpcTextFileReader : Dp3BinFileReader
    {
        StreamReader m_sr = null;

        public DpcTextFileReader()
        {
        }

        public DpcTextFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_sr = new System.IO.StreamReader(filename);
                m_RmcArrayList = new ArrayList();

                parseHeader();
            }
            catch (Exception e1)
            {
                e1.ToString();
                throw new Exception("BinaryReaderの作成に失敗しました。");
            }
        }

        protected override void parseHeader()
        {
            try
            {
                uint timecnt = 0;
                while (!m_sr.EndOfStream)
                {
                    string strBuff = m_sr.ReadLine();
                    DpcRmc dpcrmc = new DpcRmc(strBuff); 
                    // Line one gets time 0, line two gets 20 and line three gets 40, whatever the
                    // line contains.
                    dpcrmc.setTime(timecnt);
                    m_RmcArrayList.Add(dpcrmc);
                    timecnt += 20;
                }
            }
            catch (Exception e1)
            {
                e1.ToString();
                // This exception is caught again in the constructor and replaced there, so only
                // the constructor's message reaches the caller.
                throw new Exception("ヘッダ解釈中に例外が発生しました。");
            }
            finally
            {
                // The StreamReader is closed here on success and on failure, so parseHeader can be
                // called only once per instance.
                m_sr.Close();
            }
        }

    }
}
