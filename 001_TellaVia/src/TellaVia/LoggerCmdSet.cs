using System;
using System.Collections;
using System.IO;

namespace TellaVia
{
	/// <summary>
	/// The command lists of one logger session, all sharing one LoggerStatus.
	/// </summary>
	internal class LoggerCmdSet
	{
		private LoggerStatus logger_status = new LoggerStatus();

		/// <summary>
		/// Models that pass the licence check without an allow-list.
		/// </summary>
		private static readonly string[] freeModels = { "TSI_747PROj", "TSI_747PRO", "TSI_887", "TSI_747A+", "TSI_747PROs", "mivalia_g28v01" };
		private static readonly string[] listedModels = { "GL-770", "GL-770M", "QST1000X" };

		public ArrayList getLoggerDetectCmds(Form_SerialPort form)
		{
			ArrayList cmds = new ArrayList();
			cmds.Add(new LoggerCmdQueryProductName(logger_status));
			cmds.Add(new LoggerCmdQueryMacAdr(logger_status));
			cmds.Add(new LoggerCmdQuerySerialNumber(logger_status));
			cmds.Add(new LoggerCmdQueryVersion(logger_status));
			cmds.Add(new LoggerCmdLicenseWaitThread(logger_status));
			cmds.Add(new LoggerCmdCouponCheck(logger_status));
			return cmds;
		}

		/// <summary>
		/// Built after the detect pass, so the MAC it read is left in dp3kiosk\macaddress.txt for
		/// ViewVisitor.
		/// </summary>
		public ArrayList getLoadCmds(Form_SerialPort form, bool isHighSpeed)
		{
			try
			{
				string dir = Environment.GetEnvironmentVariable("TEMP") + "\\dp3kiosk\\";
				Directory.CreateDirectory(dir);
				File.WriteAllText(dir + "macaddress.txt", getMacAddress() + "\r\n");
			}
			catch (Exception e)
			{
				UtilSingleton.d("LoggerCmdSet", e.ToString());
			}
			ArrayList cmds = new ArrayList();
			cmds.Add(new LoggerCmdQueryLogFormat(logger_status));
			cmds.Add(new LoggerCmdQueryRcdAdr(logger_status));
			if (isHighSpeed)
			{
				cmds.Add(new LoggerCmdBoudUp(logger_status, form));
				cmds.Add(new LoggerCmdQuerySpeedChangeEnd(logger_status));
			}
			cmds.Add(new LoggerCmdQueryLogData(logger_status));
			if (isHighSpeed)
			{
				cmds.Add(new LoggerCmdBoudDown(logger_status, form));
				cmds.Add(new LoggerCmdQuerySpeedChangeEnd(logger_status));
			}
			return cmds;
		}

		public ArrayList getEraseCmds(Form_SerialPort form)
		{
			ArrayList cmds = new ArrayList();
			cmds.Add(new LoggerCmdFormatLog(logger_status));
			cmds.Add(new LoggerCmdQueryFormatEnd(logger_status));
			return cmds;
		}

		public LoggerStatus getLoggerStatus()
		{
			return logger_status;
		}

		public bool isModel(string model)
		{
			return logger_status.product_name.CompareTo(model) == 0;
		}

		public string getProductName()
		{
			return logger_status.product_name;
		}

		public string getMacAddress()
		{
			return logger_status.mac;
		}

		public bool isSurpportLogger()
		{
			return Array.IndexOf(freeModels, logger_status.product_name) >= 0
				|| Array.IndexOf(listedModels, logger_status.product_name) >= 0;
		}

		/// <summary>
		/// The licence gate: GL-770/GL-770M (by terminal id) and QST1000X (by MAC) pass only when
		/// the licence list names them.
		/// </summary>
		public bool isValid(bool isDownload)
		{
			if (Array.IndexOf(freeModels, logger_status.product_name) >= 0)
			{
				return true;
			}
			string target = "";
			if (isModel("GL-770") || isModel("GL-770M"))
			{
				target = logger_status.terminal_id;
			}
			if (isModel("QST1000X"))
			{
				target = logger_status.mac;
			}
			return target.Length > 0 && logger_status.license != null && logger_status.license.isRegisted(target);
		}
	}
}
