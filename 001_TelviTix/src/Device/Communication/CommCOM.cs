/*
 * Talks to a lamp device through the shared ComTortarex port. On first use it reads the device
 * type and spot count. It switches the device in and out of master mode, and in master mode it
 * sends per-lamp channel values and keep-alive messages. Version and LampSettings are filled by a
 * single request/reply exchange. Both send paths pass LampSettings to the port, so the first send
 * can trigger that exchange. The _masterMode flag gates all sending and picks which connection
 * probe IsConnectedDevice uses.
 */
using System;
using System.Diagnostics;
using System.Threading;
using TelviTix.Device.Communication.COM;
using TelviTix.Device.DeviceSettings;
using Version = TelviTix.Device.Communication.COM.Version;

namespace TelviTix.Device.Communication
{
    public class CommCOM : ICommunication
    {
        #region members
        /// <summary>
        /// Changed only through the MasterMode setter. It gates sending and selects the probe in
        /// IsConnectedDevice.
        /// </summary>
        protected bool _masterMode    = false;
		protected byte _addressT5Chn1 = 0x00;
		protected byte _addressT5Chn2 = 0x01;

        protected Lamp _lastLamp;
        /// <summary>
        /// Cleared while master mode is on, so no lamp probe is sent then.
        /// </summary>
        protected bool _allowCheckConnection = true;

		protected string _versionFirmware = string.Empty;
		protected string _versionHardware = string.Empty;
        protected bool _connected = false;
        
        protected ComTortarex _port = ComTortarex.Instance;
        protected Version _version;
        protected BaseSettings _lampSettings;
        #endregion

        #region constants
        private const ushort AddressNumberOfSpots = 0x0001;
        #endregion    
		
        #region constructor
        public CommCOM()
        {
            _connected = _port.Connected;

            // _masterMode is still false here, so it cannot tell whether the unit was left in
            // master mode; the unit is told to leave it, as CommSPI does.
            if(_connected)
                _port.LeafMasterMode();
        }
        #endregion
		
        #region public methods

        /// <summary>
        /// Lazy: the first access runs InitVersion, which also fills LampSettings.
        /// </summary>
        public Version Version 
        { 
            get 
            {
                if (_version == null)
                    InitVersion();
                return _version; 
            } 
        }
        public BaseSettings LampSettings
        {
            get
            {
                if (_lampSettings == null)
                    InitVersion();
                return _lampSettings;
            }
        }
        public bool IsConnected
        {
            get { return  _port.Connected; }
        }
        /// <summary>
        /// Returns false as soon as the port itself is down. Otherwise it asks the device, using
        /// the master-mode probe or the lamp probe depending on the current mode.
        /// </summary>
        public bool IsConnectedDevice
        {
            get 
            {
                if(IsConnected == false)
                    return false;

                if(_masterMode)
                    return _port.IsConnectedMasterMode;
                else if(_allowCheckConnection)
                    return _port.IsConnectedLamp();

                return true;
            }
        }
        public ComTortarex Com
        {
            get { return _port; }
            set { _port = value; }
        }

        public bool Close()
        {
            _port.Close();
            return true;
        }

        public bool MasterMode
        {
            get
            {
                return this._masterMode;
            }
            set
            {
                _allowCheckConnection = (value == false);
                // A command goes out only when the state changes, so setting the same value twice
                // sends nothing.
                if  (value == true  && _masterMode == false)
                    _port.EnterMasterMode();
                else if (value == false && _masterMode == true)
                    _port.LeafMasterMode();
                this._masterMode = value;
            }
        }
        

        /// <summary>
        /// The lamp's address is narrowed to a byte and the reading is written back into the
        /// caller's lamp. A T5 lamp throws before the port is touched.
        /// </summary>
        public void UpdateTemperature(ref Lamp lamp)
        {
            if(lamp.Type == Lamp.Types.T5)
                throw new Exception("T5 temperature is not implemented!");

            lamp.LastTemprature = _port.GetSpotTemperature((byte)lamp.Address, false);
        }
        
        /// <summary>
        /// Returns -1 outside master mode without sending anything. For a T5 lamp the channel
        /// argument is unused and the result is a fixed 1.0. Other lamps return whatever the port
        /// reports.
        /// </summary>
        public double SendChannelValueToSpot(Lamp lamp, byte channel, byte value)
        {
            if (MasterMode == false)
                return -1;

            byte lampAdress = 0x00;
            double tempState = 1.0;

            if (lamp.Type == Lamp.Types.T5)
            {
                lampAdress = (byte)lamp.Address;
                _port.SendT5ChannelValue(lampAdress, value, LampSettings);
                System.Diagnostics.Trace.WriteLine(lamp.Name + " (" + lamp.Address.ToString() + ") " + value.ToString());
            }
            else
            {
                tempState = _port.SendSpotChannelValue((byte)lamp.Address, channel, value, LampSettings);
            }

            _lastLamp = lamp;
            return tempState;
        }

        public bool KeepAlive()
        {
            if(MasterMode == false)
                return false;
            _port.SendKeepAlive();
            return true;
        }
       
        #endregion
        #region protected methods
        protected void InitVersion()
        {
            var message = new comMessage[3];

            // Stale input is dropped first so that the two replies read below belong to this
            // request. The 500 ms pause gives the device time to answer.
            _port.DiscardInBuffer();
            _port.SendComMessage(ComTortarexMessages.VersionInfo());
            Thread.Sleep(500);
            message = _port.receiveMessages(2);
            
            _version = new Version();
			// The first reply's first data byte selects the device type, e.g. 0x03 gives T5. Any
			// value not listed maps to Undefined.
			switch(message[0].bData1)
            {
                case 0x01:
                    _version.Device = DeviceVersion.Hybrid;
                    break;
                case 0x02:
                    _version.Device = DeviceVersion.Sirius;
                    break;
                case 0x03:
                    _version.Device = DeviceVersion.T5;
                    break;
                case 0x04:
                    _version.Device = DeviceVersion.HybridOsram;
                    break;
                case 0x05:
                    _version.Device = DeviceVersion.SiriusOsram;
                    break;
                default:
                    _version.Device = DeviceVersion.Undefined;
                    break;
            }
			_version.NumberOfSpots = Convert.ToInt32(message[0].bData2);
            // Counts above 8 are rejected before the settings are chosen, and the version is
            // read again on the next access.
            if (_version.NumberOfSpots > 8)
            {
                _version = null;
                throw new Exception("Number of spots must not be greater 8!");
            }
            _lampSettings = DeviceSettings.BaseSettings.CreateByDeviceVersion(_version.Device);
        }
        #endregion
    }

	public class CommChangeEventArgs : EventArgs
	{
		public bool IsSpi;
		public bool IsCom;
		public bool IsLastSpi;
		public bool IsLastCom;
	}
}
