/*
 * Reads a binary log made of a 256-byte header followed by records, giving each record a Dp3Rmc
 * kept in m_RmcArrayList; buildHeader writes a matching header. The file-name constructor opens
 * the file, runs the virtual parseHeader and closes the reader, so all reading happens during
 * construction, and a subclass can override parseHeader for another layout. The header branches on
 * firmware version: from 0x0100 it holds a MAC address and 15 date/offset pairs, below that start
 * and end positions and a stop date. Each record gets the date of the latest offset not past its
 * start.
 */
using System;
using System.IO;
using System.Collections;

namespace FensaTo.net
{
	/// <summary>
	/// Dp3BinFileReader の概要の説明です。
	/// </summary>
	public class Dp3BinFileReader
	{
		///<summary>高度付きRMCを記録するファームウェアバージョン番号。</summary>
		public const int HEIGHT_ENABLE_FARMVER = 0x1100;

		///<summary>最大配列数。</summary>
		private const int N = 5;

		///<summary>ファイル名。</summary>
		protected System.String m_strFileName = null;

		///<summary>バイナリファイル。</summary>
		protected System.IO.FileStream m_fs = null;
		///<summary>バイナリリーダ。</summary>
		protected System.IO.BinaryReader m_br = null;

		///<summary>RMCのArrayList。</summary>
		public System.Collections.ArrayList m_RmcArrayList = null;

		///<summary>ファームウェアバージョン。</summary>
		protected uint m_ulFarmVer;
		///<summary>ファームウェアID。</summary>
		protected uint m_ulFarmId;
		///<summary>RMC記録開始アドレス。</summary>
		protected uint m_ulRecStartAdr;
		///<summary>RMC記録終了アドレス。</summary>
		protected uint m_ulRecEndAdr;
		///<summary>作成年月日。</summary>
		protected char [] m_ucCreateDay = new char[8];
		///<summary>初回計測年月日。</summary>
		protected char [] m_uc1StDay = new char[8];
		///<summary>MACアドレス（FARMVER=0x0100以上、H/W Type 11 Only）。</summary>
		protected char [] m_ucMacAddress = new char[12];
		/// <summary>日付データ</summary>
		protected ArrayList m_aiYYYYMMDD = new ArrayList();
		/// <summary>日付データの書き込み位置</summary>
		protected ArrayList m_aiYYYYMMDDOfs = new ArrayList();
		///<summary>RMC記録開始アドレス。</summary>
		protected uint m_ulStartAdr;
		///<summary>RMC記録終了アドレス。</summary>
		protected uint m_ulEndAdr;
		///<summary>記録開始時車両位置。</summary>
		protected uint m_ulStartLongtitude128;
		///<summary>記録開始時車両位置。</summary>
		protected uint m_ulStartLatitude128;
		///<summary>記録終了時車両位置。</summary>
		protected uint m_ulEndLongtitude128;
		///<summary>記録終了時車両位置。</summary>
		protected uint m_ulEndLatitude128;
		///<summary>停止年月日（FARMVER<0x0100）。</summary>
		protected char [] m_ucStopDay = new char[8];

		/// <summary>
		/// FARMVER＜0x0100用コンストラクタ。
		/// </summary>
		public Dp3BinFileReader()
		{}
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="filename">ファイル名。</param>
		public Dp3BinFileReader(System.String filename)
		{
			m_strFileName = filename;
			try{
				// Opened read-only; an exception from opening or parsing is rethrown as a new
				// Exception with a fixed message, and the original is not attached.
				m_fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				m_br = new System.IO.BinaryReader(m_fs);
				m_RmcArrayList = new System.Collections.ArrayList();
				parseHeader();
			}catch(System.Exception e){
				e.ToString();
				throw new System.Exception("BinaryReaderの作成に失敗しました。");
			}finally{
				// parseHeader reads the whole file, so it is released here.
				if(m_br != null){
					// Closing the BinaryReader also closes m_fs beneath it.
					m_br.Close();
				}
			}
		}

		/// <summary>
		/// デストラクタ。
		/// </summary>
		~Dp3BinFileReader()
		{
			try{
				// m_br is null after the parameterless constructor; that and any other exception
				// is caught and ignored.
				m_br.Close();
			}catch(System.Exception e){
				e.ToString();
			}
		}

