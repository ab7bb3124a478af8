/*
 * Sends PTSI000,TSI and waits for PTSI001, storing its field 1 as the product name. A line
 * containing "PMTK182,3,1,1" also ends the wait, but leaves the name unchanged.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdQueryProductName.
	/// </summary>
	internal class LoggerCmdQueryProductName : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryProductName";
		private LoggerStatus logger_status;
		public LoggerCmdQueryProductName(LoggerStatus status)
		{
			logger_status = status;
			send = "PTSI000,TSI";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
		}
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			// The literal tick line is never taken as a reply.
			if(nmea.CompareTo("%MSG_TICK%")==0){
				return false;
			}

			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				logger_status.product_name = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[1];
				return true;
			}
			if(nmea.Contains("PMTK182,3,1,1")){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				return true;
			}
			return false;
		}
		public string getProductname(){
			return logger_status.product_name;
		}
		public override string getStatus(){
			return "機種チェック";
		}
	}
}
