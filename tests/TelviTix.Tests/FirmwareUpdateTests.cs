using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TelviTix.Device.Bootloader;
using Xunit;

namespace TelviTix.Tests
{
    public class FirmwareUpdateTests
    {
        private const string Marker = "      PRIRETIA       ";

        [Fact]
        public void FileValidatorAcceptsFirmwareAndNamesTheFirstFailedCheck()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string good = Path.Combine(dir, "fw.bin");
                File.WriteAllText(good, "head" + Marker + "tail");
                string wrongExtension = Path.Combine(dir, "fw.hex");
                File.WriteAllText(wrongExtension, Marker);
                string noMarker = Path.Combine(dir, "other.bin");
                File.WriteAllText(noMarker, "PRIRETIA");
                string tooBig = Path.Combine(dir, "big.bin");
                File.WriteAllText(tooBig, Marker + new string('x', 100000));

                Assert.True(new FileValidator().Validate(good));

                var cases = new Dictionary<string, FileValidatorError>
                {
                    { wrongExtension, FileValidatorError.Extension },
                    { noMarker, FileValidatorError.Content },
                    { tooBig, FileValidatorError.Size }
                };
                foreach (var entry in cases)
                {
                    var validator = new FileValidator();
                    Assert.False(validator.Validate(entry.Key));
                    Assert.Equal(entry.Value, validator.LastError);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Bootloader2SendsTheFileInCheckedPagesToTheUnit()
        {
            var file = new byte[200];
            new Random(7).NextBytes(file);

            using (var unit = new BootloaderUnit(u => u.AnswerPages(0x16)))
            using (var port = new SerialPort(unit.PortName) { ReadTimeout = 500, WriteTimeout = 500 })
            {
                port.Open();
                var boot = new Bootloader2(port);
                var messages = Update(boot, file, unit);

                Assert.True(unit.Done.WaitOne(TimeSpan.FromSeconds(5)), unit.Error ?? "the unit did not finish");
                Assert.Contains(UpdateStateEventArgs.MessageType.FinishUpdateSuccess, messages);
                Assert.DoesNotContain(UpdateStateEventArgs.MessageType.ProcessPageFailure, messages);
                Assert.Equal(256, unit.Received.Count);
                Assert.Equal(file, unit.Received.Take(file.Length).ToArray());
                Assert.All(unit.Received.Skip(file.Length), b => Assert.Equal(0xFF, b));

                boot.Close();
                Assert.False(port.IsOpen);
            }
        }

        [Fact]
        public void Bootloader2ReportsAFailureWhenTheUnitDoesNotConfirmThePage()
        {
            using (var unit = new BootloaderUnit(u => u.AnswerPages(0x00)))
            using (var port = new SerialPort(unit.PortName) { ReadTimeout = 500, WriteTimeout = 500 })
            {
                port.Open();
                var messages = Update(new Bootloader2(port), new byte[200], unit);

                Assert.Contains(UpdateStateEventArgs.MessageType.FinishUpdateFailure, messages);
                Assert.DoesNotContain(UpdateStateEventArgs.MessageType.FinishUpdateSuccess, messages);
            }
        }

        [Fact]
        public void Bootloader2FillsAPageWithTheDataOfEachEightIntelHexLines()
        {
            var data = new byte[256];
            new Random(3).NextBytes(data);
            var lines = new List<string>();
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                var record = new List<byte> { 0x10, (byte)(offset >> 8), (byte)offset, 0x00 };
                record.AddRange(data.Skip(offset).Take(16));
                record.Add((byte)-record.Sum(b => b));
                lines.Add(":" + BitConverter.ToString(record.ToArray()).Replace("-", ""));
            }

            var pages = new HexPageProbe().Pages(string.Join(Environment.NewLine, lines));

            Assert.Equal(2, pages.Count);
            Assert.Equal(data.Take(128).ToArray(), pages[0]);
            Assert.Equal(data.Skip(128).ToArray(), pages[1]);
        }

        [Fact]
        public void BootloaderSendsATextImageCharacterByCharacter()
        {
            const string image = ":10";
            using (var unit = new BootloaderUnit(u =>
            {
                foreach (char c in image)
                {
                    u.Received.Add(u.Read(1)[0]);
                    u.Write(0x11);
                }
            }))
            using (var port = new SerialPort(unit.PortName) { ReadTimeout = 500, WriteTimeout = 500 })
            {
                port.Open();

                Assert.True(new TextImageProbe(port).Flash(image));

                Assert.True(unit.Done.WaitOne(TimeSpan.FromSeconds(5)), unit.Error ?? "the unit got no image");
                Assert.Equal(image, new string(unit.Received.Select(b => (char)b).ToArray()));
            }
        }

