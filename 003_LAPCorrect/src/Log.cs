/*
 * Holds two static sinks: an append-mode file writer opened by prepare and released by close, and
 * a delegate for user-facing lines. Each call does nothing while its sink is unset.
 */
using System;
using System.IO;

namespace LAP_Correct
{
    class Log
    {
        static StreamWriter sw;
        public static VoidStringDelegate putMsg;

        public static void prepare(string path)
        {
            sw=new StreamWriter(path,true);
        }

        public static void close()
        {
            if (sw == null) return;
            sw.Close();
            sw = null;
        }

        public static void d(string str)
        {
            if (sw == null) return;
            DateTime now=DateTime.Now;
            // Each line reads like 14:03:07.045 text, with milliseconds padded to three digits.
            sw.WriteLine(now.ToLongTimeString() + "." + now.Millisecond.ToString("D3") + " " + str);
        }

        public static void u(string line)
        {
            if (putMsg == null) return;
            putMsg(line);
        }

        public delegate void VoidStringDelegate(string str);
    }
}
