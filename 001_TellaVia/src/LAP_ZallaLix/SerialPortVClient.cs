namespace LAP_ZallaLix
{
    /// <summary>
    /// The serial form of a client (non-kiosk) install.
    /// </summary>
    public class SerialPortVClient : SerialPortV
    {
        public SerialPortVClient()
        {
        }

        public SerialPortVClient(int num) : base( num )
        {
        }
    }
}
