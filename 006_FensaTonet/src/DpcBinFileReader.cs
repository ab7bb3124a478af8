/*
 * Reads a binary log into DpcBinRmc records. The constructor opens the file with a BinaryReader
 * and calls parseHeader, which reads the whole body. The reader is closed afterwards whether
 * parsing succeeds or not. Files whose first eight bytes are not all zero yield an empty list.
 */
using System;
using System.Collections;
using System.IO;


namespace FensaTo.net
{
    class DpcBinFileReader : Dp3BinFileReader
    {

        public DpcBinFileReader()
        {
        }

        public DpcBinFileReader(string filename)
        {
            m_strFileName = filename;
            try
            {
                m_fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                m_br = new BinaryReader(m_fs);
                m_RmcArrayList = new ArrayList();

                // parseHeader reads the entire file here, so m_br is finished with once it
                // returns, and the finally block can close it.
                parseHeader();
            }
            catch (Exception e1)
            {
                e1.ToString();
                throw new Exception("BinaryReaderの作成に失敗しました。");
            }
            finally
            {
                if (m_br != null)
                {
                    m_br.Close();
                }
            }
        }

        protected override void parseHeader()
        {
            try
            {
                int readOffsetLength = 0;
                m_ulFarmVer = m_br.ReadUInt32();
                readOffsetLength += 4;

                m_ulFarmId = m_br.ReadUInt32();
                readOffsetLength += 4;
                // Only a header with both words equal to zero is parsed further; any other header,
                // or a file shorter than eight bytes, leaves the list empty and raises no error.
                if (m_ulFarmVer != 0 || m_ulFarmId != 0)
                {
                    return;
                }
            }
            catch (Exception e1)
            {
                e1.ToString();
                return;
            }


            DpcBinRmc prevDpcBinRmc = null;
            // CanRead stays true while the stream is open, so the loop ends only when building a
            // record throws, for example at the end of the data.
            while(m_br.BaseStream.CanRead){
                try
                {
                    DpcBinRmc dpcrmc = new DpcBinRmc(m_br, prevDpcBinRmc);
                    if (dpcrmc.isOrigin())
                    {
                        // An empty DpcBinRmc is put in front of each origin record as a marker, so
                        // the list holds one extra element for every origin.
                        m_RmcArrayList.Add(new DpcBinRmc());
                    }
                    m_RmcArrayList.Add(dpcrmc);
                    prevDpcBinRmc = dpcrmc;
                }
                catch (Exception e1)
                {
                    e1.ToString();
                    break;
                }
            }


        }
    }
}
