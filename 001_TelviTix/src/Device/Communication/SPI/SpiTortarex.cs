/*
 * Drives a lamp controller over the SPI link of its base class with four-byte messages. Two send
 * paths exist: SendDeviceMessage waits a fixed 10 ms and returns the raw reply, and is used for
 * probing, EEPROM access, locking and transactions; SendMessage reconnects when needed, waits a
 * caller-chosen delay and, for spot values, turns the reply into a temperature while tracking the
 * master-mode connection state. The code reads the result of a check from the reply to the message
 * sent after it, which is why checks are followed by a Dummy. Every reported failure goes through
 * AddLastError, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelviTix.Device.Communication.SPI
{
    public class SpiTortarex : Spi
    {
        /// <summary>
        /// Device address put into every command built here; defaults to 1.
        /// </summary>
        protected byte _addressLamp = 0x01;
        protected const int DefaultTimeout = 0;
        protected bool _activeTransaction = false;
        /// <summary>
        /// Set when master mode is entered and by any non-error temperature reply; cleared when
        /// master mode is left or after three error replies in a row.
        /// </summary>
        protected bool _isConnectedMasterMode = false;
        protected List<string> _lastErrors = new List<string>();
       /// <summary>
       /// Counts error replies to temperature requests in a row; a good reply or a mode change
       /// resets it to 0.
       /// </summary>
       protected int _countError = 0;
#region public functions

        public bool IsConnectedMasterMode
        {
            get
            {
                return (_isConnectedMasterMode);
            }
        }

        public byte AddressDevice
        {
            get { return (_addressLamp); }
            set { _addressLamp = value; }
        }
        /// <summary>
        /// check if device is connected
        /// </summary>
        /// <returns></returns>
        public bool IsConnectedLamp()
        {
            if (!Connected)
                return (false);

            // While a transaction is open, reports connected without sending any probe.
            if (_activeTransaction)
                return (true);


            spiMessage msg;
            int count = 4;
            int countValid = 0;

            // Four Dummy probes 250 ms apart, so the check takes about a second; at least two
            // replies must carry the dummy pair.
            while (count-- != 0)
            {
                msg = SendDeviceMessage(SpiTortarexMessages.Dummy(AddressDevice));

                if(msg.bData1 == 0xB8 && msg.bData2 == 0xAB)
                    countValid++;
                System.Threading.Thread.Sleep(250);
            }

            if (countValid >= 2)
                return (true);

            // On failure the base link is reconnected before false is returned.
            Connect();

            return (false);
        }

        /// <summary>
        /// keep alive package for device
        /// </summary>
        /// <returns></returns>
        public bool SendKeepAlive()
        {
            // Skipped, and reported as fine, when anything was sent in the last 2000 ms; with no
            // send recorded the difference is int.MaxValue, so the first call always sends.
            if (Validator.TimeDiffLastPackagesSend() < 2000)
                return (true);

            LogUtility.Log.Debug("SendKeepAlive()");

            spiMessage msg = SendDeviceMessage(SpiTortarexMessages.KeepAlive);
            bool check = msg.bData1 == 0xB8 && msg.bData2 == 0xAB;

            // One retry: the keep-alive counts as failed only when both replies miss the dummy
            // pair.
            if(!check)
            {
                msg = SendDeviceMessage(SpiTortarexMessages.KeepAlive);
                check = (msg.bData1 == 0xB8 && msg.bData2 == 0xAB);
            }
            // A success resets the Validator's failure count and a failure adds one, so the result
            // turns false from the second failed call in a row.
            Validator.ValidKeepAlive = check;
                
            return (Validator.ValidKeepAlive);
        }

        /// <summary>
        /// Enter SPI master mode
        /// </summary>
        /// <returns></returns>
        public bool EnterMasterMode()
        {
            System.Diagnostics.Trace.WriteLine("Enter Mastermode...");
            LogUtility.Log.Debug("EnterMasterMode()");
            // Resets the keep-alive failure count, so ValidKeepAlive reads true after the switch.
            Validator.ValidKeepAlive = true;

            // Fixed order with a wait after each step: slow prescaler, manual mode with 600 ms,
            // master mode, then the master prescaler. Replies are not checked, so the connected
            // flag below is set whatever the device answered.
            SendMessage(SpiTortarexMessages.UsbSlowPrescaler, 100, false);
            SendMessage(SpiTortarexMessages.ManuelMode(AddressDevice), 600, false);
            SendMessage(SpiTortarexMessages.MasterMode(AddressDevice), 100, false);
            SendMessage(SpiTortarexMessages.UsbMasterPrescaler, 100, false);
            _isConnectedMasterMode = true;
            _countError = 0;

             return (true);
        }

        public bool LeafMasterMode()
        {
            Validator.ValidKeepAlive = true;
            LogUtility.Log.Debug("LeafMasterMode()");

            // Leaves master mode first and only then falls back to the slow prescaler, waiting 200
            // ms after it.
            SendMessage(SpiTortarexMessages.LeafMasterMode(AddressDevice), 10, false);
            SendMessage(SpiTortarexMessages.UsbSlowPrescaler, 200, false);
            _isConnectedMasterMode = false;
            _countError = 0;
            
            return (true);
        }

        /// <summary>
        /// Send the spot value to the device in master mode
        /// </summary>
        /// <param name="spotChannel"></param>
        /// <param name="value"></param>
        public double SendSpotChannelValue(byte spotChannel, byte value)
        {
            LogUtility.Log.Debug(string.Format("SendSpotChannelValue() - spotChannel: {0}, value: {1}", spotChannel, value));
            // Waits 15 ms and parses the reply as a temperature: 0 for an error or dummy reply, -1
            // when reconnecting fails.
            return (SendMessage(SpiTortarexMessages.MasterSpotChannelValue(AddressDevice, spotChannel, value), 15, true));
        }

         /// <summary>
        /// set a eeprom byte
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetEepromByte(ushort address, byte value)
        {
            const int maxTryErrors = 30;
            spiMessage msg;
            int count = maxTryErrors;
           
            LogUtility.Log.Debug(string.Format("SetEepromByte() - address: {0}, value: {1}", address, value));

            // Up to 30 rounds of setting the address and value, reading both back, writing, then
            // checking the reply to a Dummy for the success pair; the first success returns true.
            while (count-- > 0)
            {      
                SetEepromAddress(address);
                SetEepromValue(value);

                // A mismatch inside the check goes through AddLastError, which throws, so it
                // leaves this method as an exception.
                if (EepromCheckAddressAndValue(address, value))
                {
                    SendDeviceMessage(SpiTortarexMessages.EepromWrite(AddressDevice));
                    // check erfolg
                    msg = SendDeviceMessage(SpiTortarexMessages.Dummy(AddressDevice));
                    if (msg.bData2 == 0x1A && msg.bData1 == 0x0A)
                    {
                        LogUtility.Log.Debug(string.Format("SetEepromByte() - success - address: {0}, value: {1}", address, value));
                        return (true);
                    }

                }
            }

            LogUtility.Log.Debug(string.Format("SetEepromByte() - error - address: {0}, value: {1}", address, value));
            // AddLastError records the text and throws it, so callers see this failure as an
            // exception.
            AddLastError("Error while write Eeprom byte: " + value.ToString() + " at address: " + address.ToString());

            return (false);
        }
        /// <summary>
        /// Get a EEPROM byte from the device
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public byte GetEepromByte(ushort address)
        {
            spiMessage msg = new spiMessage();
            // On a little-endian machine pack[0] is the low byte: address 0x0102 gives 0x02 then
            // 0x01, compared with bData1 and bData2.
            byte[] addressPack = BitConverter.GetBytes(address);
            int tryCount = 30;

            LogUtility.Log.Debug("GetEepromByte() - address: {0}", address);

            // The address comes back in the reply to the Dummy that follows EepromCheckAddress;
            // the loop stops at the first match.
            while (tryCount-- > 0)
            {
                SetEepromAddress(address);
                
                SendDeviceMessage(SpiTortarexMessages.EepromCheckAddress(AddressDevice));
                
                msg = SendDeviceMessage(SpiTortarexMessages.Dummy(AddressDevice));
                
                if ( msg.bData1 == addressPack[0] && msg.bData2 == addressPack[1])
                    break;
            }

            // Because of the post-decrement, tryCount is 0 when the 30th attempt matches and is -1
            // only when all 30 attempts fail.
            if (tryCount < 0)
            {
                AddLastError("Error while set address...");
                System.Diagnostics.Trace.WriteLine("Error set address to: " + address.ToString() + " get: " + msg.ToString());
                LogUtility.Log.Debug("GetEepromByte() - Error while set address... - address: {0}", address);
                throw new Exception("Error while try to set EEPROM address to: " + address.ToString());
            }

            // address gesetzt, Eeprom ableiten
            SendDeviceMessage(SpiTortarexMessages.EepromRead(AddressDevice));
            // Read, then the value check, then a Dummy: the stored byte arrives in bData1 of the
            // Dummy's reply.
            SendDeviceMessage(SpiTortarexMessages.EepromCheckValue(AddressDevice));
            msg = SendDeviceMessage(SpiTortarexMessages.Dummy(AddressDevice));
            LogUtility.Log.Debug(string.Format("GetEepromByte() - address: {0}, value: {1}", address, msg.bData1));
            return (msg.bData1);
        }

        /// <summary>
        /// Transaktion beginnen
        /// </summary>
        /// <returns></returns>
        public bool TransactionBegin()
        {
            int maxTry = 10;

            // Only one transaction may be open at a time; a second begin without an end throws.
            if (_activeTransaction)
                throw new Exception("Transaction already open, try to close first...");
            // in transaktion gehen
            while (!_activeTransaction && maxTry-- != 0)
            {

                // Up to 10 tries through the base class's startTransaction, with 200 ms between
                // failed tries.
                if (startTransaction())
                    _activeTransaction = true;
                else
                {
                    System.Threading.Thread.Sleep(200);
                }
            }

            if (!_activeTransaction)
            {
                LogUtility.Log.Debug("TransactionBegin() - error - can't open transaction");
            }

            // After ten failures this returns false instead of throwing.
            return (_activeTransaction);
        }

        public bool TransactionEnd()
        {
            LogUtility.Log.Debug("TransactionEnd()");
            // Closes the transaction, then sends the slow prescaler command directly and ignores
            // its reply.
            closeTransaction();
            SendDeviceMessage(SpiTortarexMessages.UsbSlowPrescaler);

            return (true);
        }

#endregion

        protected bool LockDevice()
        {
            LogUtility.Log.Debug("LockDevice() - start function");
            // The slow prescaler goes first, and its reply alone can already pass the check, in
            // which case no lock command is sent.
            spiMessage msg = SendDeviceMessage(SpiTortarexMessages.UsbSlowPrescaler);
            int errorCount = 0;

            // At most 10 LockDevice sends; the result is whether the last reply's bData1 equals
            // 0xa2.
            while (msg.bData1 != 0xa2 && errorCount++ < 10)
            {
                msg = SendDeviceMessage(SpiTortarexMessages.LockDevice(AddressDevice));
            }
            LogUtility.Log.Debug(string.Format("LockDevice() - end function - result: {0}",(msg.bData1 == 0xa2)));
            return (msg.bData1 == 0xa2);
        }

        /// <summary>
        /// Set the EEPROM memory address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        protected bool SetEepromAddress(ushort address)
        {
            byte[] pack = BitConverter.GetBytes(address);
            LogUtility.Log.Debug("SetEepromAddress() - value: {0}", address);
            // Low byte first, then high byte, split the same way as in GetEepromByte.
            SendDeviceMessage(SpiTortarexMessages.EepromSetLowAddress(AddressDevice, pack[0]));
            SendDeviceMessage(SpiTortarexMessages.EepromSetHighAddress(AddressDevice, pack[1]));

            return (true);
        }

        /// <summary>
        /// Set the EEPROM memory value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool SetEepromValue(byte value)
        {
            LogUtility.Log.Debug("SetEepromValue() - value: {0}", value);
            SendDeviceMessage(SpiTortarexMessages.EepromSetValue(AddressDevice, value));
            return (true);
        }

        /// <summary>
        /// check if EEPROM value and memory address have same value
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool EepromCheckAddressAndValue(ushort address, byte value)
        {
            spiMessage msg;
            byte[] pack = BitConverter.GetBytes(address);
            // The address is checked in the reply to EepromCheckValue, and the value in the reply
            // to the Dummy that follows it.
            SendDeviceMessage(SpiTortarexMessages.EepromCheckAddress(AddressDevice));
            msg = SendDeviceMessage(SpiTortarexMessages.EepromCheckValue(AddressDevice));
            if (msg.bData1 != pack[0] || msg.bData2 != pack[1])
            {
                AddLastError("Invalid Eeprom address");
                LogUtility.Log.Debug(string.Format("EepromCheckAddressAndValue() - Invalid Eeprom address - address: {0}; value: {1}", address, value));
                return (false);
            }

            msg = SendDeviceMessage(SpiTortarexMessages.Dummy(AddressDevice));

            if (msg.bData1 != value)
            {
                AddLastError("Invalid Eeprom value");
                LogUtility.Log.Debug(string.Format("EepromCheckAddressAndValue() - Invalid Eeprom value - address: {0}; value: {1}", address, value));
                return (false);

            }
            return (true);
        }

        /// <summary>
        /// sends a message via the SPI bus to the device
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private spiMessage SendDeviceMessage(spiMessage msg)
        {
            spiMessage retValue = new spiMessage();

            System.Diagnostics.Trace.WriteLine("Send device message...");
            System.Diagnostics.Trace.WriteLine("SEND: " + msg.ToString());
            LogUtility.Log.Debug("SendDeviceMessage() - outgoing message: {0}", msg.ToString());
            // Unlike SendMessage, this sends without checking Connected and always waits 10 ms
            // before reading the reply.
            SendSpiMessage(msg);
            System.Threading.Thread.Sleep(10);
            retValue = receiveMessage();
            LogUtility.Log.Debug("SendDeviceMessage() - incoming message: {0}", retValue.ToString());
            System.Diagnostics.Trace.WriteLine("RECV: " + retValue.ToString());

            return (retValue);
        }

        protected double SendMessage(spiMessage message, int delay, bool withTemprature)
        {
            // Reconnects on demand; if that fails, -1 is returned and nothing is sent.
            if (!Connected)
            {
                if (!Connect())
                {
                    return (-1);
                }
            }
                

            LogUtility.Log.Debug(string.Format("SendMessage() - outgoing message: {0}; delay: {1}; withTemprature: {2}", message.ToString(), delay, withTemprature));
            SendSpiMessage(message);
            System.Threading.Thread.Sleep(delay);
            message = receiveMessage();
            LogUtility.Log.Debug("SendMessage() - incoming message: {0}", message.ToString());
            System.Diagnostics.Trace.WriteLine(message.ToString());

            if (withTemprature)
            {
                double retValue = SpiTortarex.GetTemp(message);
                // A reply with both bytes 0 or both 0xFF counts as an error: 0 is returned and the
                // error count grows. Any other reply, the dummy pair included, marks master mode
                // as connected and resets the count.
                if ((message.bData1 == 0 && message.bData2 == 0) || (message.bData1 == 0xFF && message.bData2 == 0xFF))
                { // leiterplatte nicht verbunden
                    LogUtility.Log.Debug(string.Format("SendMessage() - error - temprature: {0}", retValue));
                    _countError++;
                    retValue = 0;
                }
                else
                {
                    _isConnectedMasterMode = true;
                    _countError = 0;
                }

                // Three error replies in a row mark master mode as disconnected: counts 1 and 2
                // keep it, 3 clears it.
                if (_countError > 2)
                {
                    _isConnectedMasterMode = false;
                }
                LogUtility.Log.Debug(string.Format("SendMessage() - temprature: {0}", retValue));
                return (retValue);
            }
            // Commands sent without a temperature read mark the connection as up and return 1.
            _isConnectedMasterMode = true;
            return (1);
        }

        /// <summary>
        /// Builds the message from its four bytes and sends it like the overload above.
        /// </summary>
        protected double SendMessage(byte Instruction, byte Address, byte Data1, byte Data2, int Delay, bool withTemprature)
        {
            spiMessage msg = new spiMessage();

            msg.bInstruction = Instruction;
            msg.bAddress = Address;
            msg.bData1 = Data1;
            msg.bData2 = Data2;
           return(SendMessage(msg, Delay, withTemprature));
        }

        /// <summary>
        /// helper function to convert the temperature message into a readable value
        /// </summary>
        protected static double GetTemp(spiMessage msg)
        {
            UInt16 ret = 0;
            
            // Combines the two bytes into one value (bData1 low on a little-endian machine) and
            // keeps its low 10 bits, 0 to 1023.
            ret = BitConverter.ToUInt16(new byte[] {msg.bData1, msg.bData2}, 0);
            UInt16 bitMask = 0x3FF;
            ret = (UInt16)(ret & bitMask);

            // Only the full dummy pair returns 0; a reading may have either byte alone.
            if (msg.bData1 == 0xB8 && msg.bData2 == 0xAB)
            { // Dummy Package received
                return (0);
            }

            // Worked example: a reading of 512 gives u1 = 10.3 × (2560 − 5120) = −26368 and U2 =
            // 13056, so ln(2.0196) ≈ 0.703 and 1030108 / (3455 − 209.6) ≈ 317.4, minus 273 ≈ 44.4;
            // larger readings give lower results.
            int reading = ret;
            double u1 = 10.3 * ((reading * 5) - 5120.0);
            double U2 = (reading * 5.1 * 5);
            double ln = (Math.Log(-(u1 / U2)));
            return (3455.0 * 298.15) / (3455.0 - ln * 298.15) - 273;
        }

        protected void AddLastError(string error)
        {
          
            // Each error is kept in _lastErrors and traced, then thrown, so this method never
            // returns normally.
            _lastErrors.Add(error);
            System.Diagnostics.Trace.WriteLine(error);
            throw (new Exception(error));
        }
    }

}
