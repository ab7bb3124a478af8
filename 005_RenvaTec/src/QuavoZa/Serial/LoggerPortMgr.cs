/*
 * Drives GPS loggers over serial ports: it finds ports that answer a probe, then runs staged
 * command sequences to read settings, download log data, initialise or factory-reset a logger, and
 * turns the collected replies into binary output. Every operation builds a fresh port object
 * through createSerialInstance, has CmdSet load commands into the VmConnectStatus command queue,
 * and drains that queue with loggerTask, which passes each Cmd the port and stops at the first
 * failure. Replies build up in the status object's resQueue and binQueue, which saveDp3Binary and
 * saveTsiBinary read afterwards, so those must run after loadLoggerData on the same status object.
 * Licence gating compares a model-dependent identifier against a list the caller supplies.
 */
namespace QuavoZa.Serial
{
    using RenvaTec;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using QuavoZa.Serial.TsiLogger;

    public class LoggerPortMgr
    {

        public const string KEYWORD_747PROS_ACTIVE = "_747proS_";
        /// <summary>
        /// Fallback factory, consulted only when building seriType yields null.
        /// </summary>
        private readonly ISerialPortProvider provider;

        /// <summary>
        /// seriType must be a concrete ISerialPort type with a public parameterless constructor,
        /// because createSerialInstance builds it with Activator.CreateInstance and casts the
        /// result.
        /// </summary>
        public LoggerPortMgr(Type seriType, ISerialPortProvider provider = null)
        {
            this.seriType = seriType;
            this.provider = provider;
        }

