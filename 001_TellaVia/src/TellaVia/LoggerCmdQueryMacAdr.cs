/*
 * Chooses its command from the product name at send time: three named models get PMTK492 and a
 * reply containing PMTK592 whose field 1 becomes the MAC address. Every other model gets
 * PMTK182,2,8, and any line then counts as the accept, with no MAC stored.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdQueryMacAdr.
	/// </summary>
	internal class LoggerCmdQueryMacAdr : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryRcdAdr";
		private LoggerStatus logger_status;
		public LoggerCmdQueryMacAdr(LoggerStatus status)
		{
			logger_status = status;
		}
		/// <summary>
		/// The product name must already be set, since it is compared here before anything is sent.
		/// </summary>
		public override string getSendCmdMsg(){
			if(logger_status.product_name.CompareTo("TSI_747PROj")==0 ||
			   logger_status.product_name.CompareTo("TSI_887")==0 ||
			   logger_status.product_name.CompareTo("QST1000X")==0 ) {
				send = "PMTK492";
				ack = "PMTK592";
				nak = "";
				info = "MAC Adr";
			}else{
				send = "PMTK182,2,8";
				ack = "PMTK182,3";
				nak = "";
				info = "MAC Adr";
			}
			if(send.Length==0){
				return "";
			}
			return getCheckSumedCmd(send);
		}

		public override bool isAck(string nmea){
			
			// Before the first getSendCmdMsg ack is still empty, so every line is accepted.
			if(ack.Length==0){
				return true;
			}
			
			if(send.CompareTo("PMTK182,2,8")==0){
				return true;
			}
			
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				try{
					logger_status.mac = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[1];
					UtilSingleton.d(TAG,"mac adr:"+logger_status.mac);
				}
				catch(Exception e){
					UtilSingleton.d(TAG,e.ToString());
				}
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return "アドレスチェック";
		}
	}
}
