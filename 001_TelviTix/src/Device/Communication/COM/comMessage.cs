/*
 * Holds one three-byte package: an address byte, which defaults to 0x01, and two data bytes.
 * bPackage lays them out in send order (address, data1, data2) as a fresh array on each read.
 */
using System;

namespace TelviTix.Device.Communication.COM
{
    public class comMessage
    {
        private byte _bData1;
        private byte _bData2;
        private byte _bAddress = 0x01;

        public comMessage()
        {
        }

        public comMessage(byte address, byte data1, byte data2)
        {
            bData1 = data1;
            bData2 = data2;
            bAddress = address;
        }

        public byte bData1
        {
            get { return _bData1; }
            set { _bData1 = value; }
        }

        public byte bData2
        {
            get { return _bData2; }
            set { _bData2 = value; }
        }

        public byte bAddress
        {
            get { return _bAddress; }
            set { _bAddress = value; }
        }

        public byte[] bPackage
        {
            get { return new byte[3] { bAddress, bData1, bData2 }; }
        }

        //Compatibility
        public int nValue
        {
            // BitConverter uses the machine byte order; on little-endian systems data1 is the low
            // byte, so data1 0x34 with data2 0x12 gives 0x1234 (4660).
            get { return BitConverter.ToUInt16(new byte[2] { bData1, bData2 }, 0); }
        }

        public override string ToString()
        {
            // Formats the bytes as hyphen-separated hex, for example 01-34-12.
            return BitConverter.ToString(new [] { bAddress, bData1, bData2 });
        }
    }
}
