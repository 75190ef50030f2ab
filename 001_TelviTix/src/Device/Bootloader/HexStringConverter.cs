/*
 * Turns a string of hex digit pairs into bytes, for example "0A1F" into {0x0A, 0x1F}; an odd
 * length or a non-hex digit throws.
 */
using System;

namespace TelviTix.Device.Bootloader
{
    public static class HexStringConverter
    {
        public static byte[] ToByteArray(String HexString)
        {
            int NumberChars = HexString.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
            return bytes;
        }
    }
}
