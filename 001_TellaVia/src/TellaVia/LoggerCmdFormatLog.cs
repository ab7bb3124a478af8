/*
 * Sends PMTK182,6,1 and treats any reply line as its accept; the public statusMsg can be changed
 * by callers and is what getStatus reports.
 */
namespace TellaVia
{
	/// <summary>
	/// LoggerCmdFormatLog.
	/// </summary>
	internal class LoggerCmdFormatLog : LoggerCmd
	{
		private const string TAG = "LoggerCmdFormatLog";
		private LoggerStatus logger_status;
		public string statusMsg = "初期化";
		public LoggerCmdFormatLog(LoggerStatus status)
		{
			logger_status = status;
			send = "PMTK182,6,1";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
		}
		public override bool isAck(string nmea){
			return true;
		}
		public string getProductname(){
			return logger_status.product_name;
		}
		public override string getStatus(){
			return statusMsg;
		}
	}
}
