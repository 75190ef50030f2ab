/*
 * Drives a firmware update over a serial link on a background thread. SendFile can send a reset
 * sequence first, then starts Worker. Worker waits for the device's handshake, loads the whole
 * file and hands the bytes to WriteFlash. The base WriteFlash(byte[]) sends nothing and returns
 * true, and Bootloader2 supplies the paged transfer. Progress and results go out through
 * UpdateWorker, MessageWorker and FinishWorker, all raised on the worker thread. _shouldStop is
 * shared by the caller's thread and the worker and is checked between steps, so Stop and Close end
 * a run cooperatively.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using TelviTix.Device.Bootloader.Connector;

namespace TelviTix.Device.Bootloader
{

    public class Bootloader
    {
        /// <summary>
        /// Serial wrapper for every read and write. If it is still null when ResetDevice or Worker
        /// runs, it is created with Usart.Create(), which searches for a port by its description.
        /// </summary>
        protected Usart _connector;
        protected Thread _worker = null;
        protected String _fileName;
        /// <summary>
        /// Set by Stop and Close on the caller's thread and cleared by SendFile; the worker loops
        /// read it. It is volatile so the worker thread sees the change.
        /// </summary>
        protected volatile bool _shouldStop;

        /// <summary>
        /// Per-unit progress. The args carry the total count and the count done so far: characters
        /// in the base WriteFlash(string), pages in Bootloader2.
        /// </summary>
        public virtual event EventHandler<UpdateStateEventArgs> UpdateWorker;
        public event EventHandler<UpdateStateEventArgs> FinishWorker;
        public virtual event EventHandler<UpdateStateEventArgs> MessageWorker;
        /// <summary>
        /// Milliseconds that Bootloader2.SendPage sleeps before each page byte. At the default 10,
        /// a 128-byte page takes at least about 1.3 s to write.
        /// </summary>
        public int SleepWrite = 10;
        public int SleepRead = 1000;

        public String FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public Bootloader()
        {
            FinishWorker += OnFinish;
        }


        /// <summary>
        /// Wraps an already configured port; Usart.Create(SerialPort) stores it as given and does
        /// not open it, so its settings and open state are up to the caller.
        /// </summary>
        public Bootloader(SerialPort port)
        {
            FinishWorker += OnFinish;
            _connector = Usart.Create(port);
        }


        ~Bootloader()
        {
            if (_worker != null)
            {
                _worker.Abort();
            }
        }


        /// <summary>
        /// Raises MessageWorker with zero counts and IsRunning true. It stays silent when nobody
        /// has subscribed or once a stop has been requested.
        /// </summary>
        protected void RaiseMessage(string msg, UpdateStateEventArgs.MessageType type)
        {
            if (MessageWorker != null && !_shouldStop)
            {
                MessageWorker(this, new UpdateStateEventArgs(0, 0, true, msg, type));
            }
        }

        /// <summary>
        /// Handshake bytes. Recv* values are awaited from the device and Send* values are written
        /// to it, by EnterBootLoader and ResetDevice.
        /// </summary>
        protected class BootCommands
        {
            public const byte RecvBootloaderAvailable = 0xD9;
            public const byte RecvBootloaderEntered = 0x80;
            public const byte SendBootloaderEnter = 0x70;
            public const byte SendResetFirst = 0x88;
            public const byte SendResetSecond = 0xAD;
            public const byte SendResetThird = 0xBC;
        }

        public Usart Adapter { get { return _connector; } set { _connector = value; } }

        /// <summary>
        /// Returns at once: it stores the file name, optionally sends the reset sequence, aborts
        /// any earlier worker and starts a fresh background thread running Worker.
        /// </summary>
        public void SendFile(String filename, bool withReset)
        {
            _shouldStop = false;
            _fileName = filename;

            if (withReset)
            {
                RaiseMessage("Try to enter Bootloader", UpdateStateEventArgs.MessageType.EnterBootloaderStart);
                ResetDevice();
            }
            else
            {
                // Reported as EnterBootloaderFailure, but Worker still starts below and waits for
                // the handshake.
                MessageWorker(this, new UpdateStateEventArgs(0, 0, true, "No reset", UpdateStateEventArgs.MessageType.EnterBootloaderFailure));
            }
            // Only one transfer runs at a time, so a worker left from an earlier call is aborted
            // before the new one starts.
            if (_worker != null)
            {
                _worker.Abort();
            }

            // A background thread does not keep the process alive on exit.
            _worker = new Thread(Worker) { IsBackground = true };
            _worker.Start();
        }


        protected void OnFinish(object sender, UpdateStateEventArgs args)
        {
            _worker.Abort();
        }

        protected void RequestStop()
        {
            _shouldStop = true;
        }

        /// <summary>
        /// Only sets the flag. The worker ends at its next check, so a serial read that is already
        /// blocking still finishes or times out first.
        /// </summary>
        public void Stop()
        {
            RequestStop();
        }

        /// <summary>
        /// Body of the background thread. Each failed EnterBootLoader attempt raises a failure
        /// message and tries again, until one succeeds or a stop is requested. After a successful
        /// handshake the file is read whole into memory and passed to WriteFlash. A false result,
        /// or any exception inside the try, is reported as FinishUpdateFailure.
        /// </summary>
        protected void Worker()
        {
            if (_connector == null)
            {
                _connector = Usart.Create();

            }

            while (!EnterBootLoader() && !_shouldStop)
            {
                RaiseMessage("Error enter bootloader", UpdateStateEventArgs.MessageType.EnterBootloaderFailure);
            }

            if (!_shouldStop)
            {
                RaiseMessage("Enter bootloader", UpdateStateEventArgs.MessageType.EnterBootloaderSuccess);
                // The file is opened only after the handshake succeeds; FileMode.Open requires the
                // file to exist.
                using (BinaryReader reader = new BinaryReader(File.Open(FileName, FileMode.Open)))
                {
                    try
                    {
                        // A file longer than int.MaxValue bytes makes Convert.ToInt32 throw, and
                        // the catch below turns that into a failure.
                        int fileSize = Convert.ToInt32(reader.BaseStream.Length);
                        byte[] data = new byte[fileSize];
                        reader.Read(data, 0, fileSize);
                        // A page that the unit did not take, or a stop, fails the update.
                        if (!WriteFlash(data))
                        {
                            throw new IOException("Flash not written");
                        }
                    }
                    catch
                    {
                        // The failure goes out twice: as a message, unless a stop was requested,
                        // and through FinishWorker with IsRunning false.
                        RaiseMessage("", UpdateStateEventArgs.MessageType.FinishUpdateFailure);
                        if (FinishWorker != null) FinishWorker(this, new UpdateStateEventArgs(0, 0, false, "", UpdateStateEventArgs.MessageType.FinishUpdateFailure));
                        return;
                    }
                }
            }


            // Reached after a successful write, and also when a stop ended the wait for the
            // handshake. In the second case RaiseMessage stays silent and only FinishWorker fires.
            RaiseMessage("", UpdateStateEventArgs.MessageType.FinishUpdateSuccess);
            if (FinishWorker != null) FinishWorker(this, new UpdateStateEventArgs(0, 0, false, "",UpdateStateEventArgs.MessageType.FinishUpdateSuccess));
        }

        /// <summary>
        /// Waits 500 ms, then writes the three reset bytes 6 ms apart. It returns true whatever
        /// WriteByte reported.
        /// </summary>
        public bool ResetDevice()
        {
            if (_connector == null)
            {
                _connector = Usart.Create();
            }
            Thread.Sleep(500);
            _connector.WriteByte(BootCommands.SendResetFirst);
            Thread.Sleep(6);
            _connector.WriteByte(BootCommands.SendResetSecond);
            Thread.Sleep(6);
            _connector.WriteByte(BootCommands.SendResetThird);
            RaiseMessage("Send reset to device", UpdateStateEventArgs.MessageType.SendReset);
            return true;
        }


        /// <summary>
        /// The base version sends nothing and reports success; Bootloader2 overrides it with the
        /// paged transfer.
        /// </summary>
        protected virtual bool WriteFlash(byte[] data) { return true; }
        /// <summary>
        /// Sends the text one character at a time as single bytes and then waits for reply byte
        /// 0x11. After each character it raises a progress event with the text length and index i,
        /// marked success or failure by the last read.
        /// </summary>
        protected virtual bool WriteFlash(string content)
        {
            int counterMax = 1500;
            byte recvValue = 0;
            bool bRet = false;

            // The loop ends early when a stop is requested.
            for (int i = 0; i < content.Length && !_shouldStop; ++i)
            {
                // Convert.ToByte(char) throws OverflowException for any character above 255.
                bRet = _connector.WriteByte(Convert.ToByte(content[i]));
                Thread.Sleep(3);
                // This overrides the starting value of 1500, so each character gets a single
                // ReadByte call of up to 20 passes.
                counterMax = 1;
                recvValue = 0;
                while (recvValue != 0x11 && (counterMax--) > 0)
                {
                    bRet = _connector.ReadByte(ref recvValue, 20);

                }
                if (UpdateWorker != null)
                {
                    if (bRet == true)
                    {
                        UpdateWorker(this, new UpdateStateEventArgs(content.Length, i, true, "", UpdateStateEventArgs.MessageType.ProcessPageSuccess));
                    }
                    else
                    {
                        UpdateWorker(this, new UpdateStateEventArgs(content.Length, i, true, "", UpdateStateEventArgs.MessageType.ProcessPageFailure));
                    }

                }
                bRet = false;
            }

            // Per-character failures show up only as ProcessPageFailure events. The result is true
            // whether the loop finished or stopped early.
            return true;
        }

        /// <summary>
        /// Requests a stop first, so the worker's next check ends it, then closes the port. A read
        /// or write still in progress then fails inside Usart and returns false.
        /// </summary>
        public void Close()
        {
            RequestStop();
            if (_connector != null)
            {
                _connector.Close();
            }
        }

        /// <summary>
        /// Replaces the connector: the old port is closed and a new one is opened at once for the
        /// given device name, so a name that cannot be opened throws here.
        /// </summary>
        public void SetComPort(string port)
        {
            if (_connector != null)
            {
                _connector.Close();
                _connector = null;
            }

            if (_connector == null)
            {
                _connector = Usart.Create(new Usart.ComPortInfo("Com", port));
            }
        }

        /// <summary>
        /// Three waits, each of up to 100 ReadByte calls with a 500-pass timeout: one for 0xD9, a
        /// second for 0xD9, then, after 0x70 is written, one for 0x80. If any wait runs out the
        /// method returns false, and Worker calls it again.
        /// </summary>
        protected bool EnterBootLoader()
        {
            byte value = 0;
            int counterMax = 100;

            while (value != BootCommands.RecvBootloaderAvailable && (counterMax--) > 0)
            {
                _connector.ReadByte(ref value, 500);
            }
            // When a wait runs out, the post-decrement leaves counterMax at -1, which this check
            // catches.
            if (counterMax <= 0)
            {
                return false;
            }

            counterMax = 100;
            while (value != BootCommands.RecvBootloaderAvailable && (counterMax--) > 0)
            {
                _connector.ReadByte(ref value, 500);
            }
            if (counterMax <= 0)
            {
                return false;
            }

            Thread.Sleep(100);
            _connector.WriteByte(BootCommands.SendBootloaderEnter);

            counterMax = 100;
            while (value != BootCommands.RecvBootloaderEntered && (counterMax--) > 0)
            {
                if (value != 0)
                    value = 1;
                _connector.ReadByte(ref value, 500);
            }
            if (counterMax <= 0)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Immutable snapshot sent with every event. The constructor takes the total before the
    /// processed count, the reverse of the field order, so callers pass (total, done).
    /// </summary>
    public class UpdateStateEventArgs : EventArgs
    {
        public readonly int ProcessedBytes;
        public readonly int BytesToProcess;
        public readonly bool IsRunning;
        public readonly string Message;
        public readonly MessageType Type;

        /// <summary>
        /// Stage and outcome of each event. Message is empty for several of them, so the type is
        /// what tells them apart.
        /// </summary>
        public enum MessageType
        {
            Unknown,
            EnterBootloaderSuccess,
            EnterBootloaderStart,
            EnterBootloaderFailure,
            SendReset,
            ProcessPageSuccess,
            ProcessPageFailure,
            FinishUpdateSuccess,
            FinishUpdateFailure
        }

        public UpdateStateEventArgs(int bytesToProcess, int processedBytes, bool isRunning, string msg, MessageType type)
        {
            ProcessedBytes = processedBytes;
            BytesToProcess = bytesToProcess;
            IsRunning = isRunning;
            Message = msg;
            Type = type;
        }
    }
}
