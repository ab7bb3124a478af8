namespace QuavoZa.Serial.TsiLogger
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// State, logger answers and queues of one logger connection. The window's DataContext, and
    /// serialised with XmlSerializer into the debug package: the queues are [XmlIgnore] and are
    /// copied into _resQueue/_debugQueue by prepareSirializ.
    /// </summary>
    public class VmConnectStatus
    {
        public enum OperationState
        {
            NOOP, PORT_CHECK, LOGGER_CHECK, LICENSE_CHECK, PRE_OPERATION, LOAD_STATUS, LOAD_CONFIG,
            LOAD_DATA, LOGGER_INIT, POST_OPERATION, CLOSE, FINISH, ERROR, ERROR_NO_LICENSE
        }

        private static readonly Dictionary<OperationState, string> jp = new Dictionary<OperationState, string>
        {
            { OperationState.NOOP, "待機中" },
            { OperationState.PORT_CHECK, "ポートを確認しています" },
            { OperationState.LOGGER_CHECK, "ロガーを確認しています" },
            { OperationState.LICENSE_CHECK, "ライセンスを確認しています" },
            { OperationState.PRE_OPERATION, "準備しています" },
            { OperationState.LOAD_STATUS, "状態を取得しています" },
            { OperationState.LOAD_CONFIG, "設定を取得しています" },
            { OperationState.LOAD_DATA, "ログを取得しています" },
            { OperationState.LOGGER_INIT, "ロガーを初期化しています" },
            { OperationState.POST_OPERATION, "終了処理をしています" },
            { OperationState.CLOSE, "切断しました" },
            { OperationState.FINISH, "完了しました" },
            { OperationState.ERROR, "エラーが発生しました" },
            { OperationState.ERROR_NO_LICENSE, "このロガーのライセンスが見つかりません。" },
        };

        public OperationState opType { get; set; } = OperationState.NOOP;
        public string opTypeJp { get { return jp[opType]; } }
        public string portname { get; set; } = "";
        public bool isStartBtnEnable { get; set; } = true;
        public int retry { get; set; }
        /// <summary>
        /// Settings the last CmdSet.CONFIG_CMD_DALROTRO_CFG_SET had to write.
        /// </summary>
        public int cmdTotalNum { get; set; }
        /// <summary>
        /// Commands acknowledged since the last clearAllQueue.
        /// </summary>
        public int cmdDoneNum { get; set; }

        // the logger's answers, filled by CmdSet.updateVmConnectStatus
        public string loggerModel { get; set; } = "";
        public string loggerGL770_Version { get; set; } = "";
        public string loggerGL770_Serial { get; set; } = "";
        public string loggerMacAdr { get; set; } = "";
        public string loggerLogFormat { get; set; } = "";

        [XmlIgnore]
        public Queue<Cmd> cmdQueue { get; private set; } = new Queue<Cmd>();
        [XmlIgnore]
        public Queue<string> resQueue { get; private set; } = new Queue<string>();
        [XmlIgnore]
        public Queue<byte[]> binQueue { get; private set; } = new Queue<byte[]>();
        private readonly Queue<string> debugQueue = new Queue<string>();

        public string[] _resQueue;
        public string[] _debugQueue;

        /// <summary>
        /// Adds a trace line; the port probe threads call it together.
        /// </summary>
        public void d(string msg)
        {
            lock (debugQueue)
            {
                debugQueue.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff ") + msg);
            }
        }

        /// <summary>
        /// Empties the command, reply and block queues; the trace is kept for the debug package.
        /// </summary>
        public void clearAllQueue()
        {
            cmdQueue.Clear();
            resQueue.Clear();
            binQueue.Clear();
            cmdDoneNum = 0;
        }

        public void doneCmd()
        {
            cmdDoneNum++;
        }

        public void prepareSirializ()
        {
            _resQueue = resQueue.ToArray();
            lock (debugQueue)
            {
                _debugQueue = debugQueue.ToArray();
            }
        }

        public void disposerSirializ()
        {
            _resQueue = null;
            _debugQueue = null;
        }
    }
}
