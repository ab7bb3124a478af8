namespace TellaVia
{
    /// <summary>
    /// The serial form used for low-speed (115200 only) sessions; the queue decides the speed.
    /// </summary>
    public class Form_SerialPortLow : Form_SerialPort
    {
    }
}