        /// <summary>
        /// Holds the ports that answered the probe in updateLoggerPortNameList, in the order their
        /// worker threads finished; worker threads add to it under a lock on the queue itself.
        /// </summary>
        public Queue<string> portList { get; private set; } = new Queue<string>();
        public List<string> portNameList { get; private set; } = new List<string>();
        /// <summary>
        /// Probes every port the port object reports, each on its own thread, and leaves the ports
        /// that answer in portList instead of returning them. Ports named in ftdiPortList are
        /// opened at 500000 baud, all others at 115200. vmStatus only receives debug text and may
        /// be null.
        /// </summary>
        public void updateLoggerPortNameList(VmConnectStatus vmStatus = null, List<string> ftdiPortList = null)
        {
            if (vmStatus != null)
            {
                vmStatus.d("Enter updateLoggerPortNameList");
            }

            var portNameList = new List<string>();

            if (vmStatus != null)
            {
                vmStatus.d("Create serial instance");
            }

            var seri = createSerialInstance(vmStatus);

            if (vmStatus != null)
            {
                vmStatus.d("Create serial instance done");
            }

            if (seri == null)
            {
                if (vmStatus != null)
                {
                    vmStatus.d("instance is null");
                }

                // On this early return portList is not cleared, so it keeps the result of the
                // previous call.
                return;
            }
            else
            {
                if (vmStatus != null)
                {
                    vmStatus.d("instance avairable");
                }
            }

            // The local list is replaced by the port object's list; the empty list created above
            // is discarded.
            portNameList = seri.GetSerialPortList();


            if (vmStatus != null)
            {
                vmStatus.d("port list size:" + portNameList.Count);
            }

            foreach (var p in portNameList)
            {
                if (vmStatus != null)
                {
                    vmStatus.d("port: " + p);
                }
            }

            // Cleared before any worker starts, so stale entries from an earlier call cannot mix
            // with new hits.
            portList.Clear();

            // Probe sent to every port and the text a matching reply must contain.
            var cmd = "$PTSI000,TSI*4C";
            var tsiKeyword = "PTSI001";

            var taskList = new List<Thread>();

            foreach (var port in portNameList)
            {
                Platform.console("check port : " + port);

                if (vmStatus != null)
                {
                    vmStatus.d("start check port: " + port);
                }

                // One thread per port. The lambda captures the foreach variable, which C# creates
                // anew on each iteration, so every thread probes its own port name.
                var task = new Thread(() =>
                {
                    var s = createSerialInstance(vmStatus);
                    // Example: with ftdiPortList containing "COM5", the thread for COM5 uses
                    // 500000 and every other port uses 115200.
                    UInt32 bps = 115200;

                    if (ftdiPortList != null && ftdiPortList.Contains(port))
                    {
                        bps = 500000;
                    }

                    // A port that fails to open ends its thread without being added to portList.
                    if (false == s.OpenSerial8N1(port, bps))
                    {
                        Platform.console("cannot open " + port);
                        if (vmStatus != null)
                        {
                            vmStatus.d("cannot open : " + port);
                        }
                        return;
                    }

                    s.WriteLine(cmd);
                    Platform.console(cmd);

                    var start = DateTime.Now;
                    bool ok = false;
                    // The probe is repeated after each empty or non-matching line, with a 100 ms
                    // pause, until a match or until 6 seconds have passed since the first send, so
                    // a device that misses an early probe can still answer a later one.
                    while ((DateTime.Now - start).TotalSeconds < 6)
                    {
                        var line = s.ReadLine(1000);

                        if (line == null || line.Length == 0)
                        {
                            Platform.console("goto");
                            if (vmStatus != null)
                            {
                                vmStatus.d("port: " + port + " goto");
                            }
                        }
                        else
                        {
                            Platform.console("line: " + line);

                            if (vmStatus != null)
                            {
                                vmStatus.d("port: " + port + " line: " + line);
                            }

                            Platform.console(tsiKeyword);

                            // A substring match, so any line that contains the keyword counts as a
                            // hit, whatever else it holds.
                            if (line.Contains(tsiKeyword))
                            {
                                if (vmStatus != null)
                                {
                                    vmStatus.d("port: " + port + " hit");
                                }
                                ok = true;
                                break;
                            }
                        }

                        s.WriteLine(cmd);
                        Platform.console(cmd);
                        Thread.Sleep(100);

                    }
                    // The port is closed on both outcomes before the result is recorded.
                    s.Close();

                    if (ok)
                    {
                        // Several threads can enqueue at once and Queue<T> is not thread-safe, so
                        // additions are serialised on the queue object.
                        lock (portList)
                        {
                            portList.Enqueue(port);
                        }
                    }
                    return;
                });

                taskList.Add(task);
                task.Start();
            }

            // Threads are joined one after another, each for at most 15 seconds; a thread still
            // running when its wait ends keeps going and can still add to portList after this
            // method returns.
            foreach (var task in taskList)
            {
                try
                {
                    task.Join(15000);
                }
                catch (Exception)
                {
                    if (vmStatus != null)
                    {
                        vmStatus.d("exception at waiting taskList");
                    }
                }
            }


            if (vmStatus != null)
            {
                vmStatus.d("return updateLoggerPortNameList");
            }
        }

