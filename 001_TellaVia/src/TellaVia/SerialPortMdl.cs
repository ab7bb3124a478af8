/*
 * Wraps one serial port for line-based text traffic. doOpen opens the port and starts a background
 * thread that keeps reading lines while that port is open. Each line goes, on that thread, to
 * every registered SerialMsg receptor in turn. doClose closes the port and waits briefly for the
 * reader, and sendMsg writes text to the open port.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace TellaVia {
    class SerialPortMdl {

        public const int FOR_NOT_SPECIFIED = 0;
        public const int FOR_GPS_RECIVER = 1;

        public delegate void SerialMsg(String msg);
        /// <summary>
        /// Receptors in registration order; duplicates are refused, so each one is called once per
        /// line.
        /// </summary>
        private ArrayList delegateFunctionAry;

        private SerialPort m_serialport;
        private Thread m_reader;
        private int m_usefor;

        public SerialPortMdl() {
            delegateFunctionAry = new ArrayList();
        }

        public String[] getSerialPortList() {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// With no port object, the name falls back to "COM1" and getBaudRateString to "115200".
        /// </summary>
        public String getSerialPortName() {
            if (m_serialport == null) {
                return "COM1";
            }
            return m_serialport.PortName;
        }

        /// <summary>
        /// Reports open whenever an object exists; a failed open leaves none.
        /// </summary>
        public bool isOpen() {
            if (m_serialport == null) {
                return false;
            }
            return true;
        }
        public String getBaudRateString() {
            if (m_serialport == null) {
                return "115200";
            }
            return "" + m_serialport.BaudRate;
        }



        // setting
        public bool doOpen(String port, String bps) {

            // Up to ten attempts, each with a new SerialPort: an UnauthorizedAccessException waits
            // two seconds before the next, while any other exception leaves the method. If every
            // attempt fails, the field is reset to null.
            bool flag = false;
            for (int i = 0; i < 10; i++) {
                try {
                    m_serialport = new SerialPort(port, Int32.Parse(bps), System.IO.Ports.Parity.None);
                    m_serialport.Open();
                    SerialPort sp = m_serialport;
                    // Closing does not wake a blocked read under Mono, and such a reader would take
                    // bytes of the next port opened: it waits in short slices and ends with its port.
                    sp.ReadTimeout = 200;
                    // The thread captures sp rather than the field, so clearing or replacing
                    // m_serialport does not redirect it.
                    m_reader = new Thread(() => { while (sp.IsOpen) m_serialport_DataReceived(sp, null); }) { IsBackground = true };
                    m_reader.Start();
                    flag = true;
                } catch (System.UnauthorizedAccessException e) {
                    try {
                        System.Threading.Thread.Sleep(2000);
                    } catch (Exception e2) {

                    }
                }
                if (flag) { break; }
            }

            // Case open failed.
            if (!flag) {
                m_serialport = null;
                MessageBox.Show("オープンに失敗しました。");
            }

            return flag;
        }
        /// <summary>
        /// Closes, clears the field, then waits up to one second for the reader, which stops after
        /// its current 200 ms read. Returns true even when nothing was open.
        /// </summary>
        public bool doClose() {
            if (m_serialport != null) {
                m_serialport.DiscardOutBuffer();
                m_serialport.DiscardInBuffer();
                m_serialport.Close();
                m_serialport = null;
                m_reader.Join(1000);
            }
            return true;
        }

        /// <summary>
        /// Reads lines until ReadLine throws, as it does on the read timeout when no full line
        /// arrives. Any exception, including one from a receptor, ends this call, and the reader
        /// loop calls it again.
        /// </summary>
        private void m_serialport_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            try {
                String line = ((SerialPort)sender).ReadLine();
                int i = 0;
                while (null != line) {
                    for (i = 0; i < delegateFunctionAry.Count; i++) {
                        SerialMsg sm = (SerialMsg)delegateFunctionAry[i];
                        sm(line);
                    }
                    line = ((SerialPort)sender).ReadLine();
                }
            } catch (System.Exception e2) {
            }

        }

        /// <summary>
        /// Delegates compare equal when they share method and target, so registering the same
        /// handler twice has no effect.
        /// </summary>
        public void setDelegateMsgReceptor(SerialMsg seriMsg) {
            for (int i = 0; i < delegateFunctionAry.Count; i++) {
                if (delegateFunctionAry[i].Equals(seriMsg)) {
                    return; ;
                }
            }
            delegateFunctionAry.Add(seriMsg);
        }
        public void deleteDelegateMsgReceptor(SerialMsg seriMsg) {
            delegateFunctionAry.Remove(seriMsg);
        }

        public void setSerialPortUseage(int mode) {
            m_usefor = mode;
        }
        public int getSerialPortUseage() {
            return m_usefor;
        }

        public void sendMsg(String msg) {

            m_serialport.Write(msg);

        }
    }

}
