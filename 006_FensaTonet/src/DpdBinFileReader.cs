/*
 * Reader for a variant whose header always has the older layout, with no MAC block and with
 * start/end positions and a stop date, padded to 256 bytes whatever the version. Records come in
 * 256-byte blocks: the record at block offset 0 is a full Dp3Rmc, the one at offset 16 is read and
 * discarded, and each other one is a DpdRmc built from the previous kept record.
 */
using System;
using System.IO;

namespace FensaTo.net
{
	/// <summary>
	/// DpdBinFileReader の概要の説明です。
	/// </summary>
	internal class DpdBinFileReader : Dp3BinFileReader
	{
		public DpdBinFileReader()
		{}

		/// <summary>
		/// Repeats the base open, parse, close sequence itself; it chains to the parameterless base
		/// constructor, so this class's parseHeader is what runs.
		/// </summary>
		public DpdBinFileReader(System.String filename)
		{
			m_strFileName = filename;
			try{
				m_fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				m_br = new System.IO.BinaryReader(m_fs);
				m_RmcArrayList = new System.Collections.ArrayList();
				parseHeader();
			}catch(System.Exception e){
				e.ToString();
				throw new System.Exception("BinaryReaderの作成に失敗しました。");
			}finally{
				if(m_br != null){
					m_br.Close();
				}
			}
		}

		/// <summary>
		/// ヘッダを解釈するビルド。
		/// </summary>
		protected override void parseHeader(){
			try{
				int cnt = 0, index;

				//--------------------------------
				//			基本情報				
				//--------------------------------
				//ファームウェアのバージョン
				m_ulFarmVer = m_br.ReadUInt32();
				cnt += 4;
				//ファームウェアのID
				m_ulFarmId = m_br.ReadUInt32();
				cnt += 4;
				//RMC記録開始アドレス
				m_ulRecStartAdr = m_br.ReadUInt32();
				cnt += 4;
				//RMC記録終了アドレス
				m_ulRecEndAdr = m_br.ReadUInt32();
				cnt += 4;
				//作成年月日
				for (index=0; index<8; index++){
					m_ucCreateDay[index] = (char)m_br.ReadByte();
				}
				cnt += 8;
				//初回計測年月日
				for (index=0; index<8; index++){
					m_uc1StDay[index] = (char)m_br.ReadByte();
				}
				cnt += 8;
				//予備
				for (index=cnt; index<128; index++){
					m_br.ReadByte();
					cnt++;
				}

				//RMC記録開始アドレス
				m_ulStartAdr = m_br.ReadUInt32();
				cnt += 4;
				//RMC記録終了アドレス
				m_ulEndAdr = m_br.ReadUInt32();
				cnt += 4;
				//記録開始時車両位置
				m_ulStartLongtitude128 = m_br.ReadUInt32();
				cnt += 4;
				m_ulStartLatitude128 = m_br.ReadUInt32();
				cnt += 4;

				//記録終了時車両位置
				m_ulEndLongtitude128 = m_br.ReadUInt32();
				cnt += 4;
				m_ulEndLatitude128 = m_br.ReadUInt32();
				cnt += 4;
				//停止年月日
				for (index=0; index<8; index++){
					m_ucStopDay[index] = (char)m_br.ReadByte();
				}
				cnt += 8;
				//予備
				for (index=cnt; index<256; index++){
					m_br.ReadByte();
					cnt++;
				}

				//--------------------------------
				//			RMC解釈回路				
				//--------------------------------
				Dp3Rmc rmc = null;
				Dp3Rmc last1stTimeRmc = null;

				try{
					while(true){
						// Only the position modulo 256 selects the record kind; with the 256-byte
						// header, the first record lands at a block start.
						if(m_br.BaseStream.Position %256 == 0){
							WorldSingleton.debug_error("0:" + m_br.BaseStream.Position.ToString());
							last1stTimeRmc = new Dp3Rmc(m_br);
							m_RmcArrayList.Add(last1stTimeRmc);
							rmc = last1stTimeRmc;
							WorldSingleton.debug_error(last1stTimeRmc.ToString());
						}else if(m_br.BaseStream.Position %256 == 16){
							// 読み込むだけで一覧には加えない
							new DpdRmc(m_br, rmc);
						}else{
							// Each DpdRmc receives the last kept record, starting with the block's
							// leading Dp3Rmc; the one at offset 16 receives it too but does not
							// become the new rmc.
							rmc = new DpdRmc(m_br, rmc);
							m_RmcArrayList.Add(rmc);
						}
					}
				}catch(System.Exception e){
					// The first failing read ends the loop without rethrowing, keeping records
					// already added.
					e.ToString();
				}
			}catch(System.Exception e){
				e.ToString();
				throw new System.Exception("ヘッダ解釈中に例外が発生しました。");
			}
		}
	}
}