		/// <summary>
		/// ヘッダを書き込むビルド。
		/// </summary>
		/// <param name="bw">BinaryWriter。</param>
		public void buildHeader(System.IO.BinaryWriter bw, int ArrayNum, uint yyyymmdd){
			// Mirrors the parseHeader layout; cnt counts the bytes written, so the padding loops
			// stop at 128 and, below version 0x0100, at 256.
			try{
				int cnt = 0, index;

				//--------------------------------
				//			基本情報				
				//--------------------------------
				//ファームウェアのバージョン　FARMVER=0x01 00以上
				bw.Write(m_ulFarmVer);
				cnt += 4;
				//ファームウェアのID
				bw.Write(m_ulFarmId);
				cnt += 4;
				//RMC記録開始アドレス
				bw.Write(m_ulRecStartAdr);
				cnt += 4;
				//RMC記録終了アドレス
				bw.Write(m_ulRecEndAdr);
				cnt += 4;
				//作成年月日
				for (index=0; index<8; index++){
					// Both date fields are written as eight '0' characters each, not from
					// m_ucCreateDay or m_uc1StDay.
					bw.Write('0');
				}
				cnt += 8;
				//初回計測年月日
				for (index=0; index<8; index++){
					bw.Write('0');
				}
				cnt += 8;
				if(m_ulFarmVer >= 0x0100){
					//MACアドレス
					for (index=0; index<12; index++){
						bw.Write(m_ucMacAddress[index]);
						cnt++;
					}
				}
				// Pads to byte 128: cnt is 44 after the MAC block, leaving 84 zero bytes, or 32
				// without it, leaving 96.
				for (index=cnt; index<128; index++){
					bw.Write('\0');
					cnt++;
				}
				//RMC記録開始アドレス
				bw.Write(m_ulStartAdr);
				cnt += 4;
				//RMC記録終了アドレス
				bw.Write((uint)(0x0100+16*ArrayNum));
				cnt += 4;
				// Only one date entry is written, pointing at offset 0x0100 where the first record
				// starts; the 14 zero pairs after it are dropped by parseHeader, which keeps only
				// dates above 0. Each value is 4 bytes, so the header ends at 128 + 8 + 15 × 8 =
				// 256.
				if(m_ulFarmVer >= 0x0100){
					{
						//日付
						bw.Write(yyyymmdd);
						cnt+=4;
						bw.Write(0x0100);
						cnt+=4;
					}
					
					for(int i=1;i<15;i++){
						//日付
						bw.Write(0);
						cnt+=4;
						bw.Write(0);
						cnt+=4;
					}
				}else{
					//記録開始時車両位置
					bw.Write(m_ulStartLongtitude128);
					cnt += 4;
					bw.Write(m_ulStartLatitude128);
					cnt += 4;
					//記録終了時車両位置
					bw.Write(m_ulEndLongtitude128);
					cnt += 4;
					bw.Write(m_ulEndLatitude128);
					cnt += 4;
					//停止年月日
					for (index=0; index<8; index++){
						bw.Write('0');
					}
					cnt += 8;
					//予備
					for (index=cnt; index<256; index++){
						bw.Write('\0');
						cnt++;
					}
				}
			}catch(System.Exception e){
				e.ToString();
				throw new System.Exception("ヘッダ解釈中に例外が発生しました。");
			}
		}

		/// <summary>
		/// ヘッダを解釈するビルド。
		/// </summary>
		protected virtual void parseHeader(){
			// Expects m_br at the file start; any failure in the header part is rethrown as a new
			// Exception with a fixed message.
			try{
				int cnt = 0, index;
				uint adrS;

				//--------------------------------
				//			基本情報				
				//--------------------------------
				//ファームウェアのバージョン　FARMVER=0x01 00以上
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
				if(m_ulFarmVer >= 0x0100){
					//MACアドレス
					for (index=0; index<12; index++){
						m_ucMacAddress[index] = (char)m_br.ReadByte();
						cnt++;
					}
				}
				// Skips the rest of the 128-byte block: 84 bytes with the MAC, 96 without.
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
				if(m_ulFarmVer >= 0x0100){
					// All 15 pairs are read, 120 bytes, so the header totals 256; pairs with date
					// 0 are dropped, keeping both lists the same length and in file order.
					for(index=0;index<15;index++){
						uint tmp = m_br.ReadUInt32();
						cnt+=4;
						uint tmp2 = m_br.ReadUInt32();
						cnt+=4;
						if(tmp>0){
							m_aiYYYYMMDD.Add(tmp);
							m_aiYYYYMMDDOfs.Add(tmp2);
						}
					}
				}else{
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
				}

				//--------------------------------
				//		ハイトRMC解釈回路				
				//--------------------------------
				bool heightFlag = false;
				
				// Height is enabled only for exactly 0x1100; any other version, higher ones
				// included, reads records without it.
				if(m_ulFarmVer == HEIGHT_ENABLE_FARMVER){
					heightFlag = true;
				}
				//--------------------------------
				//			RMC解釈回路				
				//--------------------------------
				while(true){
					// The first exception from a record read ends the loop without rethrowing, and
					// records added before it are kept.
					try{
						adrS = (uint)m_br.BaseStream.Position;
						Dp3Rmc rmc = new Dp3Rmc(m_br, heightFlag);

						uint bestYYYYMMDD = 0;
						// Takes the date of the last entry whose offset is at or before the record
						// start adrS, stopping at the first larger offset, so offsets are treated
						// as ascending. E.g. offsets 0x100 and 0x400: a record at 0x300 gets the
						// first date, one at 0x400 the second. With no entries, as below version
						// 0x0100, or a record before every offset, the date is 0.
						for(int i=0;i<m_aiYYYYMMDD.Count;i++){
							uint ofs = (uint)(m_aiYYYYMMDDOfs[i]);
							if(ofs>adrS)
								break;
							bestYYYYMMDD = (uint)(m_aiYYYYMMDD[i]);
						}
						rmc.setYYYYMMDD(bestYYYYMMDD);

						m_RmcArrayList.Add(rmc);
					}catch(System.Exception e){
						e.ToString();
						break;
					}
				}

			}catch(System.Exception e){
				e.ToString();
				throw new System.Exception("ヘッダ解釈中に例外が発生しました。");
			}
		}

