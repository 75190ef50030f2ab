/*
 * Builds the spiMessage packages used over the USB adapter, each made from an instruction byte, a
 * slave address and two data bytes. Most device commands use the SpiCommunication instruction,
 * with a SpiCommand code in the first data byte. Channel builders OR a channel number into that
 * code, while the prescaler messages use SetSpiPrescaler with the prescaler in the address field.
 * EEPROM access is split into separate messages for the low and high address, the value, the write
 * or read, and the checks, each aimed at one slave device. Every builder returns a new object.
 */
using TelviTix.Device.DeviceSettings;

namespace TelviTix.Device.Communication.SPI
{
    public class SpiTortarexMessages
    {
        public enum UsbInstruction
        {
            SpiCommunication = 0x01,
            SetSpiPrescaler = 0xe3
        }

        public enum SpiCommand
        {
            SetSpotChannelValueInMasterMode = 0x80,
            CheckSpotInMasterMode = 0x88,
            EnterMasterMode = 0xec,
            LeafMasterMode = 0xff,
            EepromAddressLow = 0xc7,
            EepromAddressHigh = 0xc1,
            EepromWrite = 0xcf,
            EepromRead = 0xcc,
            EepromValue = 0xc2,
            EepromCheckValue = 0xc3,
            EepromCheckAddress = 0xc4,
            ReadData = 0xaa,
            LockDevice = 0xe4,
            UnlockDevice = 0xe6
        }

        /// <summary>
        /// Data bytes used by Default.
        /// </summary>
        protected const byte DEFAULT_DATA1 = 0x00;
        protected const byte DEFAULT_DATA2 = 0x00;

        /// <summary>
        /// Prescaler values placed in the address field of the SetSpiPrescaler messages below.
        /// </summary>
        protected const byte USB_SLOW_PRESCALER = 21;
        protected const byte USB_MASTER_PRESCALER = 5;
        protected const byte USB_LOCK_PRESCALER = 15;

        #region device commands

        public static spiMessage MasterSpotChannelValue(byte address, byte spotChannelAdress, byte value)
        {
            // The channel is ORed into 0x80, so channel 3 gives 0x83; the top bit is always set,
            // whatever the channel.
            byte data1 = (byte)(spotChannelAdress | (byte) SpiCommand.SetSpotChannelValueInMasterMode);
            return new spiMessage((byte) UsbInstruction.SpiCommunication, address, data1, value);
        }
        public static spiMessage MasterSpotConnected(byte address, byte spotChannelAddress)
        {
            // The channel is ORed into 0x88; since bit 3 is already set, channel 3 gives 0x8B,
            // while channels 0 and 8 both give 0x88.
            byte data1 = (byte)(spotChannelAddress | (byte)SpiCommand.CheckSpotInMasterMode);
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, data1, 0x00);
        }

