using System;
using System.Collections;

using TellaVia;

namespace LAP_ZallaLix
{
    /// <summary>
    /// The serial form with ready-made queues: detect, then download and/or erase.
    /// </summary>
    public class SerialPortV : Form_SerialPort
    {
        private LoggerCmdSet m_cmdSet = new LoggerCmdSet();

        public SerialPortV()
        {
        }

        public SerialPortV(int num)
        {
        }

        public void doAutoInit(string port, string bps)
        {
            ArrayList cmds = m_cmdSet.getLoggerDetectCmds( this );
            cmds.Add( new LicenseGate( m_cmdSet, false ) );
            cmds.AddRange( m_cmdSet.getEraseCmds( this ) );
            openWithCmds( port, cmds );
        }

        public void doAutoDownload(string port, string bps)
        {
            ArrayList cmds = m_cmdSet.getLoggerDetectCmds( this );
            cmds.Add( new LicenseGate( m_cmdSet, true ) );
            cmds.AddRange( m_cmdSet.getLoadCmds( this, true ) );
            openWithCmds( port, cmds );
        }

        public void doAutoDownloadAndInit(string port, string bps)
        {
            ArrayList cmds = m_cmdSet.getLoggerDetectCmds( this );
            cmds.Add( new LicenseGate( m_cmdSet, true ) );
            cmds.AddRange( m_cmdSet.getLoadCmds( this, true ) );
            cmds.AddRange( m_cmdSet.getEraseCmds( this ) );
            openWithCmds( port, cmds );
        }

        /// <summary>
        /// Sends nothing; a logger that fails the licence check ends the queue as a nak.
        /// </summary>
        private class LicenseGate : LoggerCmd
        {
            private LoggerCmdSet cmdSet;
            private bool isDownload;
            public LicenseGate(LoggerCmdSet cmdSet, bool isDownload)
            {
                this.cmdSet = cmdSet;
                this.isDownload = isDownload;
            }
            public override bool isNak(string nmea)
            {
                return !cmdSet.isValid( isDownload );
            }
            public override string getStatus()
            {
                return "ライセンス確認";
            }
        }

        public bool isLogfileEnalbe()
        {
            return true;
        }
    }
}
