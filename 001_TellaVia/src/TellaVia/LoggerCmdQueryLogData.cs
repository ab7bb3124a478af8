/*
 * Reads the log memory in 0x800-byte chunks with PMTK182,7,<hex address>,800 and hands each
 * chunk's payload to the shared status parser in order. currentReadAdr always points one chunk
 * past the last address requested. isAck checks that a reply matches that address and retries
 * after enough silent lines, and isSticky advances to the next request until rcd_adr is reached.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// ログデータを取得する。
	/// </summary>
	internal class LoggerCmdQueryLogData : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryLogData";
		private const string base_cmd ="PMTK182,7,";
		/// <summary>
		/// Parsed as hex, so each chunk is 0x800 = 2048 bytes.
		/// </summary>
		private const string packet_size = "800";
		private LoggerStatus logger_status;
		private long currentReadAdr;
		private const int RETRY_COUNT = 50;
		private int retryCount = RETRY_COUNT;
		public LoggerCmdQueryLogData(LoggerStatus status)
		{
			logger_status = status;
			updateSendCmd();
			ack = "PMTK182,8";
			nak = "";
			info = "BIN";
		}

		private void updateSendCmd(){
			// The constructor's call yields "PMTK182,7,0,800" and leaves currentReadAdr at 2048.
			send = base_cmd+Convert.ToString(currentReadAdr,16)+","+packet_size;
			currentReadAdr += Convert.ToInt64(packet_size,16);
			UtilSingleton.d(TAG,"send: "+send);
		}
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				try{
					string[] msg = LoggerCmd.getMessageBody(nmea).Split(new char[]{','});
					// A late reply for another chunk than the one asked last is not appended.
					if(Convert.ToInt64(msg[2],16) != currentReadAdr-Convert.ToInt64(packet_size,16)){
						return false;
					}
					string fmt = msg[3];
					
					logger_status.appendMtkParser(fmt);
				}
				catch(Exception e){
					UtilSingleton.d(TAG,e.ToString());
				}
				// Reached even when parsing the reply failed, so a malformed chunk is skipped
				// rather than retried.
				retryCount = RETRY_COUNT;
				return true;
			}
			
			// Lines containing "$GP" do not count toward the retry limit; other lines, tick
			// markers included, each use one of the 50 tries.
			if(!nmea.Contains("$GP")){
				retryCount--;
				UtilSingleton.d(TAG,"retry wait:"+retryCount);
				
				if(nmea.CompareTo("%MSG_TICK%")!=0 && nmea.Length>0){
					UtilSingleton.d(TAG,"retry check:"+nmea);
				}
				if(retryCount <=0){
					// Steps back one chunk so the next isSticky rebuilds the same request: after
					// asking for 0x800 (currentReadAdr 0x1000) it resets to 0x800, and isSticky
					// sends "PMTK182,7,800,800" again.
					currentReadAdr -= Convert.ToInt64(packet_size,16);
					UtilSingleton.d(TAG,"retry adr: "+currentReadAdr);
					retryCount = RETRY_COUNT;
					return true;
				}
			}
			return false;
		}
		public override bool isSticky(){
			// Stops once the next address reaches rcd_adr; otherwise it builds the next request
			// and stays current.
			if(currentReadAdr >= logger_status.rcd_adr){
				return false;
			}
			updateSendCmd();
			return true;
		}
		public override int getProgress(){
			// With rcd_adr 12288 and currentReadAdr 4096 this gives 33; the cap covers the last
			// chunk running past the end.
			int ret = (int)(100f*currentReadAdr/logger_status.rcd_adr);
			if(ret>100){
				ret= 100;
			}
			return ret;
		}
		public override string getStatus(){
			return "ログ取得("+currentReadAdr+"/"+logger_status.rcd_adr+")";
		}
		public long getCurrentPos(){
			return currentReadAdr;
		}
		public long getLogSize(){
			return logger_status.rcd_adr;
		}
	}
}
