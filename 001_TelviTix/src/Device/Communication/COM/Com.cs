/*
 * Drives a serial link to a USB adapter that shows up as the 'AVR MEGA Virtual Com Port' device,
 * exchanging three-byte comMessage packages. Connect opens the port with fixed line settings and
 * starts a background thread that polls WMI once a second to find the adapter's COM name, or to
 * drop it when the adapter is gone. PortId and the connection flag are shared by that thread and
 * the callers without a lock. Sends go byte by byte through write_Data, which does nothing while
 * unconnected, and the receive methods turn replies into comMessage objects with address 0.
 * Reading Connected retries Connect whenever the flag is false, so a port found later by the
 * thread is picked up then.
 */
using System;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Management;

using System.IO.Ports;

using TelviTix.Settings;
using System.Windows.Threading;
using LogUtility;

namespace TelviTix.Device.Communication.COM
{
    public class Com : SerialPort
    {

        #region *** IVs ***

        /// <summary>
        /// Empty means no port is known; the watcher thread fills it in and clears it, and a failed
        /// Open clears it as well.
        /// </summary>
        private string _portId = String.Empty;
        /// <summary>
        /// Becomes true only after a successful Open in Connect; Close, a failed Connect and the
        /// watcher thread (when the adapter disappears) set it back to false.
        /// </summary>
        private bool _bConnected;
        protected Thread _thread;
        /// <summary>
        /// Loop condition of InitComPortId; volatile because Close, Connect and the finalizer write
        /// it from threads other than the watcher.
        /// </summary>
        protected volatile bool _threadIsRunning = true;
        public Validator Validator = new Validator();

        #endregion

        #region *** Getter/Setter Methods ***

        public string PortId
        {
            get { return _portId; }
            set { _portId = value; }
        }

        public virtual bool Connected
        {
            get
            {
                // Reading this property has a side effect: while unconnected, each read runs a
                // full Connect, including the 500 ms wait after a successful Open.
                if (!_bConnected) Connect();
                return _bConnected;
            }
        }

        #endregion

        #region *** CTors & DTors ***

        public Com(Com org)
            : base()
        {

        }

        public Com()
            : base()
        {
            // Starts from the configured port name; if that port cannot be opened, Connect clears
            // it and the watcher thread looks up the port instead.
            PortId = ApplicationSettings.Instance().OtherSettings.ComPort;
        }

        ~Com()
        {
            // Ends the watcher loop on its next pass, which comes at most about one second later.
            _threadIsRunning = false;
        }

        #endregion


        #region *** Com Management Methods ***

        public void SendComMessage(comMessage msg)
        {
            sendMessage(msg);
        }

