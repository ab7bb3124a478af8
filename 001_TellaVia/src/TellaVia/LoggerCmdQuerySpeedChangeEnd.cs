using System;

namespace TellaVia
{
	/// <summary>
	/// PTSI000,TSIに反応すること。
	/// </summary>
	internal class LoggerCmdQuerySpeedChangeEnd : LoggerCmd
	{
		private const string TAG = "LoggerCmdQuerySpeedChangeEnd";
		private LoggerStatus logger_status;
		private DateTime dt_start  = DateTime.Now;
		private bool _isSticky = true;
		private double factor = 1.0d;
		
		
		public LoggerCmdQuerySpeedChangeEnd(LoggerStatus status)
		{
			logger_status = status;
			send = "PTSI000,TSI";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
		}
		/// <summary>
		/// Every line is accepted. Only the model reply, received at the new speed, ends the sticky
		/// wait.
		/// </summary>
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				logger_status.product_name = LoggerCmd.getMessageBody(nmea).Split(new char[]{','})[1];
				_isSticky = false;
				return true;
			}
			return true;//続行

		}
		/// <summary>
		/// Waits up to 100 s from construction for the logger to answer at the new speed.
		/// </summary>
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
			// Reaches 99% after about 2 s. After that, factor shrinks by 20% on each call.
			double progress = factor * (msec/2000.0d)*100.0d;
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
			return "通信速度変更中・・・";
		}
	}
}
