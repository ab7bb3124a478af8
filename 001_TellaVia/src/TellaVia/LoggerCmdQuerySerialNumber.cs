/*
 * When the product name contains "770", sends PTSI770,2,6000, stores field 3 of the reply as
 * terminal_id and its XOR checksum string as check_digit. Otherwise it sends the product query and
 * accepts its reply without storing anything.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// 通信カードシリアルNoを切り出す（GL-770のみ）
	/// </summary>
	internal class LoggerCmdQuerySerialNumber : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryProductName";
		private LoggerStatus logger_status;
		private bool isQuery;
		public LoggerCmdQuerySerialNumber(LoggerStatus status)
		{
			logger_status = status;
		}
		public override string getSendCmdMsg(){
			// isQuery is never reset, so once set the serial query is used on every later send.
			if(logger_status.product_name.Contains("770")) {
				isQuery = true;
			}
			if(isQuery){
				send = "PTSI770,2,6000";
				ack = "PTSI770";
				nak = "";
				info = "Serial Code";
			}else{
				send = "PTSI000,TSI";
				ack = "PTSI001";
				nak = "";
				info = "Product Model";
				
			}
			if(send.Length==0){
				return "";
			}
			return getCheckSumedCmd(send);
		}

		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				if(!isQuery){
					return true;
				}
				logger_status.terminal_id = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[3];
				// For a terminal id "AB" the check digit is "03".
				logger_status.check_digit = LoggerCmd.getCheckSum0x00String(logger_status.terminal_id);
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return "機種チェック..";
		}
	}
}
