/*
 * Sends PMTK000 and, for one specific product name, starts a background download keyed by the
 * terminal id the first time isAck runs. Any result text is appended to outfile.txt. The reply is
 * never checked, so isAck always accepts.
 */
using System;
using System.Net;
using System.Threading;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdCouponCheck.
	/// </summary>
	internal class LoggerCmdCouponCheck : LoggerCmd
	{
		private const string TAG = "LoggerCmdCouponCheck";
		private LoggerStatus logger_status;
		private  Thread thread;
		public LoggerCmdCouponCheck(LoggerStatus status)
		{
			logger_status = status;
		}
		/// <summary>
		/// Fields are assigned here rather than in the constructor, so they stay empty until the
		/// first send.
		/// </summary>
		public override string getSendCmdMsg(){
			send = "PMTK000";
			ack = "PMTK001";
			nak = "";
			info = "Check";
			return getCheckSumedCmd(send);
		}

		public override bool isAck(string nmea){
			// Once a thread exists no second one starts, even if isAck is called many times.
			if(thread!=null) {
				return true;
			}
			if(logger_status.product_name.CompareTo("GL-770")==0) {
				thread = new Thread(new ThreadStart(task));
				thread.Start();
			}
			return true;
		}
		private void task(){
			// アドレスをチェックする
			string url = "https://coupon-host.example/idCoupon/def/"+logger_status.terminal_id+".txt";
			
			WebClient web = new WebClient();
			string result ="";
			try{
				result = web.DownloadString(url);
			}
			catch(WebException e)
			{
				// Only an HTTP protocol error, such as a missing file, is recorded as "1"; other
				// web failures leave result empty and nothing is written.
				if(e.Status == WebExceptionStatus.ProtocolError)
				{
					result = "1"; // ないことも
				}
			}
			finally {
				web.Dispose();
			}
			if(result.Length>0){
				FLSingleton.AppendToFile("outfile.txt","id:"+logger_status.terminal_id+":coupon:"+result);
			}
		}
		public override string getStatus(){
			return "チェック";
		}
	}
}