        /// <summary>
        /// Runs an update of the given file through the bootloader and returns the messages it raised.
        /// </summary>
        private static List<UpdateStateEventArgs.MessageType> Update(Bootloader2 boot, byte[] file, BootloaderUnit unit)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, file);
            var finished = new ManualResetEvent(false);
            var messages = new List<UpdateStateEventArgs.MessageType>();
            boot.UpdateWorker += (s, e) => { };
            boot.MessageWorker += (s, e) =>
            {
                lock (messages)
                {
                    messages.Add(e.Type);
                }
                if (e.Type == UpdateStateEventArgs.MessageType.FinishUpdateSuccess ||
                    e.Type == UpdateStateEventArgs.MessageType.FinishUpdateFailure)
                {
                    finished.Set();
                }
            };

            boot.SendFile(fileName, true);

            Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)), unit.Error ?? "the update did not finish");
            File.Delete(fileName);
            lock (messages)
            {
                return new List<UpdateStateEventArgs.MessageType>(messages);
            }
        }

        /// <summary>
        /// Reaches the protected page builder of Bootloader2.
        /// </summary>
        private class HexPageProbe : Bootloader2
        {
            public HexPageProbe() : base(null)
            {
            }

            public List<byte[]> Pages(string content)
            {
                return GetPages(content).Select(page => page.Data).ToList();
            }
        }

        /// <summary>
        /// Reaches the protected text image writer of the base bootloader.
        /// </summary>
        private class TextImageProbe : Bootloader
        {
            public TextImageProbe(SerialPort port) : base(port)
            {
            }

            public bool Flash(string content)
            {
                return WriteFlash(content);
            }
        }

        /// <summary>
        /// The lamp's bootloader on the master side of a pseudo-terminal, running the given script on
        /// a thread of its own.
        /// </summary>
        private sealed class BootloaderUnit : IDisposable
        {
            public readonly List<byte> Received = new List<byte>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Error;
            public readonly string PortName;

            private const int EINTR = 4;

            private readonly int _master;
            private readonly int _slave;
            private readonly Action<BootloaderUnit> _script;

            public BootloaderUnit(Action<BootloaderUnit> script)
            {
                Assert.Equal(0, openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
                PortName = Marshal.PtrToStringAnsi(ptsname(_master));
                _script = script;
                new Thread(Run) { IsBackground = true }.Start();
            }

            private void Run()
            {
                try
                {
                    _script(this);
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                Done.Set();
            }

            /// <summary>
            /// Takes the reset, answers the handshake, echoes each 128-byte page and answers its save
            /// command with saveAnswer (0x16 confirms).
            /// </summary>
            public void AnswerPages(byte saveAnswer)
            {
                Expect(0x88, 0xAD, 0xBC);
                Write(0xD9);
                Expect(0x70);
                Write(0x80);
                while (true)
                {
                    byte[] page = Read(128);
                    Write(page);
                    byte command = Read(1)[0];
                    Received.AddRange(page);
                    if (command == 0x42)
                    {
                        Write(0x63);
                        break;
                    }
                    if (command != 0x6F)
                    {
                        throw new InvalidOperationException("unexpected command " + command);
                    }
                    Write(saveAnswer);
                }
            }

            private void Expect(params byte[] expected)
            {
                byte[] got = Read(expected.Length);
                if (!got.SequenceEqual(expected))
                {
                    throw new InvalidOperationException("unexpected " + BitConverter.ToString(got));
                }
            }

            public byte[] Read(int count)
            {
                var data = new byte[count];
                int done = 0;
                while (done < count)
                {
                    var fds = new[] { new PollFd { fd = _master, events = 1 } };
                    int ready = poll(fds, (UIntPtr)1, 15000);
                    if (ready < 0 && Marshal.GetLastWin32Error() == EINTR)
                    {
                        continue;
                    }
                    if (ready <= 0)
                    {
                        throw new TimeoutException("no data from the port");
                    }
                    var chunk = new byte[count - done];
                    int n = (int)read(_master, chunk, (IntPtr)chunk.Length);
                    if (n < 0 && Marshal.GetLastWin32Error() == EINTR)
                    {
                        continue;
                    }
                    if (n <= 0)
                    {
                        throw new IOException("read failed");
                    }
                    Array.Copy(chunk, 0, data, done, n);
                    done += n;
                }
                return data;
            }

            public void Write(params byte[] data)
            {
                write(_master, data, (IntPtr)data.Length);
            }

            public void Dispose()
            {
                close(_slave);
                close(_master);
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct PollFd
            {
                public int fd;
                public short events;
                public short revents;
            }

            [DllImport("libc")]
            private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr winsize);

            [DllImport("libc")]
            private static extern IntPtr ptsname(int fd);

            [DllImport("libc", SetLastError = true)]
            private static extern int poll([In, Out] PollFd[] fds, UIntPtr count, int timeout);

            [DllImport("libc", SetLastError = true)]
            private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

            [DllImport("libc")]
            private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

            [DllImport("libc")]
            private static extern int close(int fd);
        }
    }
}