        /// <summary>
        /// Runs detect, auth and get-config against a status object created here, then lets CmdSet
        /// update that object from the replies; vmStatus is only given to the port and receives
        /// debug text.
        /// </summary>
        public void getLoggerSetting(string portname, VmConnectStatus vmStatus = null)
        {
            if (vmStatus != null)
            {
                vmStatus.d("Enter  getLoggerSetting");
            }

            var seri = createSerialInstance(vmStatus);

            seri.OpenSerial8N1(portname, 115200);
            var viewModel = new VmConnectStatus();

            // 1st
            Platform.console("1. Check product name");
            // Each CmdSet call only queues commands into viewModel.cmdQueue; the loggerTask call
            // that follows sends them, so the two must stay paired and in this order.
            CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 2nd
            Platform.console("2. Check id");
            CmdSet.LOAD_CMD_TSI_AUTH(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // Get Config
            Platform.console("3. Get config");
            CmdSet.CONFIG_CMD_TSI_GET_CONFIG(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            CmdSet.updateVmConnectStatus(ref viewModel);

            seri.Close();
        }
        /// <summary>
        /// Runs the download as stages, setting opType before each one so observers of viewModel
        /// can follow progress. Replies collect in viewModel for saveDp3Binary or saveTsiBinary.
        /// With protectEnable false the licence check is skipped; startBaud sets the opening speed.
        /// </summary>
        public void loadLoggerData(string portname, List<string> macList, VmConnectStatus viewModel, Boolean protectEnable = true, UInt32 startBaud = 115200)
        {
            viewModel.d("Enter loadLoggerData");
            // Empties the queues so replies from an earlier run cannot end up in the saved binary.
            viewModel.clearAllQueue();

            // Installs a new GPS composite in the shared singleton; saveDp3Binary later reads that
            // same object, which ties the two calls together through global state.
            var astop = TellaVia.FLSingleton.getInstance().getAutoStatusElements();
            astop.m_gpsComposit = new TellaVia.AsGpsComposit();

            viewModel.opType = VmConnectStatus.OperationState.NOOP;
            var seri = createSerialInstance(viewModel);

            seri.OpenSerial8N1(portname, startBaud);

            viewModel.portname = portname;

            // 1st
            viewModel.opType = VmConnectStatus.OperationState.LOGGER_CHECK;
            Platform.console("1. Check product name");
            if (viewModel != null)
            {
                viewModel.d("loadLoggerData 1. Check product name");
            }

            CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 2nd
            viewModel.opType = VmConnectStatus.OperationState.LICENSE_CHECK;
            Platform.console("2. Check status");
            if (viewModel != null)
            {
                viewModel.d("loadLoggerData 2. Check status");
            }

            CmdSet.LOAD_CMD_TSI_AUTH(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // When the check fails, checkIsAuthenticatedLogger has already set opType to
            // ERROR_NO_LICENSE, and the port is closed before returning.
            if (true == protectEnable)
            {
                if (viewModel != null)
                {
                    viewModel.d("loadLoggerData protect Enable");
                }

                if (false == checkIsAuthenticatedLogger(viewModel, macList))
                {
                    seri.Close();
                    seri = null;

                    Platform.console("[ERROR] Authentication error. Logger info not found ...");
                    if (viewModel != null)
                    {
                        viewModel.d("Authentication error. Logger info not found");
                    }

                    return;
                }
            }

            // 3rd pre
            viewModel.opType = VmConnectStatus.OperationState.PRE_OPERATION;
            Platform.console("3. Pre operation");
            if (viewModel != null)
            {
                viewModel.d("loadLoggerData 3. Pre operation");
            }

            // Prepares the download, then reads the configuration back before the data-load
            // commands are generated.
            CmdSet.LOAD_CMD_TSI_LOAD_PREPARE(ref viewModel);
            loggerTask(ref seri, ref viewModel);
            CmdSet.CONFIG_CMD_TSI_GET_CONFIG(ref viewModel); //GL-770 は設定前に設定内容を読む
            loggerTask(ref seri, ref viewModel);

            // to get dataload higher speed
            if (CmdSet.isModel("GL-770", ref viewModel) || CmdSet.isModel("GL-770M", ref viewModel))
            {
                // GL-770 only
                seri.WriteLine("$PMTK182,14,921600*30\r\n\r\n"); // x3 , to be sure
                seri.WriteLine("$PMTK182,14,921600*30\r\n\r\n");
                seri.WriteLine("$PMTK182,14,921600*30\r\n\r\n");

                // Discards whatever the logger is still sending, until a read returns an empty
                // line within 100, so leftover output is not taken as an answer once the port is
                // reopened.
                while (seri.ReadLine(100).Length > 0)
                {
                    // lignore all
                }
                Platform.console("--- chenge bps to 921600 ---");
                // The host port is reopened at the new speed to match the logger after the switch
                // command.
                seri.Close();
                seri.OpenSerial8N1(portname, 921600);

                // re-check product name to confirm connection
                CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel, true);
                loggerTask(ref seri, ref viewModel);
            }

            // 4th
            viewModel.opType = VmConnectStatus.OperationState.LOAD_DATA;
            Platform.console("4. Load data");
            if (viewModel != null)
            {
                viewModel.d("loadLoggerData 4. Load data.");
            }

            // Queues the generated data-load commands; their replies fill resQueue with text lines
            // or binQueue with binary blocks.
            CmdSet.LOAD_CMD_TSI_GEN_LOADCMDSET(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            if (CmdSet.isModel("GL-770", ref viewModel) || CmdSet.isModel("GL-770M", ref viewModel))
            {
                // GL-770 only
                seri.WriteLine("$PMTK182,14,115200*3B\r\n\r\n"); // x3 , to be sure
                seri.WriteLine("$PMTK182,14,115200*3B\r\n\r\n");
                seri.WriteLine("$PMTK182,14,115200*3B\r\n\r\n");
                // Same draining as before the switch up, this time ahead of reopening at 115200.
                while (seri.ReadLine(100).Length > 0)
                {
                    // lignore all
                }
                Platform.console("--- chenge bps to 115200 ---");
                seri.Close();
                seri.OpenSerial8N1(portname, 115200);

                // re-check product name to confirm connection
                CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel, true);
                loggerTask(ref seri, ref viewModel);
            }

            // 5th post
            viewModel.opType = VmConnectStatus.OperationState.POST_OPERATION;
            Platform.console("5. Post operation");
            if (viewModel != null)
            {
                viewModel.d("loadLoggerData 5. Post operation");
            }

            CmdSet.LOAD_CMD_TSI_POST_OPERATION(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            seri.Close();
            // CLOSE marks the end of the whole sequence; the licence-failure return above leaves
            // opType at ERROR_NO_LICENSE.
            viewModel.opType = VmConnectStatus.OperationState.CLOSE;
        }
        /// <summary>
        /// Checks the logger, gates it on the licence list unless protectEnable is false, reads its
        /// state and configuration, then writes the configuration in at most three passes, reading
        /// it back between passes.
        /// </summary>
        public void initLogger(string portname,
            List<string> macList, VmConnectStatus viewModel, bool protectEnable = true, // for dev debug only
            uint bps = 115200)
        {
            viewModel.clearAllQueue();

            var seri = createSerialInstance(viewModel);

            seri.OpenSerial8N1(portname, bps);

            viewModel.portname = portname;

            // 1st
            viewModel.opType = VmConnectStatus.OperationState.PRE_OPERATION;
            Platform.console("1. Check product name");
            CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 2nd
            viewModel.opType = VmConnectStatus.OperationState.LICENSE_CHECK;
            Platform.console("2. Check id");
            CmdSet.LOAD_CMD_TSI_AUTH(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // A failed licence check returns with the port closed and opType left as
            // ERROR_NO_LICENSE.
            if (true == protectEnable)
            {
                if (false == checkIsAuthenticatedLogger(viewModel, macList))
                {
                    seri.Close();
                    seri = null;

                    Platform.console("[ERROR] Authentication error. Logger info not found ...");

                    return;
                }
            }

            // 3rd
            viewModel.opType = VmConnectStatus.OperationState.LOAD_STATUS;
            Platform.console("2. Check status");
            CmdSet.LOAD_CMD_TSI_LOAD_PREPARE(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 4th
            viewModel.opType = VmConnectStatus.OperationState.LOAD_CONFIG;
            Platform.console("3. Load config");
            CmdSet.CONFIG_CMD_TSI_GET_CONFIG(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 5th
            viewModel.opType = VmConnectStatus.OperationState.LOGGER_INIT;
            Platform.console("4. Update config");
            // The first pass calls the config-set loader with true and later passes with false.
            // After each write, success is judged from cmdTotalNum: 0 for GL-770 and GL-770M, 2
            // for every other model. Example: another model reporting 2 after the first pass sets
            // POST_OPERATION, leaves the loop and ends as CLOSE.
            for (int _i_ = 0; _i_ < 3; _i_++)
            {
                if (_i_ == 0)
                {
                    CmdSet.CONFIG_CMD_DALROTRO_CFG_SET(ref viewModel, true);
                }
                else
                {
                    CmdSet.CONFIG_CMD_DALROTRO_CFG_SET(ref viewModel, false);
                }

                // A command that runs out of retries has already set opType to ERROR in
                // Cmd.watchSerialPort; leaving the loop keeps that state for the check below.
                if (false == loggerTask(ref seri, ref viewModel))
                {
                    Platform.console(" error ");
                    break;
                }
                if (CmdSet.isModel("GL-770", ref viewModel) || CmdSet.isModel("GL-770M", ref viewModel))
                {
                    if (viewModel.cmdTotalNum == 0)
                    {
                        Platform.console("  ok. ");
                        viewModel.opType = VmConnectStatus.OperationState.POST_OPERATION;
                        break;
                    }
                }
                else
                {
                    if (viewModel.cmdTotalNum == 2)
                    {
                        Platform.console("  ok. ");
                        viewModel.opType = VmConnectStatus.OperationState.POST_OPERATION;
                        break;
                    }
                }
                Platform.console("  check ... ");

                // When the expected count is not yet reached, the configuration is read again
                // before the next pass.
                CmdSet.CONFIG_CMD_TSI_GET_CONFIG(ref viewModel);
                loggerTask(ref seri, ref viewModel);
            }

            // ERROR survives to the caller; any other state, including LOGGER_INIT after three
            // passes without a match, becomes CLOSE.
            if (viewModel.opType != VmConnectStatus.OperationState.ERROR)
            {
                viewModel.opType = VmConnectStatus.OperationState.CLOSE;
            }

            seri.Close();
        }

        /// <summary>
        /// Runs detect and auth on a status object created here, then queues and sends the
        /// factory-reset command; vmStatus is only given to the port. No licence check is made on
        /// this path.
        /// </summary>
        public void factoryResetLogger(string portname, VmConnectStatus vmStatus)
        {
            var seri = createSerialInstance(vmStatus);

            seri.OpenSerial8N1(portname, 115200);
            var viewModel = new VmConnectStatus();


            // 1st
            Platform.console("1. Check product name");
            CmdSet.LOAD_CMD_TSI_DETECT(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            // 2nd
            Platform.console("2. Check id");
            CmdSet.LOAD_CMD_TSI_AUTH(ref viewModel);
            loggerTask(ref seri, ref viewModel);

            Platform.console("2. Check id");
            CmdSet.CONFIG_CMD_FACTORY_RESET(ref viewModel);

            loggerTask(ref seri, ref viewModel);

            seri.Close();
        }

        /// <summary>
        /// Joins every block in binQueue, in arrival order, into one buffer, parses it with
        /// Dp3g28Binary and returns that parser's converted output.
        /// </summary>
        private byte[] buildDp3BinByNewLoggerFormat(VmConnectStatus viewModel)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                foreach (var v in viewModel.binQueue)
                {
                    bw.Write(v, 0, v.Length);
                }
                // Closing the writer flushes it into the stream; MemoryStream.ToArray still works
                // on a closed stream.
                bw.Close();

                var binAry = ms.ToArray();
                var mivalia = new RenvaTec.Data.Binary.Dp3g28Binary();
                mivalia.parse(binAry, 0, double.MaxValue);

                return mivalia.innr.ToDp3Bin();
            }
        }

        /// <summary>
        /// Returns null when the run ended in ERROR. Binary blocks in binQueue take precedence;
        /// without them the PMTK text replies are parsed, and the GPS composite that loadLoggerData
        /// installed in the singleton is serialised.
        /// </summary>
        public byte[] saveDp3Binary(VmConnectStatus viewModel)
        {
            // parse completed
            if (VmConnectStatus.OperationState.ERROR == viewModel.opType)
            {
                return null;
            }
            var mtkParser = new LAP_ZallaLix.MtkParser();

            // The version flag is set before the branch but only matters on the text-parsing path
            // below.
            if (viewModel.loggerGL770_Version.Contains("1.02"))
            {
                mtkParser.isGL770v102 = true;
            }

            if (viewModel.binQueue.Count > 0)
            {
                // for a while the check the new version
                return buildDp3BinByNewLoggerFormat(viewModel);
            }

            mtkParser.mtkLogParseInit();

            // make header from queue data
            mtkParser.parseMtkFormatHeaderByCmd(viewModel.loggerLogFormat);

            // Keeps each reply containing "PMTK182,8" and takes its fourth comma field; for
            // example "PMTK182,8,00000000,ABCD" yields "ABCD". The checksum has already been
            // stripped by Cmd.getMessageBody.
            foreach (var _cmd in viewModel.resQueue
                                        .Where(n => n.Contains("PMTK182,8"))
                                        .Select(n => n.Split(',')[3]))
            {
                mtkParser.appendMsgAry(_cmd);
            }


            mtkParser.parseMtkForThread(true);

            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                var gpsComposit = TellaVia.FLSingleton.getInstance().getAutoStatusElements().m_gpsComposit;
                // The identifier stored in the output is the GL-770 serial text directly followed
                // by the MAC text.
                var macAdr = viewModel.loggerGL770_Serial + viewModel.loggerMacAdr;
                gpsComposit.setLoggerMacAddress(macAdr);

                gpsComposit.ToDp3Binary(bw);
                bw.Flush();

                // An empty serialisation returns null, not an empty array.
                if (ms.Length > 0)
                {
                    return ms.ToArray();
                }
                return null;

            }

        }

        /// <summary>
        /// Returns null when the run ended in ERROR; otherwise it decodes the hex data field of
        /// every "PMTK182,8" reply into raw bytes, one byte per two hex digits, in reply order.
        /// </summary>
        public byte[] saveTsiBinary(VmConnectStatus viewModel)
        {
            // parse completed
            if (VmConnectStatus.OperationState.ERROR == viewModel.opType)
            {
                return null;
            }

            // A snapshot of the queue is taken so the filtering works on a fixed copy of the
            // replies.
            var _tmpMsgQue = viewModel.resQueue.ToArray()
                .Where(n => n.Contains("PMTK182,8"))
                .Select(n => n.Split(',')[3]);
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {

                foreach (var cmd in _tmpMsgQue)
                {
                    // hexa ascii to bin
                    for (var idx = 0; idx < cmd.Length; idx += 2)
                    {
                        var hsring = cmd.Substring(idx, 2);
                        bw.Write(Convert.ToByte(hsring, 16));
                    }
                }
                bw.Flush();

                return ms.ToArray();
            }
        }

        private Type seriType { get; set; }

        /// <summary>
        /// Builds seriType and falls back to the provider only when that yields null. Only the
        /// Activator-built instance gets vmStatus attached. Returns null when both routes fail, so
        /// callers must check, as updateLoggerPortNameList does.
        /// </summary>
        private ISerialPort createSerialInstance(VmConnectStatus vmStatus = null)
        {
            if (vmStatus != null)
            {
                vmStatus.d("Enter createSerialInstance");
            }

            var seri = (ISerialPort)Activator.CreateInstance(this.seriType);

            if (seri == null)
            {
                if (provider != null)
                {
                    if (vmStatus != null)
                    {
                        vmStatus.d("createSerialInstance serial null, provider avairable.");
                    }
                    seri = provider.createtSerialPortInstance();
                }
                else
                {
                    if (vmStatus != null)
                    {
                        vmStatus.d("createSerialInstance serial null, provider null.");
                    }
                }
            }
            else
            {
                seri.setVmConnectStatus(vmStatus);
                if (vmStatus != null)
                {
                    vmStatus.d("Enter updateLoggerPortNameList serial avairable");
                }
            }

            if (vmStatus != null)
            {
                vmStatus.d("Enter updateLoggerPortNameList");
            }
            return seri;
        }

        /// <summary>
        /// Refreshes model fields from the replies first, so isModel sees the detected logger. The
        /// listed models pass without consulting macList. For the rest, a model-specific identifier
        /// must appear in macList; otherwise opType becomes ERROR_NO_LICENSE and false is returned.
        /// </summary>
        public bool checkIsAuthenticatedLogger(VmConnectStatus viewModel, List<string> macList)
        {
            if (viewModel != null)
            {
                viewModel.d("Enter checkIsAuthenticatedLogger ");
            }

            // enable anyway if the logger is these model
            CmdSet.updateVmConnectStatus(ref viewModel);
            if (CmdSet.isModel("TSI_747PROj", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("747Pro(J) is ok all");
                }

                return true;
            }

            if (CmdSet.isModel("TSI_747PRO", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("747Pro(E) is ok all");
                }
                return true;
            }

            if (CmdSet.isModel("TSI_887", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("photomate 887 is ok all");
                }
                return true;
            }

            if (CmdSet.isModel("TSI_747A+", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("747A+ is ok all");
                }
                return true;
            }

            if (CmdSet.isModel("TSI_747PROs", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("747ProS is ok all");
                }
                return true;
            }

            if (CmdSet.isModel("mivalia_g28v01", ref viewModel))
            {
                if (viewModel != null)
                {
                    viewModel.d("mivalia's logger is ok all");
                }
                return true;
            }


            var target = "";
            // GL-770 and GL-770M are matched by serial number, QST1000X by MAC address.
            if (CmdSet.isModel("GL-770", ref viewModel) || CmdSet.isModel("GL-770M", ref viewModel))
            {
                target = viewModel.loggerGL770_Serial;
            }
            if (CmdSet.isModel("TSI_747PROj", ref viewModel) ||
                CmdSet.isModel("TSI_747PRO", ref viewModel) ||
                CmdSet.isModel("TSI_887", ref viewModel) ||
                CmdSet.isModel("QST1000X", ref viewModel))
            {
                target = viewModel.loggerMacAdr;
            }

            if (CmdSet.isModel("TSI_747PROs", ref viewModel))
            {
                target = LoggerPortMgr.KEYWORD_747PROS_ACTIVE;
            }


            // CompareTo is a culture-sensitive comparison, so an entry passes when it compares
            // equal to target, not by ordinal equality.
            var listStr = macList.Where(n => n.CompareTo(target) == 0);
            if (listStr.FirstOrDefault() == null)
            {
                viewModel.opType = VmConnectStatus.OperationState.ERROR_NO_LICENSE;
                if (viewModel != null)
                {
                    viewModel.d("no license found in allow list");
                }

                return false;
            }

            if (viewModel != null)
            {
                viewModel.d("checkIsAuthenticatedLogger: ok");
            }
            return true;
        }
        /// <summary>
        /// Sends the queued commands in order, calling doneCmd after each success. On the first
        /// failure it returns false and the commands after it stay in cmdQueue. An empty queue
        /// returns true at once.
        /// </summary>
        private bool loggerTask(ref ISerialPort seri, ref VmConnectStatus viewModel)
        {

            while (viewModel.cmdQueue.Count > 0)
            {
                Cmd cmd = null;

                cmd = viewModel.cmdQueue.Dequeue();

                if (cmd != null)
                {
                    if (cmd.watchSerialPort(ref seri, ref viewModel) == false)
                    {
                        // log stored in cmd
                        return false;

                    }
                    else
                    {
                        viewModel.doneCmd();
                    }
                }
            }

            return true;
        }
    }
}
