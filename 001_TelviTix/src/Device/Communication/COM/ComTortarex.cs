/*
 * Drives a lamp controller over a serial link through one shared instance. Most exchanges clear
 * the input buffer, send a message and read one reply, then judge the reply's two data bytes.
 * Master mode, an open transaction and a consecutive-error count are kept in fields and shared by
 * the send, keep-alive and temperature methods. Callers enter master mode before channel or
 * temperature traffic. They bracket locked work with TransactionBegin and TransactionEnd, and
 * IsConnectedLamp does not probe while that bracket is open.
 */
namespace TelviTix.Device.Communication.COM {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using TelviTix.Device.DeviceSettings;
    using TelviTix.Settings;
    using LogUtility;

    public class ComTortarex : Com {
        #region Constants

        protected const int DefaultTimeout = 0;
        #endregion

        #region Fields
        protected bool _activeTransaction;
        /// <summary>
        /// Returned and set through AddressDevice.
        /// </summary>
        protected byte _addressLamp = 1;
        protected bool _isConnectedMasterMode;
        /// <summary>
        /// Remembers whether the lamp answered the last keep-alive, so the clock is pushed only
        /// once per reconnection.
        /// </summary>
        private bool _isLampConnected = false;
        protected List<string> _lastErrors = new List<string>();
        /// <summary>
        /// Counts consecutive bad temperature replies in SendMessage; entering or leaving master
        /// mode resets it.
        /// </summary>
        protected int _countError = 0;
        private static ComTortarex _instance = null;

        #endregion

        #region Constructors

