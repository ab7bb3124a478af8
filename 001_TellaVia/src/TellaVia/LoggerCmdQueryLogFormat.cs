/*
 * Sends PMTK182,2,2 and, on a PMTK182,3 reply, passes field 3 to initMtkParser on the shared
 * status. Parse errors are logged and the reply still counts as accepted.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdQueryLogFormat.
	/// </summary>
	internal class LoggerCmdQueryLogFormat : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryLogFormat";
		private LoggerStatus logger_status;
		public LoggerCmdQueryLogFormat(LoggerStatus status)
		{
			logger_status = status;
			send = "PMTK182,2,2";
			ack = "PMTK182,3";
			nak = "";
			info = "Log fmt";
		}
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				try{
					string fmt = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[3];
					logger_status.initMtkParser(fmt);
					UtilSingleton.d(TAG,"fmt:"+fmt);
				}
				catch(Exception e){
					UtilSingleton.d(TAG,e.ToString());
				}
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return "形式チェック";
		}
	}
}
