/*
 * Builds the three-byte comMessage packages for the adapter protocol. For Tortarex commands, the
 * command code travels in the first byte (the comMessage address slot), followed by two data
 * bytes. The KSQ test messages instead put the spot address first and the KSQ code second. Most
 * builders return fixed packages. A few pack indexes, channels and types into bit fields of the
 * first data byte, and the T5 and spot channel builders ask BaseSettings for the channel address.
 * Every builder creates a new object on each call or property read, so callers may change the
 * result freely.
 */
using TelviTix.Device.DeviceSettings;

namespace TelviTix.Device.Communication.COM
{
    public class ComTortarexMessages
    {
        public enum KsqCommand
        {
            SetChannel1 = 0x01,
            SetChannel2 = 0x02,
            SetChannel3 = 0x03,
            SetChannel4 = 0x04,
            SetChannel5 = 0x05,
            GetChannel1 = 0x06,
            GetChannel2 = 0x07,
            GetChannel3 = 0x08,
            GetChannel4 = 0x09,
            GetChannel5 = 0x0a,
            GetTemprature = 0x0b,
            GetVoltage = 0x0c,
            GetVoltageOCR = 0x0d,
            Test = 0x0e,
            /// <summary>
            /// Reset shares the value 0x04 with SetChannel4, so the two are the same byte on the
            /// wire and the same enum value in code.
            /// </summary>
            Reset = 0x04
        }

        public enum TortarexCommand
        {
            EnterMastermode = 0x81,
            LeafMastermode = 0x83,

            EnterLockmode = 0x82,
            LeafLockmode = 0x84,

            GetSpotTemprature = 0x85,
            CheckAlive = 0x86,
            CheckMode = 0x87,
            Reboot = 0x88,
            VersionInfo = 0x89,

            LoadSpotToWorkVector = 0x8b,
            LoadT5ToWorkVector = 0x8c,
            GetColorTable = 0x8d,
            FillWorkVector = 0x8e,
            SaveSpotWorkVector = 0x8f,
            SaveT5WorkVector = 0x90,
            GetSpotWorkVector = 0x91,
            GetT5WorkVector = 0x92,

            FillColorTable = 0x93,
            SaveColorTable = 0x94,
            GetTempColorTable = 0x95,
            
            /// <summary>
            /// TimeSet and TimeGet reuse the values of EnterLockmode (0x82) and LeafLockmode
            /// (0x84), so LockDevice and FillTime send the same command byte and differ only in
            /// their data bytes.
            /// </summary>
            TimeSet = 0x82,
            TimeGet = 0x84,
            TimeSave = 0x8a,

            SetSpotChannel = 0x96,
            KeepAlive = 0xff
        }

        public enum UsbInstruction
        {
            SpiCommunication = 0x01,
            SetSpiPrescaler = 0xe3
        }

        protected const byte DEFAULT_DATA1 = 0x00;
        protected const byte DEFAULT_DATA2 = 0x00;

        protected const byte USB_SLOW_PRESCALER = 21;
        protected const byte USB_MASTER_PRESCALER = 5;
        protected const byte USB_LOCK_PRESCALER = 15;

        public static comMessage FillColorTable(byte index, byte channel, byte value)
        {
            // The index keeps its low four bits and the channel moves into the high four: index 3
            // with channel 2 gives 0x23. Higher channel bits fall off in the byte cast, so channel
            // 16 gives the same byte as channel 0.
            index = (byte)((index & 0x0f) | channel << 4);
            return new comMessage((byte)TortarexCommand.FillColorTable, index, value);
        }

        public static comMessage SaveTempColorTable
        {
            get { return new comMessage((byte)TortarexCommand.SaveColorTable, 0x00, 0x00); }
        }

        public static comMessage GetTempColorTable
        {
            get { return new comMessage((byte)TortarexCommand.GetTempColorTable, 0x00, 0x00); }
        }

        public static comMessage GetColorTable
        {
            get { return new comMessage((byte)TortarexCommand.GetColorTable, 0x00, 0x00); }
        }

        public static comMessage MasterT5ChannelValue(byte lampAddress, byte value, BaseSettings settings)
        {
            // The channel address comes from the settings.
            return new comMessage((byte)TortarexCommand.SetSpotChannel, settings.GetT5ChannelAddress(lampAddress), value);
        }

        public static comMessage MasterModeSpotChannelValue(byte address, byte spotChannelAdress, byte value, BaseSettings settings)
        {
            // The spot channel address is resolved through the settings from the device address
            // and channel number, and the value goes in the last byte.
            return new comMessage((byte)TortarexCommand.SetSpotChannel, settings.GetSpotChannelAddress(address, spotChannelAdress), value);
        }