		//--------------------------------
		//				時刻関係				
		//--------------------------------
		/// <summary>
		/// HHMMSSs表記を秒表記に変更します。
		/// </summary>
		/// <param name="hms">HHMMSSs表記での時刻</param>
		/// <returns>値が100倍された秒表現での時刻。</returns>
		private double getHHMMSSsToSec(double hms){
			//秒単位になおす。--s
			double hour		= (System.Int32)(hms/10000);
			double min		= (System.Int32)(hms/100) - hour*100;
			double sec		= hms - hour*10000 - min*100;
			// For 123045.5 the parts give 45045.5 s; adding 2 then dropping the remainder mod 5
			// rounds hundredths to the nearest multiple of 5, so a product truncated to 4504549
			// still ends at 4504550.
			long sec100	= (long)((sec + min*60 + hour*3600)*100) + 2;
			sec100			= sec100 - sec100%5;
			return ((double)sec100/100);
		}

		/// <summary>
		/// 秒表記の時刻をHHMMSSs表記に直します。
		/// </summary>
		/// <param name="sec">秒表記での時刻。</param>
		/// <returns>hhmmss形式で100倍に直した時刻。</returns>
		private double getSecToHHMMSSs(double sec){
			// For 45045.5 s: hh 12, mm 30, ss 45.5, giving 12304550 hundredths; adding 5 and
			// clearing the last digit rounds to the nearest tenth, returning 123045.5.
			double hh = (System.Int32)(sec / 3600);
			double mm = (System.Int32)((sec- 3600*hh)/ 60);
			double ss = sec - hh * 3600 - mm * 60;
			long ss100= (long)((hh * 10000 + mm * 100 + ss) * 100 + 5);
			ss100 = ss100 - ss100%10;
			return (ss100)/100.0;
		}

		//--------------------------------
		//					スプライン関係				
		//--------------------------------
		/// <summary>
		/// 3次スプライン補間用の表を作成します。
		/// </summary>
		/// <param name="z">疑似２次微分係数。</param>
		private void maketable(
			double [] x, double [] y, double [] z)
		{
			// Builds natural-spline coefficients for exactly N = 5 points, whose x must be
			// strictly increasing so no h is zero. h and b are aliases of the local arrays d and
			// u.
			int i;
			double t;
			double [] h,b;
			double [] d = new double [N];
			h = d;
			double [] u = new double [N];
			b = u;

			z[0]   = 0.0;
			z[N-1] = 0.0;
			for (i=0; i<N-1; i++) {
				h[i]   = x[i+1] - x[i];
				b[i+1] = (y[i+1] - y[i]) / h[i];
			}
			// b first holds interval slopes; in each step the slope difference for z is read
			// before b[i+1] is overwritten with the elimination's diagonal, so the order of these
			// two assignments matters.
			z[1] = b[2] - b[1] - h[0] * z[0];
			b[1] = 2 * (x[2] - x[0]);
			for (i=1; i<N-2; i++) {
				t = h[i] / b[i];
				z[i+1] = b[i+2] - b[i+1] - z[i] * t;
				b[i+1] = 2 * (x[i+2] - x[i]) - h[i] * t;
			}
			z[N-2] = z[N-2] - h[N-2] * z[N-1];
			for (i=N-2; i>0; i--) {
				z[i] = (z[i] - h[i] * z[i+1]) / b[i];
			}

			return;
		}
		/// <summary>
		/// 3次スプライン補間値を求めます。
		/// </summary>
		private double spline(double t,
			double [] x, double [] y, double [] z)
		{
			// Binary search gives the first index with x >= t, then steps back one so x[m]..x[m+1]
			// is the interval used. For x = 0..4 and t = 2.5, m ends at 3 and becomes 2; t below
			// x[0] uses the first interval and t above x[4] the last.
			int m,b,n;
			double h;
			m = 0;
			b = N-1;
			while (m < b) {
				n = (m + b)/2;
				if (x[n] < t) {
					m = n+1;
				} else {
					b = n;
				}
			}

			if (m>0) {
				m -= 1;
			}

			h = x[m+1] - x[m];
			t = t - x[m];
			// Horner form of the cubic in the offset from x[m]: offset 0 returns y[m] and offset h
			// returns y[m+1].
			return 	(((z[m+1] - z[m]) * t / h + z[m] * 3) * t
				+ ((y[m+1] - y[m]) / h - (z[m] * 2 + z[m+1]) * h)) * t + y[m];
		}

