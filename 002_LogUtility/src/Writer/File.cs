/*
 * Appends a message's formatted line to error.log in the current directory, only when its content
 * starts with one of a fixed set of prefixes; any other message is dropped.
 */
using System;
using System.IO;

namespace LogUtility.Writer
{
    public class File:IWriter
    {
        private string _fileName = "error.log";
        public void AddMessage(Message message)
        {
            if (message.Content.StartsWith("SetEepromByte() - error -") ||
                message.Content.StartsWith("GetEepromByte() - Error ") ||
                message.Content.StartsWith("EepromCheckAddressAndValue() - Invalid Eeprom ") ||
                message.Content.StartsWith("SPI - Connect() - ") ||
                message.Content.StartsWith("SpiConn - _countSpots() - error ")
                )
            {
                // AppendText creates the file if it is absent, and the using block closes it after
                // each line.
                using (StreamWriter myfile = System.IO.File.AppendText(_fileName))
                {
                    myfile.WriteLine(message.ToString());
                }
            }
        }
    }
}
