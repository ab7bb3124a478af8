/*
 * Generic command that takes its title, send text and accept marker from the caller, never treats
 * a reply as a reject, and reports the title as its status.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmdBase.
	/// </summary>
	internal class LoggerCmdBase : LoggerCmd
	{
		private const string TAG = "LoggerCmdQueryRcdAdr";
		private LoggerStatus logger_status;
		public LoggerCmdBase(LoggerStatus status,string title,string send,string ack)
		{
			logger_status = status;
			this.send = send;
			this.ack = ack;
			nak = "";
			info = title;
		}
		public override bool isAck(string nmea){
			
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				return true;
			}
			return false;
		}
		public override string getStatus(){
			return info;
		}
	}
}
