/*
 * Creates a new license object on the shared status, runs its macRegistChecker on a thread while
 * PMTK182,2,2 is sent, and holds back the accept until that thread has finished. getSendCmdMsg
 * must run before isAck, which reads the thread it creates.
 */
using System.Threading;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdLicenseWaitThread.
	/// </summary>
	internal class LoggerCmdLicenseWaitThread : LoggerCmd
	{
		private const string TAG = "LoggerCmdLicenseWaitThread";
		private LoggerStatus logger_status;
		private Thread thread;
		public LoggerCmdLicenseWaitThread(LoggerStatus status)
		{
			logger_status = status;
			send = "PMTK182,2,2";
			ack = "PMTK182,3";
			nak = "";
			info = "更新処理中";
		}

		public override string getSendCmdMsg(){
			logger_status.license = new  LAP_ZallaLix.License(logger_status);
			
			thread = new Thread(new ThreadStart(logger_status.license.macRegistChecker));
			thread.Start();
			
			return getCheckSumedCmd(send);
		}

		public override bool isAck(string nmea){
			// Any line, whatever its content, is refused while the check thread runs and accepted
			// after it ends.
			if(thread.IsAlive){
				UtilSingleton.d(TAG,"Thead is alive");
				return false;
			}
			return true;
		}
		public string getProductname(){
			return logger_status.product_name;
		}
		public override string getStatus(){
			return "更新処理中";
		}
	}
}
