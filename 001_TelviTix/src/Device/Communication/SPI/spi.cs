/*
 * Exchanges fixed-size packets with a USB HID device, chosen by Vendor_ID and Product_ID, through
 * a native library. Connect opens the device and drains pending input. Connected reconnects lazily
 * whenever the flag is false, and a failed write clears that flag. Replies are polled into a
 * 10-byte buffer, and their first four bytes become an spiMessage. Validator records each sent and
 * received message along with the connection flag. The obsolete methods chain fixed command
 * sequences separated by sleeps.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

using LogUtility;

namespace TelviTix.Device.Communication.SPI
{
    public class Spi
    {
        /// <summary>
        /// Milliseconds slept between lock attempts in _lockDevice.
        /// </summary>
        private const int TIMEOUT = 12;
        private const byte EEPROM_READ = 0xCC;
        private const byte EEPROM_WRITE = 0xCF;
        private const byte EEPROM_ADR_HIGH = 0xC1;
        private const byte EEPROM_ADR_LOW = 0xC7;

        private const byte LAST_VALUE = 0xAA;
        /// <summary>
        /// Maximum read attempts in receiveMessage, each followed by a 1 ms sleep.
        /// </summary>
        private const int ReceiveTimeout = 40;

        public Validator Validator = new Validator();

        private uint VendorID;
        private uint ProductID;
        /// <summary>
        /// Set by Connect and cleared by Close or by a failed write; passed to Validator with every
        /// message.
        /// </summary>
        private bool bConnected = false;

        #region ...anbindung am eigene DLL.... -> AtUsbHid.dll


        /// <summary>
        /// The native functions take no device handle, so every Spi instance talks to whichever
        /// device the library last opened.
        /// </summary>
        [DllImport("AtUsbHid.dll")]
        private static extern bool findHidDevice(uint VendorID, uint ProductID);

        [DllImport("AtUsbHid.dll")]
        private static extern void closeDevice();

        [DllImport("AtUsbHid.dll")]
        private static extern bool writeData([In, MarshalAs(UnmanagedType.LPArray)] byte[] buf);

        [DllImport("AtUsbHid.dll")]
        private static extern bool readData([Out, MarshalAs(UnmanagedType.LPArray)] byte[] buf);

        [DllImport("AtUsbHid.dll")]
        private static extern int hidRegisterDeviceNotification(IntPtr hWnd);

        [DllImport("AtUsbHid.dll")]
        private static extern void hidUnregisterDeviceNotification(IntPtr hWnd);


        #endregion


        //copy-constructor
        public Spi(Spi orgSPI)
        {
            // Copies only the IDs; the new instance starts disconnected.
            this.Vendor_ID = orgSPI.Vendor_ID;
            this.Product_ID = orgSPI.Product_ID;
        }

        public Spi()
        {
        }
        ~Spi()
        {
        }

        public uint Vendor_ID { get { return this.VendorID; } set { this.VendorID = value; } }
        public uint Product_ID { get { return this.ProductID; } set { this.ProductID = value; } }

        /// <summary>
        /// Reading this property has side effects: when disconnected it calls Connect, which opens
        /// the device and drains input.
        /// </summary>
        public virtual bool Connected
        {
            get
            {
                if (!this.bConnected)
                    Connect();

                return this.bConnected;
            }
        }

        public void SendSpiMessage(spiMessage msg)
        {
            this.sendMessage(msg);
        }


        private void sendMessage(spiMessage msg)
        {
            // Recorded with the connection flag as it was before the write; a failed write
            // surfaces only through bConnected.
            Validator.AddSendMessage(msg, this.bConnected);
            Log.Debug("SPI - sendMessage() - {0}", msg.ToString());
            this.write_Data(msg.bPackage);
        }

        public spiMessage receiveMessage()
        {
            // A fresh zeroed buffer, so the loop below keeps going until a read puts a non-zero
            // value in byte 0 or 1.
            byte[] package = new byte[10];
            int timeout = ReceiveTimeout;

            // Post-decrement trace: data on the first read leaves timeout at 39 and logs 1; no
            // data ever gives 40 reads, ends at -1 and logs 41.
            while (package[0] == 0 && package[1] == 0 && timeout-- > 0)
            {
                this.read_Data(package);
                Log.Debug(string.Format("SPI - receiveMessage() - timeout:{0} - data:{1:X02} {2:X02} {3:X02} {4:X02}", timeout, package[0], package[1], package[2], package[3]));
                System.Threading.Thread.Sleep(1);
            }


            Trace.WriteLine("Need " + (ReceiveTimeout - timeout) + " ms to receive data");
            Log.Debug("SPI - receiveMessage() - time: {0}ms", ReceiveTimeout - timeout);

            // Only the first four bytes are used; the rest of the buffer is ignored.
            spiMessage msg = new spiMessage();
            msg.bInstruction = package[0];
            msg.bAddress = package[1];
            msg.bData1 = package[2];
            msg.bData2 = package[3];
            this.Validator.AddReceiveMessage(msg, this.bConnected);

            return msg;
        }


        #region alleds-Vorlayers for SPI
        [System.Obsolete("use CommSPI")]
        public bool SetManualMode()
        {
            // Returns false only when no connection can be made; the replies read afterwards are
            // not checked.
            if (!this.Connected)
                return false;

            spiMessage spi2 = new spiMessage();
            spi2.bInstruction = 0xE3;
            spi2.bAddress = 0x0f;
            this.sendMessage(spi2);
            System.Threading.Thread.Sleep(5);
            this.receiveMessage();

            spi2.bInstruction = 0x01;
            spi2.bAddress = 0x01;
            spi2.bData1 = 0xff;
            spi2.bData2 = 0xff;
            this.sendMessage(spi2);

            System.Threading.Thread.Sleep(15);

            spi2.bData1 = 0xD1;
            spi2.bData2 = 0x00;
            this.sendMessage(spi2);
            System.Threading.Thread.Sleep(5);
            spi2 = this.receiveMessage();


            return true;
        }

        [System.Obsolete("use CommSPI")]
        protected bool _lockDevice()
        {
            spiMessage msg = new spiMessage();
            // Reads and discards a pending reply before the lock attempts.
            msg = this.receiveMessage();

            msg = new spiMessage();
            int i = 0;


            // i++ < 10 allows up to 10 sends, stopping early when a reply's bData1 is 0xA2.
            while ((msg.bData1 != 0xA2) && (i++ < 10))
            {
                msg.bInstruction = 0x01;
                msg.bAddress = 0x01;
                msg.bData1 = 0xe4;
                msg.bData2 = 0x00;
                this.sendMessage(msg);
                System.Threading.Thread.Sleep(TIMEOUT);
                msg = this.receiveMessage();
            }
            return (msg.bData1 == 0xA2);
        }

        [System.Obsolete("use CommSPI")]
        public bool startTransaction()
        {
            spiMessage msg = new spiMessage();

            //1. Sende Nachricht!
            msg.bInstruction = 0x01;
            msg.bAddress = 0x01;
            msg.bData1 = 0xFF;
            msg.bData2 = 0xFF;
            this.sendMessage(msg);
            System.Threading.Thread.Sleep(500);

            msg.bInstruction = 0xE3;
            msg.bAddress = 0x0f;
            this.sendMessage(msg);
            System.Threading.Thread.Sleep(5);
            this.receiveMessage();

            // On lock failure it returns false without sending the closing sequence.
            if (!this._lockDevice())
                return false;

            msg.bInstruction = 0xE3;
            msg.bAddress = 0x02;
            this.sendMessage(msg);
            System.Threading.Thread.Sleep(5);
            msg = this.receiveMessage();
            // Reads again until a reply's instruction byte is 0, with no limit on attempts.
            while (msg.bInstruction != 0)
            {
                msg = this.receiveMessage();
            }

            return true;

        }

        [System.Obsolete("use CommSPI")]
        public void closeTransaction()
        {
            spiMessage msg = new spiMessage();
            msg.bInstruction = 0x01;
            msg.bAddress = 0x01;
            msg.bData1 = 0xE6;
            this.sendMessage(msg);
            System.Threading.Thread.Sleep(500);

            this.receiveMessage();
        }
        #endregion alleds-Vorlayers for SPI


        public bool Connect()
        {
            Log.Debug("SPI - Connect()");
            this.bConnected = findHidDevice(this.VendorID, this.ProductID);

            //manchemal wartet die DLL-Routine auf nicht definiert Daten (FF, FF, FF FF), die leider nicht explizit gelöscht
            //werden können. -> Einmal pro "Löschvorgang" den leeren Buffer lesen
            if (this.bConnected)
            {
                byte[] package = new byte[10];
                // Stops at the first read where byte 0 or byte 1 is zero.
                do
                {
                    this.read_Data(package);
                }
                while (package[0] != 0 && package[1] != 0);

            }

            Log.Debug("SPI - Connect() - result: {0}", bConnected.ToString());

            return this.bConnected;
        }

        public void Close()
        {
            Log.Debug("SPI - Close()");
            // Closes the native device whatever the current flag says.
            closeDevice();
            this.bConnected = false;
        }

        public void write_Data(byte[] buf)
        {
            // A failed write marks the link as lost, so the next Connected check reconnects.
            if (!writeData(buf))
            {
                this.bConnected = false;
            }
        }

        public void read_Data(byte[] buf)
        {
            // The native return value is ignored; callers detect that no data arrived from zero
            // bytes in the buffer.
            readData(buf);
        }


    }
}
