using System;

namespace TellaVia
{
	/// <summary>
	/// What the command queue has learned about the attached logger. The log data replies are fed
	/// through the MTK parser into the shared GPS composite.
	/// </summary>
	public class LoggerStatus
	{
		public string product_name = "";
		public long rcd_adr;
		public string mac = "";
		public string terminal_id = "";
		public string check_digit = "";
		public double loggger_app_ver;
		public LAP_ZallaLix.License license;

		private LAP_ZallaLix.MtkParser mtkParser;

		public void initMtkParser(string fmt)
		{
			mtkParser = new LAP_ZallaLix.MtkParser();
			mtkParser.mtkLogParseInit();
			mtkParser.parseMtkFormatHeaderByCmd(fmt);
		}

		/// <summary>
		/// Parses one chunk of hex log text at once; a record cut at the chunk end is finished by
		/// the next chunk.
		/// </summary>
		public void appendMtkParser(string hex)
		{
			mtkParser.appendMsgAry(hex);
			mtkParser.parseMtkForThread(true);
		}
	}
}