        public static spiMessage MasterCheckFirstSpot(byte address)
        {
            // Adding 8 to the enum gives 0x90, and 0x55 goes in the second data byte.
            byte data1 = (byte)(8 + SpiCommand.CheckSpotInMasterMode);
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, data1, 0x55);
        }


        public static spiMessage LockDevice(byte address)
        {
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, (byte)SpiCommand.LockDevice, 0x00);
        }

        public static spiMessage UnlockDevice(byte address)
        {
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, (byte)SpiCommand.UnlockDevice, 0x00);
        }

        public static spiMessage LeafMasterMode(byte address)
        {
            // Both data bytes are 0xff.
            return new spiMessage((byte) UsbInstruction.SpiCommunication, address, (byte)SpiCommand.LeafMasterMode, 0xff);
        }

        public static spiMessage MasterMode(byte address)
        {
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, (byte)SpiCommand.EnterMasterMode, 0x00);
        }

        public static spiMessage ManuelMode(byte address)
        {
            // Produces the same bytes as LeafMasterMode for the same address.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, 0xff, 0xff);
        }

        public static spiMessage Default(byte address)
        {
            // Both data bytes are zero.
            return new spiMessage((byte) UsbInstruction.SpiCommunication, address, DEFAULT_DATA1, DEFAULT_DATA2);
        }

        public static spiMessage Dummy(byte address)
        {
            // Sends the ReadData code 0xaa in both data bytes.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, address, (byte)SpiCommand.ReadData, (byte)SpiCommand.ReadData);
        }

        /// <summary>
        /// The slave-address field carries the prescaler.
        /// </summary>
        public static spiMessage UsbSlowPrescaler
        {
            // Prescaler 21 with zero data bytes; the master and lock-device variants below use 5
            // and 15, with 0x02 in both data bytes.
            get { return new spiMessage((byte)UsbInstruction.SetSpiPrescaler, USB_SLOW_PRESCALER, 0x00, 0x00); }
        }

        public static spiMessage UsbMasterPrescaler
        {
            get { return new spiMessage((byte)UsbInstruction.SetSpiPrescaler, USB_MASTER_PRESCALER, 0x02, 0x02); }
        }

        public static spiMessage UsbLockDevicePrescaler
        {
            get { return new spiMessage((byte)UsbInstruction.SetSpiPrescaler, USB_LOCK_PRESCALER, 0x02, 0x02); }
        }

        public static spiMessage UsbCheckConnection
        {
            // Uses instruction byte 0xab, which is not part of UsbInstruction, with 0x01 in the
            // other three places.
            get { return new spiMessage(0xab, 0x01, 0x01, 0x01); }
        }

        public static spiMessage KeepAlive
        {
            get
            {
                // Starts from Default with slave address 0xfd, then overwrites the data bytes with
                // 0x7f and 0x00.
                var msg = Default(0xfd);
                msg.bData1 = 0x7f;
                msg.bData2 = 0x00;
                return msg;
            }
        }

        #endregion

        #region eeprom spi commands

        /// <summary>
        ///  Creates a new SetLowAddress Instruction 
        /// </summary>
        /// <param name="deviceAddress"> The Slaveaddress of the target device </param>
        /// <param name="eepromLowAddress">The last 8 bit of the EEPROM address</param>
        public static spiMessage EepromSetLowAddress(byte deviceAddress, byte eepromLowAddress)
        {
            // The command code goes in the first data byte and the low address byte in the second.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromAddressLow, eepromLowAddress);
        }

        /// <summary>
        /// Create a new SetHighAddress Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        /// <param name="eepromHighAddress">The firest two bits of the EEPROM address</param>
        public static spiMessage EepromSetHighAddress(byte deviceAddress, byte eepromHighAddress)
        {
            // Same layout as the low-address message, with the high part in the second data byte.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromAddressHigh, eepromHighAddress);
        }

        /// <summary>
        /// Creates a new EepromWrite Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        public static spiMessage EepromWrite(byte deviceAddress)
        {
            // The write code is repeated in both data bytes.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromWrite, (byte)SpiCommand.EepromWrite);
        }

        public static spiMessage EepromRead(byte deviceAddress)
        {
            // Like EepromWrite, the read code fills both data bytes.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromRead, (byte)SpiCommand.EepromRead);
        }

        /// <summary>
        /// Creates a new SetEepromValue Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        /// <param name="value">The value which has to be written in the EEPROM</param>
        public static spiMessage EepromSetValue(byte deviceAddress, byte value)
        {
            // The value to store travels in the second data byte.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromValue, value);
        }

        /// <summary>
        /// Creates a new CheckEepromValue Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        public static spiMessage EepromCheckValue(byte deviceAddress)
        {
            // Repeats the check code in both data bytes, as EepromCheckAddress below does too.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromCheckValue, (byte)SpiCommand.EepromCheckValue);
        }
        /// <summary>
        /// Creates a new CheckEepromAddress Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        public static spiMessage EepromCheckAddress(byte deviceAddress)
        {
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromCheckAddress, (byte)SpiCommand.EepromCheckAddress);
        }

        /// <summary>
        /// Creates a new TestDummy Instruction
        /// </summary>
        /// <param name="deviceAddress">The Slaveaddress of the target device</param>
        /// <param name="value">The value</param>
        public static spiMessage TestDummy(byte deviceAddress, byte value)
        {
            // Builds the same bytes as EepromSetValue for the same address and value.
            return new spiMessage((byte)UsbInstruction.SpiCommunication, deviceAddress,
                                  (byte)SpiCommand.EepromValue, value);
        }

        #endregion
    }
}
