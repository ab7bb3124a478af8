/*
 * Reads a version number from the logger. Models whose name contains "770" are asked with
 * PTSI999,9, and field 3 of the reply, trimmed by a regex to a short "digits, one character,
 * digits" form, is stored as loggger_app_ver. Other models get the product query, and its reply is
 * taken without a stored version. Each line seen while waiting is also written to the console.
 */
using System;
using System.Text.RegularExpressions;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdQueryVersion.
	/// </summary>
	internal class LoggerCmdQueryVersion : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryVersion";
		private LoggerStatus logger_status;
		private bool isQuery;
		/// <summary>
		/// The unescaped '.' matches any single character, so a field "1.77" yields group "1.77".
		/// </summary>
		System.Text.RegularExpressions.Regex ptn = new Regex(@"^([0-9]{1,3}.[0-9]{1,3}).*");
		public LoggerCmdQueryVersion(LoggerStatus status)
		{
			logger_status = status;
			if(logger_status.product_name.Contains("770")) {
				send = "PTSI999,9";
				ack = "PTSI999";
			}else{
				send = "PTSI000,TSI";
				ack = "PTSI001";
			}
			nak = "";
			info = "Log mode";
		}
		/// <summary>
		/// Repeats the constructor's choice at send time, since the product name may have changed
		/// after construction.
		/// </summary>
		public override string getSendCmdMsg(){
			if(logger_status.product_name.Contains("770")) {
				isQuery = true;
			}
			if(isQuery){
				send = "PTSI999,9";
				ack = "PTSI999";//	$PTSI999,9,2014,1.77,6.10*54
			}else{
				send = "PTSI000,TSI";
				ack = "PTSI001";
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
			System.Console.WriteLine(send+": "+nmea);
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				try{
					string[] str = LoggerCmd.getMessageBody(nmea).Split(new char[]{','});
					// Replies with three or fewer fields are accepted without setting a version.
					if(str.Length>3){
                        Match m = ptn.Match(str[3]);
                        if (m.Success)
                        {
                            // The conversion uses the current culture, so the decimal separator it
                            // expects depends on the machine's settings.
                            logger_status.loggger_app_ver = Convert.ToDouble(m.Groups[1].Value);
                        }
					}
				}
				catch(Exception e){
					UtilSingleton.d(TAG,e.ToString());
				}
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return "バージョン問い合わせ";
		}
	}
}