		//--------------------------------
		//			エクセスメソッド				
		//--------------------------------
		/// <summary>
		/// ファイル名を返す。
		/// </summary>
		/// <returns>ファイル名。</returns>
		public System.String getFileName(){
			return m_strFileName;
		}

		/// <summary>
		/// getFarmVer。
		/// </summary>
		/// <returns>ファームウェアのバージョン番号。</returns>
		public uint getFarmVer(){
			return m_ulFarmVer;
		}

		/// <summary>
		/// getFarmId。
		/// </summary>
		/// <returns>ファームウェアの種類ID。</returns>
		public uint getFarmId(){
			return m_ulFarmId;
		}

		/// <summary>
		/// getRecStartAdr。
		/// </summary>
		/// <returns>RMC記録開始アドレス。</returns>
		public uint getRecStartAdr(){
			return m_ulRecStartAdr;
		}

		/// <summary>
		/// getRecEndAdr。
		/// </summary>
		/// <returns>RMC記録終了アドレス。</returns>
		public uint getRecEndAdr(){
			return m_ulRecEndAdr;
		}

		/// <summary>
		/// getCreateDay。
		/// </summary>
		/// <returns>作成年月日。</returns>
		public System.String getCreateDay(){
			return (new string(m_ucCreateDay));
		}
		
		/// <summary>
		/// get1StDay。
		/// </summary>
		/// <returns>初回計測年月日。</returns>
		public System.String get1StDay(){
			return (new string(m_uc1StDay));
		}

		/// <summary>
		/// getMacAddress。
		/// </summary>
		/// <returns>MACアドレス（FARMVER>=0x0100、H/W Type 11 Only）。</returns>
		public System.String getMacAddress(){
			// Stays twelve '\0' characters when a version below 0x0100 is parsed here, since the
			// MAC block is then skipped; DpdBinFileReader never fills it.
			return (new string(m_ucMacAddress));
		}

		/// <summary>
		/// getStartAdr。
		/// </summary>
		/// <returns>RMC記録開始アドレス。</returns>
		public uint getStartAdr(){
			return m_ulStartAdr;
		}

		/// <summary>
		/// getEndAdr。
		/// </summary>
		/// <returns>RMC記録終了アドレス。</returns>
		public uint getEndAdr(){
			// Value read from the file; buildHeader writes a computed end address instead of this
			// one.
			return m_ulEndAdr;
		}

		/// <summary>
		/// getStartLongtitude128。
		/// </summary>
		/// <returns>記録開始時車両位置。</returns>
		public uint getStartLongtitude128(){
			return m_ulStartLongtitude128;
		}

		/// <summary>
		/// getStartLatitude128。
		/// </summary>
		/// <returns>記録開始時車両位置。</returns>
		public uint getStartLatitude128(){
			return m_ulStartLatitude128;
		}

		/// <summary>
		/// getEndLongtitude128。
		/// </summary>
		/// <returns>記録終了時車両位置。</returns>
		public uint getEndLongtitude128(){
			return m_ulEndLongtitude128;
		}

		/// <summary>
		/// getEndLatitude128。
		/// </summary>
		/// <returns>記録終了時車両位置。</returns>
		public uint getEndLatitude128(){
			return m_ulEndLatitude128;
		}

		/// <summary>
		/// getStopDay。
		/// </summary>
		/// <returns>停止年月日（FARMVER<0x0100）。</returns>
		public System.String getStopDay(){
			return (new string(m_ucStopDay));
		}
	}
}
