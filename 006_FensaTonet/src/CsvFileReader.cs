/*
 * Loads a CSV log into the inherited RMC list: the first line goes to CsvRmc.parseHeader with the
 * file name, and each later line goes to CsvRmc.parseLine. Read errors are passed to Log.d, and
 * any records read before the error stay in the list.
 */
using System;
using System.IO;

namespace FensaTo.net
{
	/// <summary>
	/// CsvFileReader の概要の説明です。
	/// </summary>
	internal class CsvFileReader : Dp3BinFileReader
	{
		/// コンストラクタ。
		public CsvFileReader(System.String filename)
		{
			m_strFileName = filename;
			System.IO.StreamReader sr = null;
			try{
				sr = new System.IO.StreamReader(m_strFileName);
				System.String s = "";
				m_RmcArrayList = new System.Collections.ArrayList();

				while(!sr.EndOfStream){
					System.String line = sr.ReadLine();
					// s stays empty until a non-empty line is seen, so an empty first line is
					// followed by another header line.
					if(s.Length == 0){
						s = line;
						CsvRmc.parseHeader(s, m_strFileName);
					}else{
						CsvRmc rmc = CsvRmc.parseLine(line);
						m_RmcArrayList.Add(rmc);
					}
				}

			}catch(System.Exception e){
				Log.d(e.ToString());
			}

			if(sr!=null){
				try{
					sr.Close();
					sr = null;
				}catch(System.Exception){}
			}

			// Runs even after a failed read.
			WorldSingleton.getInstance().refreshCsvPlotSurfaceInfo();
}
	}
}
