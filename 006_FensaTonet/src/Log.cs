/*
 * Provides static logging: prepare opens a file for appending, d writes a timestamped line and
 * flushes it, and u forwards a message to the putMsg handler.
 */
using System;
using System.IO;

namespace FensaTo.net
{

	class Log
	{

		public delegate void VoidStringDelegate(String str);
		private static StreamWriter sw;
		public static VoidStringDelegate putMsg;
		public static void prepare(String path)
		{
				sw = new StreamWriter(path,true);
		}
		public static void close()
		{
			if (sw == null)
				return;
			sw.Close();
			sw = null;

		}
		public static void flush()
		{
			if (sw == null)
				return;
			sw.Flush(); 	

		}
		public static void d(String str)
		{


			// Does nothing before prepare has opened the file or after close.
			if (sw == null)
				return;
			
			DateTime dt1 = System.DateTime.Now;
			sw.WriteLine(dt1.ToLongTimeString() + "." + dt1.Millisecond.ToString("D3") + " " + str);
			sw.Flush(); 	
		}	
		public static void u(String line)
		{
			
			if (putMsg != null)
				putMsg(line);
		
		}
	}
}
