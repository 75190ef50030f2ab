/*
 * Holds one four-byte SPI message made of instruction, address and two data bytes. It exposes the
 * message as a byte array in that order, as a 16-bit value built from the two data bytes, and as
 * hex text.
 */
using System;

namespace TelviTix.Device.Communication.SPI
{
    public class spiMessage
    {

        private byte _bData1;
        private byte _bData2;
        private byte _bInstruction;
        /// <summary>
        /// Defaults to 1, the same default as SpiTortarex's lamp address.
        /// </summary>
        private byte _bAddress = 1;

        /// <summary>
        /// Leaves instruction and data at 0 with address 1, so ToString gives 00-01-00-00.
        /// </summary>
        public spiMessage ()
	    {}
        public spiMessage(byte instruction, byte address, byte data1, byte data2)
        {
            bData1 = data1;
            bData2 = data2;
            bInstruction = instruction;
            bAddress = address;
        }

        public byte bData1
        {
            get { return (_bData1); }
            set { _bData1 = value; }
        }

        public byte bData2
        {
            get { return (_bData2); }
            set { _bData2 = value; }
        }

        public byte bInstruction
        {
            get { return (_bInstruction); }
            set { _bInstruction = value; }
        }

        public byte bAddress
        {
            get { return (_bAddress); }
            set { _bAddress = value; }
        }

        public byte[] bPackage
        {
            get
            {
                // A new array is built on each read, so changing the returned array leaves the
                // message unchanged.
                return (new byte[] { bInstruction, bAddress, bData1, bData2 });
            }
        }
        public int nValue
        {
            get
            {
                // On a little-endian machine bData1 is the low byte: 0x34 and 0x12 give 0x1234.
                return BitConverter.ToUInt16(new byte[] { bData1, bData2 }, 0);
            }
        }

        override public string ToString()
        {
            // Prints the bytes in the same order as bPackage, as hex joined by hyphens.
            return BitConverter.ToString(new byte[] { bInstruction, bAddress, bData1, bData2 });
        }

    }
}
