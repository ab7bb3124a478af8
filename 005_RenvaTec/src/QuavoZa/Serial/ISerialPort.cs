using System.Collections.Generic;

namespace QuavoZa.Serial
{
    /// <summary>
    /// Platform serial port; OpenSerial8N1 opens with 8 data bits, no parity, one stop bit.
    /// </summary>
    public interface ISerialPort
	{
		List<string> GetSerialPortList();
		bool OpenSerial8N1(string portName, uint baudRate);
		void Close();

		/// <summary>
		/// Send bytes
		/// </summary>
		void Write(byte[] buffer, uint offset, uint size);

		/// <summary>
		/// Send line to serial port
		/// </summary>
		/// <param name="line"></param>
		void WriteLine(string line);

		void setVmConnectStatus(TsiLogger.VmConnectStatus vmStatus);
		int ReadByte();
		string ReadLine(int timeout_ms);
	}

	/// <summary>
	/// Creates a platform-specific serial port.
	/// </summary>
	public interface ISerialPortProvider
	{
		ISerialPort createtSerialPortInstance();
	}
}
