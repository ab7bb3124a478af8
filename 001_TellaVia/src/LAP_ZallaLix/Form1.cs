/*
 * Runs either a one-shot job against a single GPS logger or a tray-resident intake server, chosen
 * by the number of command-line elements. With three or more elements, the constructor detects the
 * logger on the COM port given as the last argument through modal serial-port dialogs that share
 * one LoggerCmdSet. It then downloads or erases, sets m_isEnd and lets a 20 ms timer tick end the
 * application. With fewer, old_Form1 parses flags, and if no task ran the window waits in the
 * tray. There the buttons and the 1-second timer poll COM ports, collect a UserInfo per newly seen
 * port and start this same executable as a child process per logger. m_status and m_fetchStatus
 * keep timer ticks from re-entering the polling steps while dialogs are open.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Drawing.Printing;
using System.Net.Sockets;

using Ionic.Zip;
using TellaVia;
using Log = FensaTo.net.Log;

namespace LAP_ZallaLix
{
    /// <summary>
    /// FormのC#クラス
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Gates every Log call in this form; false means old_Form1 also skips preparing the
        /// desktop log file.
        /// </summary>
        public static bool DebugMode = false;
		/// <summary>
		/// Set when the second command-line argument, or the logger-number token after -g, equals
		/// the literal "37343".
		/// </summary>
		public static bool isDongle = false;
		/// <summary>
		/// Holds the token that follows -r on the command line; old_Form1 stores it here and does
		/// nothing else with it.
		/// </summary>
		public static string strLogerRegistWord = "";
		/// <summary>
		/// Set only when the second command-line argument is exactly "test".
		/// </summary>
		public static bool	isTest = false;
        /// <summary>
        /// Set in the client branch of old_Form1's download case to the SerialPortVClient form
        /// being shown, so it stays reachable through the class.
        /// </summary>
        public static SerialPortVClient dlSerialForm = null;

        /// <summary>
        /// Values shared by m_status and m_fetchStatus: idle, busy detecting ports or asking for
        /// user input, and busy starting tasks.
        /// </summary>
        private const int ST_NO_TASK = 0;
        private const int ST_WAIT_TO_INPUT = 1;
        private const int ST_CHECK_NEW_TASK = 2;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 終了ToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ToolStripMenuItem hToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBox_readAndErase;

        /// <summary>
        /// 1 makes the next timer tick call Application.Exit; 0 keeps the form alive.
        /// </summary>
        private int m_isEnd;
        /// <summary>
        /// ST_WAIT_TO_INPUT while seekComPort or button2_Click runs. Their modal dialogs keep
        /// pumping messages, so timer ticks still arrive and must not start another scan.
        /// </summary>
        private int m_status;
        /// <summary>
        /// ST_CHECK_NEW_TASK while fetchLoggerTask walks m_UserInfoList, so an overlapping tick
        /// returns at once.
        /// </summary>
        private int m_fetchStatus;
        /// <summary>
        /// Port names present when button1 was pressed; seekComPort and button2_Click skip them as
        /// ports without a logger.
        /// </summary>
        private ArrayList m_NoConnectedPortList;
        private ArrayList m_MtkLoggerPortList;
        /// <summary>
        /// One UserInfo per port accepted in seekComPort. An entry stays until its port disappears,
        /// which keeps the same plugged-in logger from being prompted for or started twice.
        /// </summary>
        private ArrayList m_UserInfoList;

        /// <summary>
        /// Passed to accept() on the singleton's auto status elements at startup in both
        /// constructor paths.
        /// </summary>
        private ViewVisitor m_visitor = new ViewVisitor();
        /// <summary>
        /// Path of this executable, taken from the first command-line element in old_Form1, used to
        /// start child processes.
        /// </summary>
        private string m_exepath = "";
        /// <summary>
        /// Process name that old_Form1 kills and restarts when it is not running as a client.
        /// </summary>
        private string m_viewer = "LAP+HUD";
        /// <summary>
        /// %TEMP%\dp3kiosk\ working folder, created at startup; the listed work files in it are
        /// deleted before any job runs.
        /// </summary>
        private string m_basedir = "";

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.hToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.終了ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.checkBox_readAndErase = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(393, 50);
            this.button1.TabIndex = 0;
            this.button1.Text = "1.すべてのGPSを外し、このボタンを押してください。";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 202);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(393, 119);
            this.textBox1.TabIndex = 1;
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(12, 75);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(393, 50);
            this.button2.TabIndex = 2;
            this.button2.Text = "2.一括でメモリ消去・GPS設定";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Enabled = false;
            this.button3.Location = new System.Drawing.Point(12, 139);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(393, 50);
            this.button3.TabIndex = 3;
            this.button3.Text = "3.GPSの接続受付を開始する";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hToolStripMenuItem,
            this.終了ToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(147, 48);
            // 
            // hToolStripMenuItem
            // 
            this.hToolStripMenuItem.Name = "hToolStripMenuItem";
            this.hToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.hToolStripMenuItem.Text = "表示を復元する";
            this.hToolStripMenuItem.Click += new System.EventHandler(this.hToolStripMenuItem_Click);
            // 
            // 終了ToolStripMenuItem
            // 
            this.終了ToolStripMenuItem.Name = "終了ToolStripMenuItem";
            this.終了ToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.終了ToolStripMenuItem.Text = "終了する";
            this.終了ToolStripMenuItem.Click += new System.EventHandler(this.終了ToolStripMenuItem_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "LAP+Intake Server";
            // 
            // checkBox_readAndErase
            // 
            this.checkBox_readAndErase.AutoSize = true;
            this.checkBox_readAndErase.Enabled = false;
            this.checkBox_readAndErase.Location = new System.Drawing.Point(12, 328);
            this.checkBox_readAndErase.Name = "checkBox_readAndErase";
            this.checkBox_readAndErase.Size = new System.Drawing.Size(292, 16);
            this.checkBox_readAndErase.TabIndex = 4;
            this.checkBox_readAndErase.Text = "ロガーを挿すだけで読み取り・印刷・消去を自動実行する";
            this.checkBox_readAndErase.UseVisualStyleBackColor = true;
            this.checkBox_readAndErase.CheckedChanged += new System.EventHandler(this.checkBox_readAndErase_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(417, 356);
            this.Controls.Add(this.checkBox_readAndErase);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "LAP+Intake Server";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Environment.GetCommandLineArgs includes the executable as element 0. So "-g 12 COM5"
        /// yields four elements and "-i COM5" yields three, and the children started by
        /// fetchLoggerTask and button2_Click both take this path. One argument or none goes to
        /// old_Form1.
        /// </summary>
        public Form1()
        {
            if( Environment.GetCommandLineArgs().Length < 3 ){ old_Form1(); return; }
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

            // Chooses Form_SerialPort or Form_SerialPortLow for every dialog below; "-i" as the
            // first argument or "low" as the third argument clears it.
            bool isHighSpeed = true;

            /////////////////////////////////////////////////////////
            string Tempdir = System.Environment.GetEnvironmentVariable("TEMP");
            // Directory.CreateDirectory does nothing if the folder already exists, so repeated
            // runs reuse it.
            Tempdir = Tempdir + "\\dp3kiosk\\";
            Directory.CreateDirectory(Tempdir);
            m_basedir = Tempdir;

            FLSingleton.getInstance().setSpecS();

            ////////////////////////////////////////////////////////////////////
            // コマンドラインを分析し、ダウンロード、初期化を行う
            //
            string[] argArray = Environment.GetCommandLineArgs();

            // Download is the default. "-i" as the first argument or "37343" as the second
            // switches to the erase branch instead, e.g. "-i COM5" erases at low speed.
            bool isDownload = true;
            if( argArray[1].CompareTo( "-i" ) == 0 ){
                isDownload = false;
                isHighSpeed = false;
            }
            if( argArray[2].CompareTo( "37343" ) == 0 ){
                isDongle = true;
                isDownload = false;
            }
            if( argArray[2].CompareTo( "test" ) == 0 ){
                isTest = true;
            }
            // The length check keeps a three-element command line such as "-i COM5" from indexing
            // past the end.
            if( argArray.Length > 3 && argArray[3].CompareTo( "low" ) == 0 ){
                isHighSpeed = false;
            }
            // The port is always the last element: "-g 12 COM5" gives COM5, "-i COM5" gives COM5.
            string comPort = argArray[argArray.Length - 1];

            // Clears work files left by an earlier run before this one writes any.
            unlink(m_basedir+"workfile.pdf");
            unlink(m_basedir+"macaddress.txt");
            unlink(m_basedir+"ishit_lockon.txt");
            unlink(m_basedir+"stat.txt");
            unlink(m_basedir+"ishit_lockoff.txt");
            unlink(m_basedir+"outfile.txt");
            /////////////////////////////////////////////////////////

            FLSingleton.setIsClient( true );

			// Lets m_visitor visit the shared status elements before the logger is touched.
			FLSingleton fLS = FLSingleton.getInstance();
			fLS.getAutoStatusElements().accept( m_visitor );
            UtilSingleton.getInstance();

            // The first dialog only sends the detect commands. cmdSet is then queried for model,
            // validity, product name and MAC, so it must stay the same instance for the later load
            // and erase command lists.
            Form_SerialPort serialForm = null;
            if( isHighSpeed ){
                serialForm = new Form_SerialPort();
            }
            else{
                serialForm = new Form_SerialPortLow();
            }
            LoggerCmdSet cmdSet = new LoggerCmdSet();
            serialForm.openWithCmds( comPort, cmdSet.getLoggerDetectCmds( serialForm ) );
            serialForm.ShowDialog();

            // Only GL-770 models are checked; modify codes 2 and 3 open Form_GL770 with that code,
            // any other code shows nothing.
            if( cmdSet.isModel( "GL-770" ) ){
                GL770Chekcer checker = new GL770Chekcer();
                int modifyCode = checker.check( cmdSet.getLoggerStatus() );
                if( modifyCode == 2 || modifyCode == 3 ){
                    Form_GL770 gl770Form = new Form_GL770( modifyCode );
                    gl770Form.ShowDialog();
                }
            }

            // -2 shows the message and schedules exit, but the constructor carries on through the
            // steps below with that result code.
            if( serialForm.getResultCode() == -2 ){
                MessageBox.Show( "COMポートが使用できません。パソコンを再起動して改めてお試しください。" );
                m_isEnd = 1;
                timer1.Interval = 20 ;
                timer1.Enabled = true ;
                FLSingleton.getInstance().setMode( 1 );
                this.WindowState = FormWindowState.Minimized;
            }

            // Both the download and erase branches require a supported logger; otherwise the
            // product-name handling below runs instead.
            bool isSupport = cmdSet.isSurpportLogger();

            // ダウンロード
            if( isDownload ){
                if( isSupport ){
                    // A dialog instance is shown once, so a new form is built for the load
                    // commands, and only when detection returned 1.
                    if( serialForm.getResultCode() == 1 ){
                        if( isHighSpeed ){
                            serialForm = new Form_SerialPort();
                        }
                        else{
                            serialForm = new Form_SerialPortLow();
                        }
                        serialForm.openWithCmds( comPort, cmdSet.getLoadCmds( serialForm, isHighSpeed ) );
                        serialForm.ShowDialog();
                    }
                    // serialForm is still the detect form when detection failed, so this message
                    // covers a failed detect as well as a failed load.
                    if( serialForm.getResultCode() != 1 ){
                        string resultMsg = UtilSingleton.getResultMsg();
                        MessageBox.Show( resultMsg );
                    }
                    // isValid is asked again after the registration dialog, so a successful
                    // registration lets the same run continue to processing.
                    if( !cmdSet.isValid( isDownload ) ){
                        Form_747ProSRegist registForm = new Form_747ProSRegist();
                        registForm.setLoggerStatus( cmdSet.getLoggerStatus() );
                        registForm.ShowDialog();
                    }
                    // The GPS visitor is told which port is open before visiting the shared
                    // elements; the logger's MAC address is set on the GPS composite before
                    // doVisit runs.
                    if( cmdSet.isValid( isDownload ) ){
                        FLSingleton flSingleton_ = FLSingleton.getInstance();
                        GPSVisitor gpsVisitor = new GPSVisitor();
                        gpsVisitor.setOpenedGps( comPort );
                        AutoStatusElements elements = flSingleton_.getAutoStatusElements();
                        elements.accept( gpsVisitor );
                        UtilSingleton.getInstance().dispose();

                        AutoStatusElements autoElements = fLS.getAutoStatusElements();
                        autoElements.m_gpsComposit.setLoggerMacAddress( cmdSet.getMacAddress() );
                        autoElements.doVisit();
                    }
                }
            }

            // 消去
            if( !isDownload ){
                // Erase branch: registration is offered first, then erase commands are sent only
                // if detection returned 1 and the logger is now valid.
                if( isSupport ){
                    if( !cmdSet.isValid( isDownload ) ){
                        Form_747ProSRegist registForm = new Form_747ProSRegist();
                        registForm.setLoggerStatus( cmdSet.getLoggerStatus() );
                        registForm.ShowDialog();
                    }
                    if( serialForm.getResultCode() == 1 ){
                        if( cmdSet.isValid( isDownload ) ){
                            if( isHighSpeed ){
                                serialForm = new Form_SerialPort();
                            }
                            else{
                                serialForm = new Form_SerialPortLow();
                            }
                            serialForm.openWithCmds( comPort, cmdSet.getEraseCmds( serialForm ) );
                            serialForm.ShowDialog();
                        }
                    }
                    else{
                        // Reached when detection did not return 1; shows the message gathered by
                        // UtilSingleton.
                        string resultMsg = UtilSingleton.getResultMsg();
                        MessageBox.Show( resultMsg );
                    }
                }
            }

            if( !isSupport ){
                string productName = cmdSet.getProductName();
                // An empty product name means detection got no model, so only a retry message is
                // shown and nothing is written.
                if( productName.Length == 0 ){
                    MessageBox.Show( "機種名を取得出来ませんでした。10秒後ほど後に改めてお試しください。\nこの表示が続く場合はパソコンを再起動してお試しください。" );
                }
                else{
                    MessageBox.Show( "このハードウェアはサポートされていません。デスクトップ上のlogger_info.txtをsupport@logger.example宛までお送りください。" );
                    try{
                        string infoFile = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\logger_info.txt";
                        // Appends in code page 932 (Shift_JIS) to a file on the desktop; any I/O
                        // exception is caught and ignored so it cannot stop the exit below.
                        StreamWriter sw = new StreamWriter( infoFile, true, Encoding.GetEncoding( 932 ) );
                        DateTime dt_ = DateTime.Now;

                        sw.WriteLine( dt_.ToString());
                        sw.WriteLine( cmdSet.getProductName());
                        sw.WriteLine( cmdSet.getMacAddress());
                        sw.Close();
                    }
                    catch( Exception ){
                    }
                }
            }

            // Exit is scheduled for the first timer tick after the message loop starts, whatever
            // the outcome above.
            m_isEnd = 1;
            timer1.Interval = 20 ;
            timer1.Enabled = true ;
            FLSingleton.getInstance().setMode( 1 );
            this.WindowState = FormWindowState.Minimized;
		}

        /// <summary>
        /// Startup path for one command-line argument or none. The foreach below is a small state
        /// machine: a flag token sets mode, and the next token is handled by the case for that
        /// mode. Modes 1 and 3 move to modes 4 and 6 with continue, so they consume a second token.
        /// Any case that ends with break resets mode to 0.
        /// </summary>
        public void old_Form1()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

			// Log.prepare points the debug log at dp3log.txt on the desktop.
			if( DebugMode ) Log.prepare(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)+"\\dp3log.txt");
            
            /////////////////////////////////////////////////////////
            string Tempdir = System.Environment.GetEnvironmentVariable("TEMP");
            Tempdir = Tempdir + "\\dp3kiosk\\";
            Directory.CreateDirectory(Tempdir);
            m_basedir = Tempdir;

            unlink(m_basedir+"workfile.pdf");
            unlink(m_basedir+"macaddress.txt");
            unlink(m_basedir+"ishit_lockon.txt");
            unlink(m_basedir+"stat.txt");
            unlink(m_basedir+"ishit_lockoff.txt");
            unlink(m_basedir+"outfile.txt");
            /////////////////////////////////////////////////////////

            FileInfo fileInfo = new FileInfo( "fetch.pl" );
            // The presence of fetch.pl in the working directory decides server (not client) versus
            // client mode for the rest of the run.
            if( fileInfo.Exists ){
                FLSingleton.setIsClient( false );
            }
            else{
               FLSingleton.setIsClient( true );
            }
            
            if( !FLSingleton.getIsClient() ){
		        // The third argument overwrites any earlier copy in the work folder.
		        File.Copy( "fetch.pl", m_basedir+"fetch.pl", true );
            }
            
			//////////////////////////////////////////////////////////////
			this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
			
			// Same visitor pass as in the other constructor path.
			FLSingleton fLS = FLSingleton.getInstance();
			fLS.getAutoStatusElements().accept( m_visitor );

            m_NoConnectedPortList = new ArrayList();
            m_MtkLoggerPortList = new ArrayList();
            m_UserInfoList = new ArrayList();

            // In server mode every running viewer process is killed and awaited before one new
            // instance is started with " /h /t ", so exactly one started by this form remains.
            if( ! FLSingleton.getIsClient() ){
                System.Diagnostics.Process[] psArray = System.Diagnostics.Process.GetProcessesByName( m_viewer );
                foreach (System.Diagnostics.Process p in psArray) {
                    p.Kill();
                    p.WaitForExit();
                }
                Process.Start( m_viewer, " /h /t " );
            }

            ////////////////////////////////////////////////////////////////////
            // コマンドラインを分析し、ダウンロード、初期化、
            // 有効にするデータの分析を行う
            //
            {
				string[] argArray = Environment.GetCommandLineArgs();
				
				int argScan = 0;
				int mode = 0;
				
				string loggerId = "";
				
				SerialPortV initSerialForm, dlSerialForm;
                SerialPortVClient initSerialFormClient, dlSerialFormClient;

				// The first element is the executable path; it is stored for spawning children and
				// for the singleton.
				foreach( string seg in argArray ){
					if( argScan == 0 ){  // exeが入っている

						m_exepath = seg;
                        FLSingleton.getInstance().setExePath( seg );
						argScan++;
						continue;
					}

					// ファイル名プレフィックス
					if( seg == "-g" ){
						// Flag tokens only set mode and never reach the switch, so a flag followed
						// by another flag simply replaces the mode.
						mode = 1;
						continue;
					}
					// 初期化のみ
					if( seg == "-i" ){
						mode = 2;
						continue;
					}
					if( seg == "-ig" ){
						mode = 3;
						continue;
					}
					if( seg == "-r" ){
						mode = 10;
						continue;
					}

					// Tokens before any flag are ignored.
					if( mode == 0 )
						continue;
						
					switch( mode ){
						// The token is the logger number. It becomes the file name prefix with a
						// trailing comma, e.g. "12" gives "12,", and certain literal numbers also
						// set singleton flags. mode then becomes 4, so the next token is taken as
						// the COM port to download from.
						case 1: // ロガーの番号指定
							try{
								FLSingleton.getInstance().setFileNamePrefix( seg + "," );
                                loggerId = seg;
                                if( seg == "373" ){
                                    if( DebugMode ) Log.d("Form1  init  373 ");
                                    FLSingleton.setIsAnalyzerClient( true );
                                }
								if( seg == "3734" ){
                                    if( DebugMode ) Log.d("Form1  init  3734 ");
                                    FLSingleton.getInstance().setSpecS();
								}
								if( seg == "3733" ){
                                    if( DebugMode ) Log.d("Form1  init  3733 ");
                                    FLSingleton.setIsAnalyzerClient( true );
                                    FLSingleton.setIsGetMacOnly( true );
								}
								if( seg == "37343" ){
                                    if( DebugMode ) Log.d("Form1  init  37343 ");
                                    FLSingleton.getInstance().setSpecS();
                                    isDongle = true;
				                }
								mode = 4;
							}
							catch( Exception ex ){
								// Any exception is appended with a timestamp to dp3debug.txt on
								// the desktop in code page 932 and then shown in a message box;
								// the same pattern repeats in each case below.
								string comFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								comFile += "\\dp3debug.txt";
								
								StreamWriter sw = new StreamWriter( comFile, true, Encoding.GetEncoding( 932 ) );
								DateTime dt_ = DateTime.Now;
								
								sw.WriteLine( dt_.ToString());
								sw.WriteLine( ex.ToString()); // エラーの原因となったメッセージ
								sw.WriteLine(" ");
					            sw.Close();
					            
								MessageBox.Show(ex.ToString());
							}
							// Skips the mode reset at the bottom of the loop so mode 4 survives to
							// the next token.
							continue;
					        
					    case 2: // ロガー番号は指定つかず
							try{
									// The token is the port; it is upper-cased and opened at
									// 115200 baud, with SerialPortV in server mode and
									// SerialPortVClient in client mode.
									notifyIcon1.Visible = false;
                                    if( ! FLSingleton.getIsClient() ){
					                    initSerialForm = new SerialPortV();
					                    initSerialForm.Text = seg.ToUpper() + " のGPSを初期化しています。";
					                    initSerialForm.doAutoInit( seg.ToUpper(), "115200" );
					                    initSerialForm.ShowDialog();
					                }
					                else{
					                    initSerialFormClient = new SerialPortVClient();
					                    initSerialFormClient.Text = seg.ToUpper() + " のGPSを初期化しています。";
					                    initSerialFormClient.doAutoInit( seg.ToUpper(), "115200" );
					                    initSerialFormClient.ShowDialog();
					                }


									// After the dialog closes the app exits on the next tick;
									// setMode(2) here marks an init run, where the download cases
									// use 1.
									m_isEnd = 1;
									timer1.Interval = 20 ;
				                    timer1.Enabled = true ;
			                        FLSingleton.getInstance().setMode( 2 );
			                        this.WindowState = FormWindowState.Minimized;
							}
							catch( Exception ex ){
								string comFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								comFile += "\\dp3debug.txt";
								StreamWriter sw = new StreamWriter( comFile, true, Encoding.GetEncoding( 932 ) );
								DateTime dt_ = DateTime.Now;
								
								sw.WriteLine( dt_.ToString());
								sw.WriteLine( ex.ToString()); // エラーの原因となったメッセージ
								sw.WriteLine(" ");
					            sw.Close();
					            
								MessageBox.Show(ex.ToString());
							}
					        break;
					           
						case 3: // 全フィールドの指定あり
                            FLSingleton.getInstance().setFileNamePrefix(seg + ",");
								loggerId = seg;
								// Like mode 1, but mode 6 makes the next token the port for a
								// combined download-and-init; setAutoMode is applied first.
								mode = 6;
                            FLSingleton.getInstance().setAutoMode();
					        continue;

					    case 4 : // ロガー番号は指定つかず。ダウンロードのみの機能
							try{
				                if( DebugMode ) Log.d("Form1  init  case4 ");
									notifyIcon1.Visible = false;
                                    if( ! FLSingleton.getIsClient() ){
				                        if( DebugMode ) Log.d("Form1  init  case4 getIsClient ");
					                    // Download runs modally; when the dialog closes the exit
					                    // is scheduled the same way as in the init case.
					                    dlSerialForm = new SerialPortV();
					                    dlSerialForm.Text = "ロガー番号 " + loggerId + " のデータをダウンロードしています";
					                    dlSerialForm.doAutoDownload( seg.ToUpper(), "115200" );
				                        if( DebugMode ) Log.d("Form1  init  case4 getIsClient ShowDialog");
					                    dlSerialForm.ShowDialog();
				                        if( DebugMode ) Log.d("Form1  init  case4 getIsClient ShowDialog done");
					                }
					                else{
					                    dlSerialFormClient = new SerialPortVClient();

					                    Form1.dlSerialForm = dlSerialFormClient;
					                    dlSerialFormClient.Text = "データをダウンロードしています";
					                    dlSerialFormClient.doAutoDownload( seg.ToUpper(), "115200" );
				                        if( DebugMode ) Log.d("Form1  init  case4 !getIsClient ShowDialog");
					                    dlSerialFormClient.ShowDialog();
				                        if( DebugMode ) Log.d("Form1  init  case4 !getIsClient ShowDialog done");
					                }

									m_isEnd = 1;
									timer1.Interval = 20 ;
				                    timer1.Enabled = true ;
			                        FLSingleton.getInstance().setMode( 1 );
			                        this.WindowState = FormWindowState.Minimized;
							}
							catch( Exception ex ){
								string comFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								comFile += "\\dp3debug.txt";
								StreamWriter sw = new StreamWriter( comFile, true, Encoding.GetEncoding( 932 ) );
								DateTime dt_ = DateTime.Now;
								
								sw.WriteLine( dt_.ToString());
								sw.WriteLine( ex.ToString()); // エラーの原因となったメッセージ
								sw.WriteLine(" ");
					            sw.Close();
					            
								MessageBox.Show(ex.ToString());
							}
					        break;
					    case 5: // ロガー番号は指定つかず
							try{
									notifyIcon1.Visible = false;

                                    if( ! FLSingleton.getIsClient() ){
					                    initSerialForm = new SerialPortV();
					                    initSerialForm.Text = "ロガー番号 " + loggerId + " のGPSを初期化しています。";
					                    initSerialForm.doAutoInit( seg, "115200" );
					                    initSerialForm.ShowDialog();
					                }
					                else{
					                    initSerialFormClient = new SerialPortVClient();
					                    initSerialFormClient.Text = "GPSを初期化しています。";
					                    initSerialFormClient.doAutoInit( seg, "115200" );
					                    initSerialFormClient.ShowDialog();
					                }

									m_isEnd = 1;
									timer1.Interval = 20 ;
				                    timer1.Enabled = true ;
			                        FLSingleton.getInstance().setMode( 2 );
			                        this.WindowState = FormWindowState.Minimized;
							}
							catch( Exception ex ){
								string comFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								comFile += "\\dp3debug.txt";
								StreamWriter sw = new StreamWriter( comFile, true, Encoding.GetEncoding( 932 ) );
								DateTime dt_ = DateTime.Now;
								
								sw.WriteLine( dt_.ToString());
								sw.WriteLine( ex.ToString()); // エラーの原因となったメッセージ
								sw.WriteLine(" ");
					            sw.Close();
					            
								MessageBox.Show(ex.ToString());
							}
					        break;
					    case 6: // csv_binaryとmtkinitの一括処理
							try{
									notifyIcon1.Visible = false;

                                    if( ! FLSingleton.getIsClient() ){
					                    SerialPortV initDlSerialForm = new SerialPortV();
					                    initDlSerialForm.TopLevel = true;
					                    // The dialog is placed at screen position 480,0 before it
					                    // is shown.
					                    initDlSerialForm.SetDesktopLocation( 480, 0 );

					                    initDlSerialForm.Text = "ロガー番号 " + loggerId + " のデータをダウンロードしています";
					                    initDlSerialForm.doAutoDownloadAndInit( seg.ToUpper(), "115200" );
					                    
					                    initDlSerialForm.ShowDialog();
					                }
					                else{
					                    SerialPortVClient initDlSerialFormClient = new SerialPortVClient();
					                    initDlSerialFormClient.TopLevel = true;
					                    initDlSerialFormClient.SetDesktopLocation( 480, 0 );
					                    
					                    initDlSerialFormClient.Text = "ロガー番号 " + loggerId + " のデータをダウンロードしています";
					                    initDlSerialFormClient.doAutoDownloadAndInit( seg.ToUpper(), "115200" );
					                    
					                    initDlSerialFormClient.ShowDialog();
					                }
					                // The upper-cased port name is stored as the batch COM name
					                // after the dialog closes.
					                FLSingleton.getInstance().setBatchComName( seg.ToUpper() );
				

									m_isEnd = 1;
									timer1.Interval = 20 ;
				                    timer1.Enabled = true ;
			                        FLSingleton.getInstance().setMode( 1 );
			                        this.WindowState = FormWindowState.Minimized;
							}
							catch( Exception ex ){
								string comFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								comFile += "\\dp3debug.txt";
								StreamWriter sw = new StreamWriter( comFile, true, Encoding.GetEncoding( 932 ) );
								DateTime dt_ = DateTime.Now;
								
								sw.WriteLine( dt_.ToString());
								sw.WriteLine( ex.ToString()); // エラーの原因となったメッセージ
								sw.WriteLine(" ");
					            sw.Close();
					            
								MessageBox.Show(ex.ToString());
							}
					        break;
					        
					    // Stores the registration word token; no dialog is shown and nothing is
					    // scheduled.
					    case 10:
							strLogerRegistWord = seg;
							mode = 0;
					        break;
					}
					// Resets after every case that ended with break, so the next token must be a
					// flag again.
					mode = 0;			
				}
				
				// Only when no task scheduled an exit does the form hide from the taskbar and
				// respond to tray-icon double-clicks.
				if( m_isEnd == 0 ){
			        this.ShowInTaskbar = false ;
					this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler( this.notifyIcon1_MouseDoubleClick );
				}
			}
		}
		
		/// <summary>
		/// Deletes the file if it exists; a missing file is not an error.
		/// </summary>
		private void unlink( string file ){
			FileInfo fileInfo = new FileInfo(file);
            if (fileInfo.Exists){
				File.Delete( file );
			}
		}
		
        /// <summary>
        /// Restores the window from the tray; Form1_SizeChanged then hides the tray icon again.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Visible = true ;
            this.WindowState = FormWindowState.Normal ;
        }

        /// <summary>
        /// Minimising hides the window and leaves only the tray icon; any other state does the
        /// reverse. Only old_Form1 hooks this handler.
        /// </summary>
        private void Form1_SizeChanged(object sender, System.EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Visible = false;
                this.notifyIcon1.Visible = true;
            }
            else
            {
                this.Visible = true;
                this.notifyIcon1.Visible = false;
            }
        }

        /// <summary>
        /// Meant to run with no loggers attached: every port seen now is stored as a non-logger
        /// port. It then enables the other controls.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            textBox1.AppendText("ロガー以外のポートをチェックします。\r\n");
            
            // Clearing first makes a second press replace the list rather than add to it.
            m_NoConnectedPortList.Clear();
            SerialPortMdl models = new SerialPortMdl();
            String[] portlist = models.getSerialPortList();
            for( int i = 0; i < portlist.Length; i++ ){
                m_NoConnectedPortList.Add( portlist[i] );
                textBox1.AppendText( portlist[i] + "\r\n" );
            }
            textBox1.AppendText( "ロガー以外のポートは以上と判定しました。\r\n" );

            // A new PrintDocument's PrinterSettings name the default printer, which is only
            // reported here.
            PrintDocument pd = new PrintDocument();
            string defaultPrinterName = pd.PrinterSettings.PrinterName;
            textBox1.AppendText( "通常使用するプリンタは " + defaultPrinterName + " です。" );
            
            button2.Enabled = true;
            button3.Enabled = true;
            checkBox_readAndErase.Enabled = true;
        }

        
        ///////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////
		private void seekComPort(){
		    // ロガーの入力中にクリーンアップを予防
		    GC.Collect( 1 );
		    
		    // Runs on a timer tick when idle. It offers each new, non-excluded port for a logger
		    // number, or in automatic mode adds it with logger number 0 without asking. Then it
		    // drops entries whose port has been unplugged and returns m_status to idle at the end.
		    m_status = ST_WAIT_TO_INPUT;
		    
            // Get All Ports.
            SerialPortMdl models = new SerialPortMdl();
            String[] portlist = models.getSerialPortList();
            for( int i = 0; i < portlist.Length; i++ ){
				// 立上り時に検出してしまったポートはスキップ
				bool isExist = false;
                // Null checks let the loop run even if the lists were never created.
                for( int j = 0;
                         m_NoConnectedPortList != null && j < m_NoConnectedPortList.Count;
                         j++ ){
					if( portlist[i] == (string)m_NoConnectedPortList[j] ){
						isExist = true;
						break;
					}
				}
				if( isExist )
					continue;

				// 既出ポートはスキップ
				isExist = false;
                for( int j = 0; m_UserInfoList != null && j < m_UserInfoList.Count; j++ ){
					if( portlist[i] == ((UserInfo)m_UserInfoList[j]).getComPort() ){
						isExist = true;
						break;
					}
				}
				if( isExist )
					continue;


				Form_UserInfo userInfo = new Form_UserInfo();
				userInfo.Text = portlist[i] + "のロガー番号入力";

                // In automatic mode no dialog is shown. Otherwise a port is added only on OK, so
                // after Cancel the same port is offered again on the next tick.
                if( checkBox_readAndErase.Checked ){
                    UserInfo	newUserInfo = new UserInfo();
                    newUserInfo.setLoggerId( 0 );
                    newUserInfo.setComPortName( portlist[i] );
                    m_UserInfoList.Add( newUserInfo );
                }
                else if( userInfo.ShowDialog() == DialogResult.OK ){
                    // The dialog supplies the user fields; the port name is attached here.
                    UserInfo	newUserInfo = userInfo.getResult();
                    newUserInfo.setComPortName( portlist[i] );
                    m_UserInfoList.Add( newUserInfo );
                }
            }
            
            // Unplugged entries are collected first and removed afterwards, so the index loop over
            // m_UserInfoList never sees the list shrink under it.
            ArrayList removeList = new ArrayList();
            for( int i = 0; m_UserInfoList != null && i < m_UserInfoList.Count; i++ ){
				bool	isConnected = false;
				for( int j = 0; j < portlist.Length; j++ ){
					if( portlist[j] == ((UserInfo)m_UserInfoList[i]).getComPort() ){
						isConnected = true;
						break;
					}
				}
				if( ! isConnected )
					removeList.Add( m_UserInfoList[i] );
			}
            
            for( int i = 0; removeList != null && i < removeList.Count; i++ ){
	            // Releases the singleton's port record as well as the list entry; the log line
	            // tells the operator which port went away.
	            FLSingleton.getInstance().removeSerialPort(((UserInfo)removeList[i]).getComPort());
				textBox1.AppendText(((UserInfo)removeList[i]).getComPort() + "が外されました。\r\n");
				m_UserInfoList.Remove( removeList[i] );
			}
			
			m_status = ST_NO_TASK;
		}

		/// <summary>
		/// Starts one child process for each UserInfo still in ST_INIT. It marks each entry first
		/// as downloading and then as waiting to purge, so an entry is started only once while its
		/// port stays plugged in.
		/// </summary>
		private void fetchLoggerTask(){
		
		    // Does nothing once an exit is scheduled, while a port scan or its dialog is open, or
		    // while an earlier call is still looping.
		    if( m_isEnd == 1 ){
				return;
			}
			// 新しいロガーを探索中はタスクを取り扱わない
			if( m_status != ST_NO_TASK ){
				return;
			}
			// フェッチしている最中はタスクを取り扱わない
			if( m_fetchStatus != ST_NO_TASK ){
				return;
			}
			
			m_fetchStatus = ST_CHECK_NEW_TASK;
			
			///////////////////////////////////////////////////////////////////////
			for( int i = 0; i < m_UserInfoList.Count; i++ ){
				UserInfo userInfo = (UserInfo)m_UserInfoList[i];
				
				int	status = userInfo.getStatus();
				switch( status ){
					// Status is set before the process starts, so a tick arriving during
					// WaitForExit below skips this entry.
					case UserInfo.ST_INIT: // 起動直後

                        ((UserInfo)m_UserInfoList[i]).setStatus( UserInfo.ST_DOWNLOADING );


                        FLSingleton flSingleton_ = FLSingleton.getInstance();
						// Registers the entry's port in the singleton at 115200 baud; the child is
						// then given getPrevComPortNo() from the singleton rather than the
						// UserInfo port name.
						flSingleton_.setDummyPortInfo( "115200", userInfo.getComPort() );

						// The prefix joins user name, e-mail and car type with commas, each
						// followed by one, e.g. "A,a@x,C,".
						flSingleton_.setFileNamePrefix( userInfo.getUserName() + "," + userInfo.getEmail() + "," + userInfo.getCarType() + "," );

                        Process p ;


                        if( checkBox_readAndErase.Checked ){
                            // Automatic mode runs "-ig id port" and blocks the UI thread until
                            // that child exits, then starts "-i port" for erasing without waiting.
                            // Otherwise a single "-g id port" child is started and not waited on.
                            p = Process.Start( m_exepath, " -ig " + userInfo.getLoggerId() + " " + flSingleton_.getPrevComPortNo() );
                            p.WaitForExit();
                            Process.Start( m_exepath, " -i " + flSingleton_.getPrevComPortNo() );
                        }
                        else{
                            p = Process.Start( m_exepath, " -g " + userInfo.getLoggerId() + " " + flSingleton_.getPrevComPortNo() );
                        }
                        // The singleton's record for the port is dropped right after the child
                        // starts; the UserInfo entry stays until the port disappears.
                        flSingleton_.removeSerialPort( userInfo.getComPort() );
			
                        ((UserInfo)m_UserInfoList[i]).setStatus( UserInfo.ST_WAIT_TO_PARGE );
						
						break;
					default:
						break;
				}
			}
			m_fetchStatus = ST_NO_TASK;
		}
		
		/// <summary>
		/// Each tick exits if requested, scans ports only when idle, then starts pending tasks;
		/// fetchLoggerTask rechecks its own guards.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			
			if( m_isEnd == 1 ){
				System.Windows.Forms.Application.Exit();
				return;
			}
			
			if( m_status == ST_NO_TASK ){
				seekComPort();
			}
			
			fetchLoggerTask();
			

		}

		/// <summary>
		/// Toggles port polling at one-second ticks. While polling, button2 is disabled so bulk
		/// init cannot run at the same time.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e){
			timer1.Interval = 1000 ;
			timer1.Enabled = ! timer1.Enabled;
			
			if( timer1.Enabled ){
				textBox1.AppendText("[START]GPS新規接続認識を開始しました。\n");
				button3.Text = "[STOP]3.GPSの接続受付を停止する";
				button2.Enabled = false;
			}
			else{
				textBox1.AppendText("[STOP]GPS新規接続認識を停止しました。\n");
				button3.Text = "3.GPSの接続受付を開始する";
				button2.Enabled = true;
			}
				
			// Also clears the ST_WAIT_TO_INPUT left behind by button2_Click, which lets
			// seekComPort run again.
			m_status = ST_NO_TASK;
		}

		/// <summary>
		/// After confirmation, each port not recorded by button1 is initialised. It is handled
		/// in-process if the singleton already holds a serial port instance, otherwise by a child
		/// started with "-i port". m_status is left at ST_WAIT_TO_INPUT, so no port scan runs until
		/// polling is started again.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e){
			
			if( MessageBox.Show( "消去と5Hz設定を行ってよろしいでしょうか。(デジスパイス社のロガーには行わないでください)",
                                 "初期化の確認", 
                                 MessageBoxButtons.OKCancel, 
                                 MessageBoxIcon.Question,
                                 MessageBoxDefaultButton.Button1) 
                                 == DialogResult.Cancel){
	            return;
	        }
	        
			m_status = ST_WAIT_TO_INPUT;
			
            // Get All Ports.
            SerialPortMdl models = new SerialPortMdl();
            String[] portlist = models.getSerialPortList();
            for( int i = 0; i < portlist.Length; i++ ){
				// 立上り時に検出してしまったポートはスキップ
				bool isExist = false;
                for( int j = 0; j < m_NoConnectedPortList.Count; j++ ){
					if( portlist[i] == (string)m_NoConnectedPortList[j] ){
						isExist = true;
						break;
					}
				}
				if( isExist )
					continue;
				
				SerialPortV initSerialForm;
                FLSingleton fLS = FLSingleton.getInstance();
                // The in-process path uses SerialPortV(0) and waits for its dialog; the
                // child-process path returns at once and the loop continues with the next port.
                if( fLS.getSerialPortInstanceNum() > 0 ){
					initSerialForm = new SerialPortV( 0 );
					initSerialForm.doAutoInit( portlist[i], "115200" );
				    initSerialForm.ShowDialog();
				}
				else{
				    Process.Start( m_exepath, " -i " + portlist[i] );
				}
		        // The port is released in the singleton whichever path handled it.
		        fLS.removeSerialPort( portlist[i] );
			}
		}

		private void 終了ToolStripMenuItem_Click(object sender, System.EventArgs e){
			this.notifyIcon1.Visible = false ;//notifyIcon1 をクリックしてもアイコンが現れないようにする
			System.Windows.Forms.Application.Exit();//Form1 を閉じる
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Tray menu counterpart of the double-click restore.
		/// </summary>
		private void hToolStripMenuItem_Click(object sender, System.EventArgs e){
			this.Visible = true ;
			this.notifyIcon1.Visible = false ;//notifyIcon1 をクリックしてもアイコンが現れないようにする
            this.WindowState = FormWindowState.Normal ;
		}

        /// <summary>
        /// Automatic mode disables all three buttons and starts polling; unchecking enables them
        /// and stops it. button2's state is then set again together with button3's caption.
        /// </summary>
        private void checkBox_readAndErase_CheckedChanged(object sender, EventArgs e)
        {
			if (checkBox_readAndErase.Checked)
            {
                button1.Enabled = false;
                button2.Enabled = false;
                button3.Enabled = false;
            }
            else
            {
                button1.Enabled = true;
                button2.Enabled = true;
                button3.Enabled = true;
            }
            timer1.Interval = 1000;
            timer1.Enabled = checkBox_readAndErase.Checked;

			if( timer1.Enabled ){
				textBox1.AppendText("[START]GPS新規接続認識を開始しました。\n");
				button3.Text = "[STOP]3.GPSの接続受付を停止する";
				button2.Enabled = false;
			}
			else{
				textBox1.AppendText("[STOP]GPS新規接続認識を停止しました。\n");
				button3.Text = "3.GPSの接続受付を開始する";
				button2.Enabled = true;
			}

            // Lets the next tick start a scan right away.
            m_status = ST_NO_TASK;

        }
	}
}