        private ComTortarex() {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Created on first access and then returned on every later call, so all callers share one
        /// port state and one set of flags.
        /// </summary>
        public static ComTortarex Instance {
            get {
                if (_instance == null) {
                    _instance = new ComTortarex();
                }
                return _instance;
            }
        }

        
        /// <summary>
        /// Hour, minute and second go out as three separate messages indexed 3, 2 and 1, then
        /// SaveTime; replies are not read, so the result is always true.
        /// </summary>
        public bool SetTime(DateTime time) {
            this.SendComMessage(ComTortarexMessages.FillTime(3, (byte)time.Hour));
            this.SendComMessage(ComTortarexMessages.FillTime(2, (byte)time.Minute));
            this.SendComMessage(ComTortarexMessages.FillTime(1, (byte)time.Second));
            this.SendComMessage(ComTortarexMessages.SaveTime);
            return true;
        }

        public bool IsConnectedMasterMode {
            get {
                return this._isConnectedMasterMode;
            }
        }

        public byte AddressDevice {
            get {
                return this._addressLamp;
            }
            set {
                this._addressLamp = value;
            }
        }

        /// <summary>
        /// Makes up to three attempts: clear input, write 255, read a reply, and stop at the first
        /// reply whose data bytes are both non-zero. If all three fail it returns quietly; only an
        /// exception is raised as a generic error.
        /// </summary>
        protected void Sync() {
            try {
                DiscardInBuffer();
                this.write_Data(255);
                comMessage ret = receiveMessage();
                if (ret.bData1 != 0 && ret.bData2 != 0) {
                    return;   
                }

                DiscardInBuffer();
                this.write_Data(255);
                ret = receiveMessage();
                if (ret.bData1 != 0 && ret.bData2 != 0) {
                    return;   
                }

                DiscardInBuffer();
                this.write_Data(255);
                ret = receiveMessage();
                if (ret.bData1 != 0 && ret.bData2 != 0) {
                    return;   
                }
            }
            catch {
                throw new Exception("Error while sync()");
            }
        }

        public bool IsConnectedLamp() {
            // checks if PC connected to lamp
            if (!this.Connected) {
                return false;
            }

            // skip because transaction open
            if (this._activeTransaction) {
                return true;
            }

            // A healthy lamp answers a keep-alive with 171 in both data bytes.
            comMessage message = this.SendDeviceMessage(ComTortarexMessages.KeepAlive);
            bool ret = (message.bData1 == 171) &&
                        (message.bData2 == 171);

            if (!ret) {
                // One resync and one retry are made before the lamp is marked disconnected.
                this.Sync();
                message = this.SendDeviceMessage(ComTortarexMessages.KeepAlive);
                ret = (message.bData1 == 171) &&
                          (message.bData2 == 171);

                if (this._isLampConnected && !ret) {
                    this._isLampConnected = false;
                }
            }

            // Runs on the first success after a disconnect, for example at startup when
            // _isLampConnected is still false. The flag is set only inside this branch, so with
            // time updates disabled it stays false.
            if (ret && 
                !this._isLampConnected &&
                ApplicationSettings.Instance().OtherSettings.TimeUpdateEnabled) {
                this.SetTime(DateTime.Now);
                this._isLampConnected = true;
            }

            return ret;
        }

        public bool SendKeepAlive() {
            // checks, whether unit is in master mode

            Log.Debug("SendKeepAlive()");

            // Master mode is confirmed by the ComMasterAE/ComMasterAC pair. One retry is made
            // before false is returned.
            comMessage message = this.SendDeviceMessage(ComTortarexMessages.CheckMode);
            bool ret = (message.bData1 == (byte)ComTortarexAnswers.ComMasterAE) &&
                       (message.bData2 == (byte)ComTortarexAnswers.ComMasterAC);


            if (!ret) {
                message = this.SendDeviceMessage(ComTortarexMessages.CheckMode);
                ret = (message.bData1 == (byte)ComTortarexAnswers.ComMasterAE) &&
                      (message.bData2 == (byte)ComTortarexAnswers.ComMasterAC);
            }

            return ret;
        }

        #endregion

        #region Methods

        public bool EnterMasterMode() {
            // sets unit into master mode
            Trace.WriteLine("Enter Mastermode...");

            Log.Debug("EnterMasterMode()");
            this.Validator.ValidKeepAlive = true;
            // The flag is set without reading a reply; later failures in SendMessage or
            // GetSpotTemperature clear it.
            this.SendComMessage(ComTortarexMessages.EnterMasterMode());

            this._isConnectedMasterMode = true;
            this._countError = 0;
            return true;
        }

        public bool LeafMasterMode() {
            // leafs master mode
            this.Validator.ValidKeepAlive = true;

            Log.Debug("LeafMasterMode()");
            this.SendComMessage(ComTortarexMessages.LeafMasterMode());

            this._isConnectedMasterMode = false;
            this._countError = 0;
            return true;
        }

        public double SendSpotChannelValue(byte spotAddress, byte channel, byte value, BaseSettings settings) {
            // set spot channel value
            Log.Debug(string.Format("SendSpotChannelValue() - spotChannel: {0}, value: {1}", channel, value));

            comMessage msg = ComTortarexMessages.MasterModeSpotChannelValue(spotAddress, channel, value, settings);
            this.SendComMessage(msg);
            // Gives the device a short pause before the next channel write.
            Thread.Sleep(5);

            Trace.WriteLine(string.Format("SendSpotChannelValue() - spot: {0}, spotChannel: {1}, value: {2}", spotAddress, channel, value));
            return 0;
        }

        public double SendT5ChannelValue(byte channel, byte value, BaseSettings settings) {
            // set T5 channel value
            Log.Debug(string.Format("SendSpotChannelValue() - spotChannel: {0}, value: {1}", channel, value));

            comMessage msg = ComTortarexMessages.MasterT5ChannelValue(channel, value, settings);
            this.SendComMessage(msg);

            return 0;
        }

        public bool TransactionBegin() {
            // Transactions do not nest; a second begin without an end throws.
            if (this._activeTransaction) {
                throw new Exception("Transaction already open, try to close first...");
            }

            // The lock is sent without reading a reply, while TransactionEnd waits for the unlock
            // reply.
            this.SendComMessage(ComTortarexMessages.LockDevice());
            this._activeTransaction = true;
            if (!this._activeTransaction) {
                Log.Debug("TransactionBegin() - error - can't open transaction");
            }

            return this._activeTransaction;
        }

        public bool TransactionEnd() {
            Log.Debug("TransactionEnd()");
            this.SendDeviceMessage(ComTortarexMessages.UnlockDevice());
            this._activeTransaction = false;

            return true;
        }

        protected bool LockDevice() {
            Log.Debug("LockDevice() - start function");
            this.SendDeviceMessage(ComTortarexMessages.LockDevice());
            Log.Debug("LockDevice() - end function - result: unknown");

            return true;
        }

        private comMessage SendDeviceMessage(comMessage msg) {
            comMessage message = new comMessage();
            Log.Debug("SendDeviceMessage() - outgoing message: {0}", msg.ToString());

            try {
                // Stale bytes are dropped first so the reply read belongs to this message. Any
                // port or read failure is rethrown as a generic exception.
                this.DiscardInBuffer();
                this.SendComMessage(msg);
                message = this.receiveMessage();
            }
            catch {
                throw new Exception("Error while send message");
            }

            Log.Debug("SendDeviceMessage() - incoming message: {0}", message.ToString());
            return message;
        }

        protected double SendMessage(comMessage message, int delay, bool withTemprature) {
            // Connects lazily; -1 signals that the port could not be opened.
            if (!this.Connected) {
                if (!this.Connect()) {
                    return -1;
                }
            }

            Log.Debug(String.Format("SendMessage() - outgoing message: {0}; delay: {1}; withTemprature: {2}", message.ToString(), delay, withTemprature));
				Trace.WriteLine("Write: " + message.ToString());
				this.SendComMessage(message);
            message = this.receiveMessage();
				Trace.WriteLine("Read: " + message.ToString());
				Log.Debug("SendMessage() - incoming message: {0}", message.ToString());
            Trace.WriteLine(message.ToString());
            
            if (withTemprature) {
                double temp = GetTemp(message);
                
                // Both bytes 0 or both 255 count as a failed reading and report 0 degrees. Any
                // other reply resets the count and marks master mode as active.
                if (message.bData1 == 0 && message.bData2 == 0 ||
                   (message.bData1 == 255 && message.bData2 == 255)) {
                    Log.Debug(string.Format("SendMessage() - error - temprature: {0}", temp));
                    this._countError++;
                    temp = 0;
                }
                else {
                    this._isConnectedMasterMode = true;
                    this._countError = 0;
                }

                // On the third failure in a row (count 3 > 2) it waits one second, drops master
                // mode and throws.
                if (this._countError > 2) {
                    Thread.Sleep(1000);
                    this._isConnectedMasterMode = false;
                    throw new InvalidOperationException("3 failed packages");
                }

                Log.Debug(string.Format("SendMessage() - temprature: {0}", temp));
                return temp;
            }
            else {
                this._isConnectedMasterMode = true;
                // Without a temperature the reply is not checked, and 1 means sent.
                return 1;   
            }
        }

        public double GetSpotTemperature(byte address, bool fromKSQ) {
            // gets curent spot temperature

            double temp = 0;

            try {
                // When fromKSQ is true nothing is sent and the result stays 0.
                if (!fromKSQ) {
                    Thread.Sleep(2);

                    this.DiscardInBuffer();
                    this.SendComMessage(ComTortarexMessages.GetSpotTemperature(address));

                    temp = GetTemp(this.receiveMessage());
                    Thread.Sleep(10);
                }
            }
            catch {
                // After a failure with the port gone, master mode is left before the error is
                // rethrown.
                if (!this.Connected) {
                    this.LeafMasterMode();
                }
                throw new Exception("Error while get GetSpotTemperature()");
            }

            // check fail
            if (this.IsConnectedMasterMode && temp == -273) {
                System.Threading.Thread.Sleep(100);

                //check device is in master mode
                for (int i = 0; i < 7; i++) {
                    comMessage msg = this.SendDeviceMessage(ComTortarexMessages.CheckMode);
                    bool isMasterMode = (msg.bData1 == (byte)ComTortarexAnswers.ComMasterAE) &&
                                       	(msg.bData2 == (byte)ComTortarexAnswers.ComMasterAC);

                    if (isMasterMode) {
                        return 0;
                    }

                    System.Threading.Thread.Sleep(100);
                }

                this._isConnectedMasterMode = false;
            }

            return temp;
        }

        protected double SendMessage(byte Instruction, byte Address, byte Data1, byte Data2, int Delay, bool withTemprature) {
            // Only the address and data bytes are copied into the message.
            comMessage message = new comMessage();

            message.bAddress = Address;
            message.bData1 = Data1;
            message.bData2 = Data2;

				Trace.WriteLine(message.ToString());

            return this.SendMessage(message, Delay, withTemprature);
        }

        protected static double GetTemp(comMessage msg) {
            byte[] buff = new byte[2] { 
                msg.bData1, 
                msg.bData2 
            };
            // BitConverter uses machine byte order, so on a little-endian machine bData1 is the
            // low byte.
            ushort raw = BitConverter.ToUInt16(buff, 0);

            ushort MaskAnalogValue = 1023;
            // Keeps the low 10 bits, a reading from 0 to 1023.
            int reading = raw & MaskAnalogValue;
            // Example: bData1=0, bData2=2 gives raw 512. That yields resistance 10.3*(2560-5120) =
            // -26368, supply 512*25.5 = 13056, ratio about 2.02 and log about 0.703.
            double resistance = 10.3 * (reading * 5 - 5120);
            double supply = reading * 5.1 * 5;
            double log = Math.Log(-resistance / supply);
            // This has the shape of the beta thermistor equation with 298.15 K as reference;
            // subtracting 273 gives Celsius. Continuing the example: 1030108/(3455-209.6) is about
            // 317.4, so about 44.4 degrees. A reading of 0 divides by zero, the log becomes
            // infinite and the result is -273.
            return (3455.0 * 298.15) / (3455.0 - log * 298.15) - 273.0;
        }

        /// <summary>
        /// Always throws after recording and tracing, so code after a call never runs.
        /// </summary>
        protected void AddLastError(string error) {
            this._lastErrors.Add(error);
            Trace.WriteLine(error);
            throw new Exception(error);
        }
        #endregion
    }
}
