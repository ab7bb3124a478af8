/*
 * Sends PMTK182,2,8 and stores the hex value in field 3 of the PMTK182,3 reply as rcd_adr, the log
 * end address that limits the log download.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// DALROTROロガーのログ領域末尾を取得する
	/// </summary>
	internal class LoggerCmdQueryRcdAdr : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryRcdAdr";
		private LoggerStatus logger_status;
		public LoggerCmdQueryRcdAdr(LoggerStatus status)
		{
			logger_status = status;
			send = "PMTK182,2,8";
			ack = "PMTK182,3";
			nak = "";
			info = "RCD Adr";
		}
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				try{
					string adr_s = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[3];
					// For a body "PMTK182,3,8,1A00" field 3 is "1A00", so rcd_adr becomes 6656; on
					// a parse error rcd_adr keeps its prior value.
					logger_status.rcd_adr = Convert.ToInt64(adr_s,16);
					UtilSingleton.d(TAG,"adr:"+logger_status.rcd_adr);
				}
				catch(Exception e){
					UtilSingleton.d(TAG,e.ToString());
				}
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return "記録サイズチェック";
		}
	}
}
