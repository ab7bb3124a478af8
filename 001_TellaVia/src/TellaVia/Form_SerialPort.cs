using System;
using System.Collections;
using System.Windows.Forms;

namespace TellaVia
{
    /// <summary>
    /// Modal form that runs a queue of logger commands over one serial port. Each command is sent,
    /// then every received line and every %MSG_TICK% is offered to it until it acknowledges; a
    /// sticky command is sent again, otherwise the next one follows. The form closes itself when
    /// the queue ends.
    /// </summary>
    public class Form_SerialPort : System.Windows.Forms.Form
    {
        private const string TAG = "Form_SerialPort";
        public const string MSG_TICK = "%MSG_TICK%";
        public const string MSG_HEADER = "%MSG_HEADER%";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;

        private SerialPortMdl m_port;
        private string m_portName = "";
        private ArrayList m_cmds;
        private int m_cmdIndex;
        /// <summary>
        /// 1 when every command is done, -2 when the port cannot be used, -1 on any other failure.
        /// </summary>
        private int m_resultCode;
        private volatile bool m_isRunning;

        public Form_SerialPort()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null ){
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(360, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "接続中";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 36);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(360, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // timer1
            // 
            this.timer1.Interval = 100;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form_SerialPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 72);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_SerialPort";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ロガーと通信しています";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Opens the port at 115200 and keeps the queue; it runs once the form is shown.
        /// </summary>
        public void openWithCmds(string port, ArrayList cmds)
        {
            m_portName = port;
            m_cmds = cmds;
            m_cmdIndex = 0;
            m_resultCode = 0;
            if( !openPort( port, "115200" ) ){
                endCmds( -2, port + " を開けませんでした。" );
            }
        }

        public int getResultCode()
        {
            return m_resultCode;
        }

        public void changeSerialBaud(bool isHighSpeed)
        {
            closePort();
            if( !openPort( m_portName, isHighSpeed ? "921600" : "115200" ) ){
                endCmds( -2, m_portName + " を開けませんでした。" );
            }
        }

        protected virtual bool openPort(string port, string bps)
        {
            try{
                m_port = new SerialPortMdl();
                m_port.setDelegateMsgReceptor( new SerialPortMdl.SerialMsg( DelegateMsgReceptor ) );
                return m_port.doOpen( port, bps );
            }
            catch( Exception e ){
                UtilSingleton.d( TAG, e.ToString() );
                m_port = null;
                return false;
            }
        }

        private void closePort()
        {
            if( m_port == null ){
                return;
            }
            try{
                m_port.doClose();
            }
            catch( Exception e ){
                UtilSingleton.d( TAG, e.ToString() );
            }
            m_port = null;
        }

        protected virtual void sendMsg(string msg)
        {
            m_port.sendMsg( msg );
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown( e );
            if( m_resultCode != 0 || m_cmds == null ){
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            m_isRunning = true;
            timer1.Enabled = true;
            sendCurrentCmd();
            updateView();
        }

        /// <summary>
        /// Closing the form before the queue ends counts as a failure.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if( m_isRunning ){
                endCmds( -1, "通信を中断しました。" );
            }
            base.OnFormClosing( e );
        }

        /// <summary>
        /// Serial lines (from the port's reader thread), the form's own ticks and the parser's
        /// "%MSG_HEADER%,status,done,total" progress all come in here.
        /// </summary>
        public void DelegateMsgReceptor(string msg)
        {
            if( InvokeRequired ){
                try{
                    BeginInvoke( new SerialPortMdl.SerialMsg( DelegateMsgReceptor ), new object[]{ msg } );
                }
                catch( Exception ){
                }
                return;
            }
            if( !m_isRunning ){
                return;
            }
            if( msg.StartsWith( MSG_HEADER ) ){
                showParseStatus( msg );
                return;
            }
            LoggerCmd cmd = (LoggerCmd)m_cmds[m_cmdIndex];
            if( cmd.isNak( msg ) ){
                endCmds( -1, cmd.getStatus() + " に失敗しました。" );
                return;
            }
            if( cmd.isAck( msg ) && m_isRunning ){
                if( cmd.isSticky() ){
                    send( cmd.getSendCmdMsg() );
                }
                else{
                    m_cmdIndex++;
                    sendCurrentCmd();
                }
            }
            updateView();
        }

        private void sendCurrentCmd()
        {
            if( m_cmdIndex >= m_cmds.Count ){
                endCmds( 1, null );
                return;
            }
            send( ((LoggerCmd)m_cmds[m_cmdIndex]).getSendCmdMsg() );
        }

        private void send(string msg)
        {
            if( msg.Length == 0 ){
                return;
            }
            try{
                sendMsg( msg );
            }
            catch( Exception e ){
                UtilSingleton.d( TAG, e.ToString() );
                endCmds( -2, m_portName + " と通信できませんでした。" );
            }
        }

        private void endCmds(int resultCode, string resultMsg)
        {
            m_isRunning = false;
            m_resultCode = resultCode;
            if( resultMsg != null ){
                UtilSingleton.setResultMsg( resultMsg );
            }
            timer1.Enabled = false;
            closePort();
            if( this.Modal ){
                this.DialogResult = ( resultCode == 1 ) ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        private void updateView()
        {
            if( !m_isRunning ){
                return;
            }
            LoggerCmd cmd = (LoggerCmd)m_cmds[m_cmdIndex];
            label1.Text = cmd.getStatus();
            progressBar1.Value = Math.Max( 0, Math.Min( 100, cmd.getProgress() ) );
        }

        private void showParseStatus(string msg)
        {
            try{
                string[] str = msg.Split( new char[]{ ',' } );
                label1.Text = str[1];
                progressBar1.Value = (int)( 100L * Convert.ToInt64( str[2] ) / Math.Max( 1L, Convert.ToInt64( str[3] ) ) );
            }
            catch( Exception ){
            }
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            DelegateMsgReceptor( MSG_TICK );
        }
    }
}
