/*
 * Wraps a SerialPort for single-byte traffic with the bootloader. The factories either adopt a
 * caller's port as it is, open one by device name, or take the first WMI Win32_SerialPort entry
 * whose description starts with a fixed prefix. WriteByte and ReadByte turn exceptions into false,
 * so callers see failures only through return values and reply bytes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;

namespace TelviTix.Device.Bootloader.Connector
{
    /// <summary>
    /// Byte-level serial wrapper; writes are flushed and reads discard the input buffer after each
    /// call.
    /// </summary>
    public class Usart
    {
        /// <summary>
        /// Default name, replaced by Init with the chosen device id.
        /// </summary>
        public String ComPort = "COM4";
        protected SerialPort _port;
        protected ComPortInfo _portInfo;
        protected byte[] _lastRead;


        protected Usart(ComPortInfo comPort)
        {
            Init(comPort);
        }


        protected Usart(SerialPort port)
        {
            _port = port;
        }


        /// <summary>
        /// Opens the port that GetComPort finds. When none matches, the empty ComPortInfo makes
        /// Init assign a null port name.
        /// </summary>
        public static Usart Create()
        {
            return new Usart(GetComPort());
        }

        public static Usart Create(SerialPort port)
        {
            return new Usart(port);
        }

        public static Usart Create(ComPortInfo comPort)
        {
            return new Usart(comPort);
        }

        /// <summary>
        /// Lists every serial port that WMI reports, pairing its Name as the description with its
        /// DeviceID.
        /// </summary>
        public static List<ComPortInfo> GetAllComPorts()
        {
            List<ComPortInfo> vRet = new List<ComPortInfo>();
            var searcher = new ManagementObjectSearcher("root\\cimv2",
                    "SELECT * FROM Win32_SerialPort");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                vRet.Add(new ComPortInfo(queryObj["Name"].ToString(), queryObj["DeviceID"].ToString()));
            }
            return vRet;
        }

        public bool WriteByte(byte value)
        {
            byte[] buffer = { value };
            try
            {
                _port.Write(buffer, 0, 1);
                // Waits until the byte has left the driver's queue, so it is sent and not dropped.
                _port.BaseStream.Flush();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads every byte already buffered, which may be none, and then clears the input buffer.
        /// </summary>
        public byte[] ReadBytes()
        {
            byte[] word = new byte[_port.BytesToRead];
            _port.Read(word, 0, word.Length);
            _port.DiscardInBuffer();
            return word;
        }

        /// <summary>
        /// Polls up to 10000 times, sleeping 1 ms each time, for count bytes, then returns whatever
        /// is there, fewer or more than count.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            int timeout = 10000;
            while (_port.BytesToRead < count && timeout-- > 0) { System.Threading.Thread.Sleep(1); }
            return ReadBytes();
        }

        /// <summary>
        /// timeout limits the number of empty reads, each followed by a 1 ms sleep. An exception
        /// from Read, such as the port's own read timeout, also gives false with value 0.
        /// </summary>
        public bool ReadByte(ref byte value, int timeout)
        {
            int bytes_read;
            byte[] buffer = new byte[10];
            try
            {
                while ((bytes_read = _port.Read(buffer, 0, 10)) == 0 && timeout-- > 0)
                {
                    System.Threading.Thread.Sleep(1);
                }
                if (timeout <= 0)
                {
                    value = 0;
                    return false;
                }
                // Only the last byte of this read is kept; earlier ones and anything still queued
                // are dropped. If 0xD9 and 0x80 arrive together, value becomes 0x80.
                value = buffer[bytes_read - 1];
                _port.DiscardInBuffer();
            }
            catch
            {
                value = 0;
                return false;
            }
            return true;
        }

        public void Close()
        {
            if (_port != null)
            {
                _port.Close();
            }
        }


        /// <summary>
        /// No handshake, 500 ms read and write timeouts, DTR and RTS raised; baud rate and framing
        /// stay at SerialPort's defaults. The port is opened here, so a busy or missing port throws
        /// from the factory.
        /// </summary>
        protected bool Init(ComPortInfo comPort)
        {
            ComPort = comPort.DeviceId;
            _port = new SerialPort();
            _port.PortName = ComPort;
            _port.Handshake = System.IO.Ports.Handshake.None;
            _port.ReadTimeout = 500;
            _port.WriteTimeout = 500;

            _port.DtrEnable = true;
            _port.RtsEnable = true;

            _port.Open();
            return true;
        }


        /// <summary>
        /// Returns the first match by description prefix, or an empty ComPortInfo whose DeviceId is
        /// null.
        /// </summary>
        protected static ComPortInfo GetComPort()
        {
            var searcher = new ManagementObjectSearcher("root\\cimv2",
                    "SELECT * FROM Win32_SerialPort");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj["Description"].ToString().StartsWith("AVR MEGA Virtual Com Port"))
                {
                    return new ComPortInfo(queryObj.Properties["Name"].Value.ToString(), queryObj.Properties["DeviceID"].Value.ToString());
                }
            }
            return new ComPortInfo();
        }

        public class ComPortInfo
        {
            public string Description;
            public string DeviceId;

            public ComPortInfo() { }

            public ComPortInfo(string desc, string id)
            {
                Description = desc;
                DeviceId = id;
            }

            /// <summary>
            /// Both DisplayName and ToString give DeviceId followed by the description in brackets,
            /// for example COM3 [name].
            /// </summary>
            public string DisplayName { get { return ToString(); } }

            public override string ToString()
            {
                return String.Format("{0} [{1}]", DeviceId, Description);
            }
        }
    }
}