        /// <summary>
        /// Sends one byte at a time and sleeps delay ms after each, so 10 bytes with delay 2 take
        /// at least 20 ms; while unconnected nothing is written, but the sleeps still happen.
        /// </summary>
        public void SendBuffer(byte[] buffer, int delay)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                write_Data(buffer[i]);
                Thread.Sleep(delay);
            }
        }

        /// <summary>
        /// Writes address, data1 and data2 as three separate one-byte writes, sleeping 3 ms before
        /// each and 5 ms after the last, so each package takes at least about 14 ms.
        /// </summary>
        private void sendMessage(comMessage msg)
        {
            Log.Debug("COM - sendMessage() - {0}", msg.ToString());
            Thread.Sleep(3);
            write_Data(msg.bPackage[0]);
            Thread.Sleep(3);
            write_Data(msg.bPackage[1]);
            Thread.Sleep(3);
            write_Data(msg.bPackage[2]);
            Thread.Sleep(5);
        }

        /// <summary>
        /// Each package polls up to 50 reads until its three bytes are in. If all attempts time
        /// out, the missing bytes stay zero. Any extra input is discarded at the end.
        /// </summary>
        public comMessage[] receiveMessages(int count)
        {
            comMessage[] msg = new comMessage[count];
            for (int a = 0; a < count; a++)
            {
                // With the 500 ms ReadTimeout set in Connect, a silent port costs about 50 × 501
                // ms, roughly 25 s, per package before the loop gives up.
                int timeout = 50;
                int received = 0;
                byte[] data = new byte[3];
                // A read may return part of a package; the rest is read into the same package.
                while (received < 3 && (timeout--) > 0)
                {
                    try
                    {
                        received += read_Data(data, received, 3 - received);
                    }
                    catch (TimeoutException)
                    {
                        Thread.Sleep(1);
                    }
                }
                msg[a] = new comMessage();
                // The address is forced to 0 and only the first two bytes are kept; the third byte
                // is read but dropped.
                msg[a].bAddress = 0x00;
                msg[a].bData1 = data[0];
                msg[a].bData2 = data[1];
            }
            DiscardInBuffer();
            return msg;
        }

        /// <summary>
        /// Waits up to about 100 polls of 1 ms for at least two bytes, reads everything then
        /// waiting into a 255-byte buffer, clears the input and returns the first two bytes as
        /// data1 and data2 with address 0. When unconnected the port is not touched and an all-zero
        /// message comes back; any failure inside the try, including the timeout check, reaches the
        /// caller as a plain Exception reading 'Error while receiving package...'.
        /// </summary>
        public comMessage receiveMessage()
        {
            byte[] data = new byte[255];
            int count = 100;
            int timeout = count;

            if (_bConnected)
            {
                try
                {
                    while (_bConnected && base.BytesToRead < 2 && timeout-- > 0) Thread.Sleep(1);
                    timeout = count;
                    read_Data(data);
                    Log.Debug(string.Format("COM - receiveMessage() - timeout:{0} - data:{1:X02} {2:X02} {3:X02} {4:X02}", timeout, data[0], data[1], data[2], data[3]));
        
                    DiscardInBuffer();
                    Log.Debug("COM - receiveMessage() - time: {0}ms", count - timeout);
                    if (timeout <= 0) throw new Exception("Timeout while try to read package from Dongle");
                }
                catch
                {
                    data[0] = 0x00;
                    data[1] = 0x00;
                    throw new Exception("Error while receiving package...");
                }
            }

            comMessage msg = new comMessage(){bAddress = 0x00, bData1 = data[0], bData2 = data[1]};

            return msg;
        }

        public bool Connect()
        {
            Log.Debug("COM - Connect()");

            // Reconnecting closes first, and Close also aborts and clears the watcher thread, so
            // the check below starts a fresh one.
            if (_bConnected)
                Close();

            if (_thread == null)
            {
                // A background thread, so a port left open does not keep the process alive.
                _thread = new Thread(InitComPortId) { IsBackground = true };
                _threadIsRunning = true;
                _thread.Start();
            }
       
            // Without a port name this returns false, but the thread started above keeps
            // searching, so a later call can succeed.
            if (String.IsNullOrEmpty(PortId))
                return false;

            // Fixed line settings: 9600 baud, 8 data bits, no parity, one stop bit and no
            // handshake, with DTR and RTS raised; reads time out after 500 ms and writes after
            // 2000 ms.
            PortName = PortId;
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            DtrEnable = true;
            RtsEnable = true;
            ReadTimeout = 500;
            WriteTimeout = 2000;

            try
            {
                Open();
                // Waits 500 ms after opening before the port is reported as connected.
                Thread.Sleep(500);
                _bConnected = true;
            }
            catch
            {
                // Clearing the name hands the lookup back to the watcher thread, which fills it in
                // once the adapter is found.
                PortId = string.Empty;
                _bConnected = false;
            }

            Log.Debug("COM - Connect() - result: {0}", _bConnected.ToString());

            return _bConnected;
        }

        /// <summary>
        /// Hides SerialPort.Close rather than overriding it, so it runs only through a Com-typed
        /// reference; a call through a SerialPort reference skips the flag reset and the thread
        /// stop.
        /// </summary>
        public new void Close()
        {
            Log.Debug("COM - Close()");
            base.Close();
            _bConnected = false;
            _threadIsRunning = false;

            if (_thread != null)
            {
                _thread.Abort();
                _thread = null;
            }
        }

        #endregion

        #region Port Management Methods

        /// <summary>
        /// Loops once a second until _threadIsRunning is cleared. With no PortId, it matches the
        /// adapter's WMI Name against the system port names. With a PortId set and the adapter
        /// gone, it forgets the port, marks the link down and closes the base port, logging IO
        /// errors. It never reopens the port itself; that is left to Connect.
        /// </summary>
        protected void InitComPortId()
        {
            while (_threadIsRunning)
            {
                if (String.IsNullOrEmpty(PortId))
                {
                    if (AvrAdapterIsConnected())
                    {
                        const string deviceQuery = "SELECT Name FROM Win32_PnPEntity WHERE Description='AVR MEGA Virtual Com Port'";
                        using (var Searcher = new ManagementObjectSearcher("root\\cimv2", deviceQuery))
                        using (var found = Searcher.Get())
                        foreach (ManagementObject device in found)
                        {
                            string[] ports = SerialPort.GetPortNames();
                            foreach (string port in ports)
                            {
                                String portname = device["Name"].ToString();
                                // The WMI name contains the port in brackets, so the brackets
                                // are matched too and COM1 does not match COM10.
                                if (portname.Contains("(" + port + ")"))
                                {
                                    // If several ports match, the last one checked wins.
                                    PortId = port;
                                }
                            }
                        }
                    }
                }
                else if (!AvrAdapterIsConnected())
                {
                    PortId = String.Empty;
                    _bConnected = false;
                    try
                    {
                        // Calls SerialPort.Close directly rather than Com.Close, which would abort
                        // this very thread.
                        base.Close();   
                    }
                    catch (System.IO.IOException e)
                    {
                        Log.Debug(String.Format("COM - Close(): {0}", e.Message));
                    }
                }

                System.Threading.Thread.Sleep(1000);
            }

        }

        protected bool AvrAdapterIsConnected()
        {
            const string deviceQuery = "SELECT DeviceID FROM Win32_PnPEntity WHERE Description='AVR MEGA Virtual Com Port'";
            return DeviceExists(deviceQuery);
        }

        /// <summary>
        /// Returns true as soon as the query yields one object; no results, or any exception while
        /// querying, gives false.
        /// </summary>
        protected bool DeviceExists(string wmiQuery)
        {
            try
            {
                using (var Searcher = new ManagementObjectSearcher("root\\cimv2", wmiQuery))
                using (var found = Searcher.Get())
                foreach (var device in found)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        return false;
        }

        #endregion


        #region Write/Read Methods

        /// <summary>
        /// Silently drops data while unconnected; once connected, SerialPort.Write can throw
        /// TimeoutException after the 2000 ms WriteTimeout.
        /// </summary>
        public void write_Data(byte[] buf)
        {
            if (!_bConnected) return;
            Write(buf, 0, buf.Length);
        }

        public void write_Data(byte buf)
        {
            if (!_bConnected) return;
            byte[] data = new byte[] { buf };
            write_Data(data);
        }

        public void read_Data(byte[] buf)
        {
            // Reads exactly as many bytes as are waiting at this moment, so buf must be at least
            // that long; unlike write_Data, neither read overload checks the connection flag.
            Read(buf, 0, this.BytesToRead);
        }

        public int read_Data(byte[] buf, int offset, int count)
        {   
            // Returns the number of bytes actually read, which can be fewer than count, or throws
            // TimeoutException when nothing arrives within ReadTimeout.
            return Read(buf, offset, count);
        }

        #endregion
    }
}