        public static comMessage MasterSpotConnected(byte address)
        {
            // Puts the spot address in the first byte and the KSQ Test code second, the reverse of
            // the Tortarex layout; this produces the same bytes as TestDummy.
            return new comMessage(address, (byte)KsqCommand.Test, 0x00);
        }

        public static comMessage LockDevice()
        {
            return new comMessage((byte)TortarexCommand.EnterLockmode, 0x00, 0x00);
        }

        public static comMessage UnlockDevice()
        {
            return new comMessage((byte)TortarexCommand.LeafLockmode, 0x00, 0x00);
        }

        public static comMessage LeafMasterMode()
        {
            return new comMessage((byte)TortarexCommand.LeafMastermode, 0x00, 0x00);
        }

        public static comMessage VersionInfo()
        {
            return new comMessage((byte)TortarexCommand.VersionInfo, 0x00, 0x00);
        }

        public static comMessage CheckMode
        {
            get { return new comMessage((byte)TortarexCommand.CheckMode, 0x00, 0x00); }
        }

        public static comMessage GetSpotTemperature(byte address)
        {
            return new comMessage((byte)TortarexCommand.GetSpotTemprature, address, 0x00);
        }
        
        public static comMessage GetSpotTemperatureFromKSQ(byte address)
        {
            // Unlike the KSQ test messages, this puts the KSQ code first and the address second.
            return new comMessage((byte)KsqCommand.GetTemprature, address, 0x00);
        }
        
        public static comMessage GetSpotNodes(byte address)
        {
            return new comMessage((byte)TortarexCommand.GetSpotWorkVector, 0x00, 0x00);
        }

        public static comMessage GetT5Nodes(byte address)
        {
            return new comMessage((byte)TortarexCommand.GetT5WorkVector, 0x00, 0x00);
        }

        public static comMessage SaveSpotWorkVector(byte address)
        {
            return new comMessage((byte)TortarexCommand.SaveSpotWorkVector, address, 0x00);
        }

        public static comMessage SaveT5WorkVector(byte address)
        {
            return new comMessage((byte)TortarexCommand.SaveT5WorkVector, address, 0x00);
        }

        public static comMessage FillWorkVector(byte nodeIndex, byte type, byte value)
        {
            // The node index keeps its low four bits, and one flag bit is set at position type+3:
            // node 5 with type 1 gives 0x15. Type 0 sets bit 3, inside the index bits, so node 5
            // gives 0x0D. Type 5 shifts the flag past the byte, so only the index remains.
            nodeIndex = (byte)((nodeIndex & 0x0f) | (0x01 << (type + 3)));
            return new comMessage((byte)TortarexCommand.FillWorkVector, nodeIndex, value);
        }

        public static comMessage FillTime(byte type, byte value)
        {
            // The type becomes a single flag bit: type 0 gives 0x10 and type 3 gives 0x80, while
            // type 4 gives 0 after the byte cast. The value rides in the last byte under the
            // TimeSet code.
            type = (byte)(1 << (type + 4));
            return new comMessage((byte)TortarexCommand.TimeSet, type, value);
        }

        public static comMessage SaveTime
        {
            get { return new comMessage((byte)TortarexCommand.TimeSave, 0x00, 0x00); }
        }

        public static comMessage LoadSpotNodes(byte address)
        {
            return new comMessage((byte)TortarexCommand.LoadSpotToWorkVector, address, 0x00);
        }

        public static comMessage LoadT5Nodes(byte address)
        {
            return new comMessage((byte)TortarexCommand.LoadT5ToWorkVector, address, 0x00);
        }

        public static comMessage EnterMasterMode()
        {
            return new comMessage((byte)TortarexCommand.EnterMastermode, 0x00, 0x00);
        }

        public static comMessage Dummy(byte address)
        {
            // The given address becomes the first byte, followed by two zero data bytes.
            return new comMessage(address, 0x00, 0x00);
        }

        public static comMessage KeepAlive
        {
            get { return new comMessage((byte)TortarexCommand.KeepAlive, 0x00, 0x00); }
        }

        public static comMessage TestDummy(byte spotAddress)
        {
            return new comMessage(spotAddress, (byte)KsqCommand.Test, 0x00);
        }

        public static byte GetChannelCommandSet(byte channel)
        {
            // Maps channels 1 to 5 onto SetChannel1 to SetChannel5, so channel 3 gives 0x03;
            // anything else gives 0x00, including 0, which wraps to 255 on the byte decrement.
            channel--;
            switch (channel)
            {
                case 0: return (byte)KsqCommand.SetChannel1;
                case 1: return (byte)KsqCommand.SetChannel2;
                case 2: return (byte)KsqCommand.SetChannel3;
                case 3: return (byte)KsqCommand.SetChannel4;
                case 4: return (byte)KsqCommand.SetChannel5;
                default: return 0x00;
            }
        }

    }
}
