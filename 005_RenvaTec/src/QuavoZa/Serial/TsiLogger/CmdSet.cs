namespace QuavoZa.Serial.TsiLogger
{
    using System;
    using System.Linq;

    /// <summary>
    /// The command lists of each step. Every method refreshes the logger fields from the replies
    /// so far (updateVmConnectStatus) and replaces vm.cmdQueue with its own commands, which
    /// LoggerPortMgr sends in order.
    /// </summary>
    public static class CmdSet
    {
        private const int BLOCK_SIZE = 4096;
        private const int READ_SIZE = 0x800;

        /// <summary>
        /// Settings written by CONFIG_CMD_DALROTRO_CFG_SET as PMTK182,1,parameter,value and read back
        /// as PMTK182,3,parameter,value: 2 = log format (UTC, valid, lat, lon, height, speed, track),
        /// 3 = log by time every 0.2 s.
        /// </summary>
        private static readonly string[][] DALROTRO_CFG = { new[] { "2", "0000007F" }, new[] { "3", "2" } };

        public static void LOAD_CMD_TSI_DETECT(ref VmConnectStatus vm, bool recheck = false)
        {
            vm.cmdQueue.Clear();
            // After a speed change the logger may need a while to answer at the new rate.
            vm.cmdQueue.Enqueue(recheck ? Cmd.I("PTSI000,TSI", "PTSI001", 1000, 10) : Cmd.I("PTSI000,TSI", "PTSI001"));
        }

        /// <summary>
        /// MAC address (PMTK492 on the models that answer it), and the GL-770 serial.
        /// </summary>
        public static void LOAD_CMD_TSI_AUTH(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            if (isModel("TSI_747PROj", ref vm) || isModel("TSI_887", ref vm) || isModel("QST1000X", ref vm))
            {
                vm.cmdQueue.Enqueue(Cmd.I("PMTK492", "PMTK592"));
            }
            else
            {
                vm.cmdQueue.Enqueue(Cmd.I("PMTK182,2,8", "PMTK182,3"));
            }
            if (vm.loggerModel.Contains("770"))
            {
                vm.cmdQueue.Enqueue(Cmd.I("PTSI770,2,6000", "PTSI770"));
            }
        }

        /// <summary>
        /// The end address of the log area.
        /// </summary>
        public static void LOAD_CMD_TSI_LOAD_PREPARE(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            vm.cmdQueue.Enqueue(Cmd.I("PMTK182,2,8", "PMTK182,3,8,"));
        }

        /// <summary>
        /// The settings of DALROTRO_CFG (the log format among them), and the GL-770 firmware version.
        /// </summary>
        public static void CONFIG_CMD_TSI_GET_CONFIG(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            foreach (var c in DALROTRO_CFG)
            {
                vm.cmdQueue.Enqueue(Cmd.I("PMTK182,2," + c[0], "PMTK182,3," + c[0] + ","));
            }
            if (vm.loggerModel.Contains("770"))
            {
                vm.cmdQueue.Enqueue(Cmd.I("PTSI999,9", "PTSI999"));
            }
        }

        /// <summary>
        /// Reads of the whole log area: 4096-byte blocks for mivalia_g28v01, 0x800-byte hex chunks
        /// for the others.
        /// </summary>
        public static void LOAD_CMD_TSI_GEN_LOADCMDSET(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            var rcd = getReply(vm, "PMTK182,3,8,");
            long end = rcd == null ? 0 : Convert.ToInt64(rcd[3], 16);
            if (isModel("mivalia_g28v01", ref vm))
            {
                for (long block = 0; block * BLOCK_SIZE < end; block++)
                {
                    vm.cmdQueue.Enqueue(Cmd.I("mivalia,40," + block, "mivalia,41", 2000, 3));
                }
            }
            else
            {
                for (long adr = 0; adr < end; adr += READ_SIZE)
                {
                    vm.cmdQueue.Enqueue(Cmd.I("PMTK182,7," + Convert.ToString(adr, 16) + "," + Convert.ToString(READ_SIZE, 16), "PMTK182,8", 1000));
                }
            }
        }

        /// <summary>
        /// Writes the settings (on a GL-770/GL-770M only those that differ from the last read) and
        /// sets cmdTotalNum to their number; the first pass also erases the log and waits until the
        /// logger answers again.
        /// </summary>
        public static void CONFIG_CMD_DALROTRO_CFG_SET(ref VmConnectStatus vm, bool first)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            var readBack = isModel("GL-770", ref vm) || isModel("GL-770M", ref vm);
            var n = 0;
            foreach (var c in DALROTRO_CFG)
            {
                var now = getReply(vm, "PMTK182,3," + c[0] + ",");
                if (!readBack || now == null || now[3] != c[1])
                {
                    vm.cmdQueue.Enqueue(Cmd.I("PMTK182,1," + c[0] + "," + c[1], "PMTK001,182,1,3"));
                    n++;
                }
            }
            vm.cmdTotalNum = n;
            if (first)
            {
                vm.cmdQueue.Enqueue(Cmd.I("PMTK182,6,1", "PMTK001,182,6", 1000));
                vm.cmdQueue.Enqueue(Cmd.I("PTSI000,TSI", "PTSI001", 1000, 100));
            }
        }

        public static void LOAD_CMD_TSI_POST_OPERATION(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            vm.cmdQueue.Enqueue(Cmd.I("PTSI000,TSI", "PTSI001"));
        }

        /// <summary>
        /// Full cold start: the receiver returns to its factory settings.
        /// </summary>
        public static void CONFIG_CMD_FACTORY_RESET(ref VmConnectStatus vm)
        {
            updateVmConnectStatus(ref vm);
            vm.cmdQueue.Clear();
            vm.cmdQueue.Enqueue(Cmd.I("PMTK104", "PMTK001,104", 1000));
        }

        /// <summary>
        /// Takes the logger fields from the replies received so far; a later reply wins.
        /// </summary>
        public static void updateVmConnectStatus(ref VmConnectStatus vm)
        {
            foreach (var res in vm.resQueue.ToArray())
            {
                var f = res.Split(',');
                if (f[0] == "PTSI001" && f.Length > 1) vm.loggerModel = f[1];
                else if (f[0] == "PTSI770" && f.Length > 3) vm.loggerGL770_Serial = f[3];
                else if (f[0] == "PTSI999" && f.Length > 3) vm.loggerGL770_Version = f[3];
                else if (f[0] == "PMTK592" && f.Length > 1) vm.loggerMacAdr = f[1];
                else if (res.StartsWith("PMTK182,3,2,") && f.Length > 3) vm.loggerLogFormat = f[3];
            }
        }

        /// <summary>
        /// Exact comparison: "TSI_747PRO" is not "TSI_747PROs", nor "GL-770" "GL-770M".
        /// </summary>
        public static bool isModel(string model, ref VmConnectStatus vm)
        {
            return string.Equals(vm.loggerModel, model, StringComparison.Ordinal);
        }

        /// <summary>
        /// The fields of the last reply starting with head that has at least four fields, or null.
        /// </summary>
        private static string[] getReply(VmConnectStatus vm, string head)
        {
            return vm.resQueue.ToArray().Where(n => n.StartsWith(head)).Select(n => n.Split(',')).LastOrDefault(f => f.Length > 3);
        }
    }
}
