/*
 * Polls with PTSI000,TSI for up to 100 seconds. It stays sticky until a PTSI001 reply stores field
 * 1 as product_name, and shows a time-based progress estimate meanwhile.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// PTSI000,TSIに反応すること。
	/// </summary>
	internal class LoggerCmdQueryFormatEnd : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryFormatEnd";
		private LoggerStatus logger_status;
		private DateTime dt_start  = DateTime.Now;
		private bool _isSticky = true;
		private double factor = 1.0d;
		
		public string statusMsg = "初期化中・・・";
		
		public LoggerCmdQueryFormatEnd(LoggerStatus status)
		{
			logger_status = status;
			send = "PTSI000,TSI";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
		}
		/// <summary>
		/// Every line returns true; only the matching reply also records the product name and ends
		/// stickiness.
		/// </summary>
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				// For a body "PTSI001,X,..." field 1 is "X"; a reply with no comma throws here
				// uncaught.
				logger_status.product_name = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[1];
				_isSticky = false;
				return true;
			}
			return true;//続行

		}
		public override bool isSticky(){
			if(_isSticky){
				TimeSpan ts = DateTime.Now - dt_start;
				double msec = ts.TotalMilliseconds;
				if( msec < 100000.0d) //最大100秒！
				{
					return true;
				}
				return false;
			}
			else{
				return false;
			}
		}
		public override int getProgress(){
			TimeSpan ts = DateTime.Now - dt_start;
			double msec = ts.TotalMilliseconds;
			double progress = factor * (msec/50000.0d)*100.0d;
			// Progress passes 99 at about 49.5 s; then factor drops to 0.8, so a call at 51 s
			// gives 0.8×102 = 81, and the bar can move back.
			if(progress>99.0d){
				factor = factor * 0.8d;
				return 99;
			}
			return (int)progress;
		}
		public string getProductname(){
			return logger_status.product_name;
		}
		public override string getStatus(){
			return statusMsg;
		}
	}
}
