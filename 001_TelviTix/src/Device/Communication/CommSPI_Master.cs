using System;
using System.Linq;
using TelviTix.Device.Communication.SPI;


namespace TelviTix.Device.Communication
{
    public partial class CommSPI : ICommunication
    {
        /// <summary>
        /// enter master mode
        /// </summary>
        public bool MasterMode
        {
            get { return (_masterMode); }
            set 
            { 
                //enter or leave master mode?
                _allowCheckConnection = !value;
                // Sends mode switches only on a real change, so setting the same value twice sends
                // nothing.
                if(value && !_masterMode)
                {
                    //enter master mode
                    _spi.EnterMasterMode();
                }
                else if (!value && _masterMode)
                {
                    //leaf master mode
                    _spi.LeafMasterMode();
                }

                _masterMode = value;
            }
        }

        /// <summary>
        /// send a byte (value) to the spot (SpotID) and return the temperature
        /// </summary>
        /// <param name="lamp"></param>
        /// <param name="channel">channel from 0 - 3</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public double SendChannelValueToSpot(Lamp lamp, byte channel, byte value)
        {
            // Returns -1 without touching the bus when not in master mode; callers can tell this
            // apart from 0 (no temperature).
            if (!MasterMode)
                return -1;
            byte address = 0;
            double temp = 1;
            // A T5 module is addressed directly by its own address and ignores channel; its reply,
            // like an LED's, is the reading of the lamp sent to before.
            if (lamp.Type == Lamp.Types.T5)
            { // module
                address = (byte)lamp.Address;
                temp = _spi.SendSpotChannelValue(address, value);
                System.Diagnostics.Trace.WriteLine(lamp.Name + " (" + lamp.Address.ToString() + ") " + value.ToString());
            }
            else
            {
                //spot
                address = (byte)((lamp.Address - 1) * 4 + channel + 1);
                temp = _spi.SendSpotChannelValue(address, value);
            }

            // The reply to this send is stored on the lamp sent to before, not on the current one.
            // A 0 reply, meaning no board or a dummy packet, leaves the old value in place.
            if (_lastLamp != null && _lastLamp.Type == Lamp.Types.LED && temp != 0)
            { // only absolut temps
                _lastLamp.LastTemprature = temp;
                System.Diagnostics.Trace.WriteLine("Set LastTempreture for Spot " + _lastLamp.Address);
            }
            else
            {
                if(_lastLamp != null)
                    System.Diagnostics.Trace.WriteLine("Last Lamp Type:" + _lastLamp.Type + " temp:" + temp.ToString());
                else
                    System.Diagnostics.Trace.WriteLine("Last Lamp is NULL temp:" + temp.ToString());
            }
         
            // Remembered so the next send's reply can be stored on this lamp.
            _lastLamp = lamp;

            return temp;
        }

        public bool KeepAlive()
        {
            // Outside master mode nothing is sent and false is returned; in it, the result of
            // SendKeepAlive is ignored and true is returned.
            if (!MasterMode)
                return false;
            _spi.SendKeepAlive();
            return (true);
        }



    }
}
