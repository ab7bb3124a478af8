/*
 * Sends PMTK182,14,921600 and, on the first line passed to isAck, tells the serial form to raise
 * its baud rate; every line counts as an accept.
 */
namespace TellaVia
{
	/// <summary>
	/// LoggerCmdBoudUp.
	/// </summary>
	internal class LoggerCmdBoudUp : LoggerCmd
	{
		private const string TAG = "LoggerCmdBoudUp";
		private LoggerStatus logger_status;
		private TellaVia.Form_SerialPort form;
		public LoggerCmdBoudUp(LoggerStatus status,TellaVia.Form_SerialPort form)
		{
			logger_status = status;
			send = "PMTK182,14,921600";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
			this.form = form;
		}
		public void setForm(TellaVia.Form_SerialPort form){
			this.form = form;
		}

		public override bool isAck(string nmea){

			// The form is cleared before the call, so repeated isAck calls switch speed only once
			// until setForm is called again.
			if(form!=null) {
				TellaVia.Form_SerialPort f = form;
				form = null;
				f.changeSerialBaud(true);
			}
			return true;
		}
		public string getProductname(){
			return logger_status.product_name;
		}
		public override string getStatus(){
			return "通信速度変更中";
		}
	}
}
