/*
 * Static helpers write tagged debug lines and hold one result message in a static field; the
 * instance from getInstance is only used to clear that message through dispose.
 */
using System;
using System.Diagnostics;

namespace TellaVia
{
    /// <summary>
    /// Debug trace and the failure text that the serial form leaves for its caller.
    /// </summary>
    class UtilSingleton
    {
        private static UtilSingleton m_instance = null;
        /// <summary>
        /// Static, so setResultMsg from anywhere and dispose on any instance share this one value;
        /// an empty string is the starting state.
        /// </summary>
        private static string m_resultMsg = "";

        public static UtilSingleton getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new UtilSingleton();
            }
            return m_instance;
        }

        public void dispose()
        {
            m_resultMsg = "";
        }

        public static void d(string tag, string msg)
        {
            // For example, d("LoggerCmdSet", "x") writes "LoggerCmdSet:x" to the debug listeners.
            Debug.WriteLine(tag + ":" + msg);
        }

        public static void setResultMsg(string msg)
        {
            m_resultMsg = msg;
        }

        public static string getResultMsg()
        {
            return m_resultMsg;
        }
    }
}
