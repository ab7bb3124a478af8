using TellaVia;

namespace LAP_ZallaLix
{
    /// <summary>
    /// Checks a detected GL-770 for firmware that must be updated before use.
    /// </summary>
    internal class GL770Chekcer
    {
        public const int CODE_OK = 0;
        public const int CODE_NEED_FIRM_UPDATE = 2;

        /// <summary>
        /// Firmware 1.02 (from the PTSI999 reply) needs an update.
        /// </summary>
        public int check(LoggerStatus status)
        {
            if( status.loggger_app_ver == 1.02 ){
                return CODE_NEED_FIRM_UPDATE;
            }
            return CODE_OK;
        }
    }
}
