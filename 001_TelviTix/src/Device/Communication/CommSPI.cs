using TelviTix.Device.Communication.SPI;

namespace TelviTix.Device.Communication
{
    public partial class CommSPI : ICommunication
    {
        /// <summary>
        /// Created and connected in the constructor; the Spi setter can replace it, after which
        /// every member talks to the new instance.
        /// </summary>
        protected SpiTortarex _spi = new SpiTortarex();

        protected bool _masterMode = false;
        /// <summary>
        /// Cleared while in master mode, so IsConnectedDevice does not send lamp probes into a
        /// master-mode session.
        /// </summary>
        protected bool _allowCheckConnection = true;
        protected byte _addressT5Chn1 = 0;
        protected byte _addressT5Chn2 = 1;
        protected Lamp _lastLamp = null;
        private const ushort AddressNumberOfSpots = 1;

        public CommSPI()
        {
            // Vendor and product IDs the bridge looks for when Connect runs on the next line.
            _spi.Vendor_ID = 0x16c0;
            _spi.Product_ID = 0x480;
            _connected = _spi.Connect();
            // Starts from a known slave state whatever mode the controller was left in;
            // _masterMode stays false to match.
            _spi.LeafMasterMode();
        }

        public void UpdateTemperature(ref Lamp lamp)
        { }

        /// <summary>
        /// hardware version
        /// </summary>
        public string VersionHardware
        {
            get { return ("not implemented"); }
        }
        /// <summary>
        /// firmware version
        /// </summary>
        public string VersionFirmware
        {
            get { return ("not implemented"); }
        }

        /// <summary>
        /// Set only by the constructor's connect result; IsConnected reads the live state from _spi
        /// instead.
        /// </summary>
        protected bool _connected = false;
        /// <summary>
        /// check if SPI is connected
        /// </summary>
        public bool IsConnected
        { 
            get
            {
                return (_spi.Connected);
            }
        }

        /// <summary>
        /// Check if the device is connected
        /// </summary>
        public bool IsConnectedDevice
        {
            get
            {
                // In master mode the state comes from the temperature replies SpiTortarex tracks,
                // without extra traffic; outside it, IsConnectedLamp probes the lamp and can block
                // for about a second.
                if(_masterMode)
                {
                    return(_spi.IsConnectedMasterMode);
                } else
                {
                    // Returns true without probing while a check is not allowed.
                    if (!_allowCheckConnection)
                        return true;
                    return(_spi.IsConnectedLamp());
                }
            }
        }
        
        /// <summary>
        /// pointer to SPI class
        /// </summary>
        public TelviTix.Device.Communication.SPI.SpiTortarex  Spi
        {
            get { return (_spi); }
            set { _spi = value; }
        }

        public bool Close()
        {
            _spi.Close();

            return true;
        }
    }
}
