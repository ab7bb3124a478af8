/*
 * Sends PMTK182,14,115200 and, on the first line passed to isAck, tells the serial form to lower
 * its baud rate; every line counts as an accept.
 */
namespace TellaVia
{
	/// <summary>
	/// LoggerCmdBoudDown.
	/// </summary>
	internal class LoggerCmdBoudDown : LoggerCmd
	{
		private const string TAG = "LoggerCmdBoudDown";
		private LoggerStatus logger_status;
		private TellaVia.Form_SerialPort form;
		public LoggerCmdBoudDown(LoggerStatus status,TellaVia.Form_SerialPort form)
		{
			logger_status = status;
			send = "PMTK182,14,115200";
			ack = "PTSI001";
			nak = "";
			info = "Product Model";
			this.form = form;
		}
		public void setForm(TellaVia.Form_SerialPort form){
			this.form = form;
		}

		public override bool isAck(string nmea){

			// The form is cleared before changeSerialBaud is called, so the switch happens once;
			// setForm re-arms it.
			if(form!=null) {
				TellaVia.Form_SerialPort f = form;
				form = null;
				f.changeSerialBaud(false);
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
