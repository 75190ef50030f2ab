/*
 * Implements the paged flash transfer on top of Bootloader. WriteFlash splits the image, given as
 * raw bytes or Intel HEX text, into 128-byte pages. Each page is written byte by byte and checked
 * against the device's echo; on a mismatch it is resent after ResetPage. A matching page is then
 * committed with SavePage, or with AllDone for the last page. A failed commit, exhausted retries
 * or a stop request makes WriteFlash return false, which Worker reports as a failed update.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace TelviTix.Device.Bootloader
{
    public class Bootloader2 : Bootloader
    {
        public Bootloader2(SerialPort port)
        {
            FinishWorker += OnFinish;
            _connector = TelviTix.Device.Bootloader.Connector.Usart.Create(port);
        }

        public override event EventHandler<UpdateStateEventArgs> UpdateWorker;

        /// <summary>
        /// The first event announces the page count with zero pages done. currentCount advances
        /// through the progress event at the end of each page, and when it equals the last index
        /// the page is committed with AllDone instead of SavePage. Trace with a progress subscriber
        /// and a 300-byte image: three pages, the third holding 44 data bytes and 84 bytes of 0xFF;
        /// pages 0 and 1 are committed with SavePage and page 2 with AllDone.
        /// </summary>
        protected override bool WriteFlash(byte[] data)
        {
            int tryNext = 5;
            int currentCount = 0;
            bool sent;

            List<Page> pages = GetPages(data);
            UpdateWorker(this, new UpdateStateEventArgs(pages.Count, currentCount, true, "", UpdateStateEventArgs.MessageType.ProcessPageSuccess));
            foreach (var page in pages)
            {
                if (_shouldStop == true)
                {
                    return false;
                }
                // Retry budget resets per page.
                tryNext = 5;
                // A page is sent up to six times: the first try plus five retries, each after a
                // ResetPage whose result is not acted on. Trace: tryNext goes 5, 4, 3, 2, 1, 0,
                // and after the sixth failed send the loop stops because 0 > 0 is false.
                while (!(sent = SendPage(page)) && (tryNext--) > 0 && _shouldStop == false)
                {
                    RaiseMessage("" + currentCount, UpdateStateEventArgs.MessageType.ProcessPageFailure);
                    ResetPage();
                }
                // A stop during the retries also fails the transfer, even when the last send
                // matched.
                if (!sent || _shouldStop == true)
                {
                    return false;
                }
                if (currentCount == pages.Count - 1)
                {
                    sent = AllDone();
                }
                else
                {
                    sent = SavePage();
                }
                if (!sent)
                {
                    return false;
                }
                RaiseMessage("" + currentCount, UpdateStateEventArgs.MessageType.ProcessPageSuccess);
                if (UpdateWorker != null && _shouldStop == false)
                {
                    UpdateWorker(this, new UpdateStateEventArgs(pages.Count, ++currentCount, true, "", UpdateStateEventArgs.MessageType.ProcessPageSuccess));
                }
            }
            return true;
        }

        /// <summary>
        /// The same page loop for Intel HEX text, with pages built by GetPages(string). After the
        /// retries only a failed send ends it here; a stop is picked up at the next page's check.
        /// </summary>
        protected override bool WriteFlash(string content)
        {
            int tryNext = 5;
            int currentCount = 0;
            bool sent;
            List<Page> pages = GetPages(content);
            UpdateWorker(this, new UpdateStateEventArgs(pages.Count, currentCount, true, "", UpdateStateEventArgs.MessageType.ProcessPageSuccess));
            foreach (var page in pages)
            {
                if (_shouldStop == true)
                {
                    return false;
                }
                tryNext = 5;
                while (!(sent = SendPage(page)) && (tryNext--) > 0 && _shouldStop == false)
                {
                    RaiseMessage("" + currentCount, UpdateStateEventArgs.MessageType.ProcessPageFailure);
                    ResetPage();
                }

                if (!sent)
                {
                    return false;
                }

                if (currentCount == pages.Count - 1)
                {
                    sent = AllDone();
                }
                else
                {
                    sent = SavePage();
                }
                if (!sent)
                {
                    return false;
                }
                RaiseMessage("" + currentCount, UpdateStateEventArgs.MessageType.ProcessPageSuccess);
                if (UpdateWorker != null && _shouldStop == false)
                {
                    UpdateWorker(this, new UpdateStateEventArgs(pages.Count, ++currentCount, true, "", UpdateStateEventArgs.MessageType.ProcessPageSuccess));
                }
            }
            return true;
        }

        /// <summary>
        /// Writes command 0x6F and waits up to 1000 read passes for reply 0x16. Any other byte, or
        /// no reply, counts as failure.
        /// </summary>
        protected bool SavePage()
        {
            byte value = 0;
            _connector.WriteByte(0x6F);
            if (_connector.ReadByte(ref value, 1000))
            {
                if (value == 0x16)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes 0xDE and expects 0x17 within 500 passes. WriteFlash ignores the result and simply
        /// resends the page.
        /// </summary>
        protected bool ResetPage()
        {
            byte value = 0;
            _connector.WriteByte(0xDE);
            if (_connector.ReadByte(ref value, 500))
            {
                if (value == 0x17)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Commit used for the final page: writes 0x42 and expects 0x63 within 500 passes.
        /// </summary>
        protected bool AllDone()
        {
            byte value = 0;
            _connector.WriteByte(0x42);
            if (_connector.ReadByte(ref value, 500))
            {
                if (value == 0x63)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// First drains stale input with a one-pass ReadByte, which clears the input buffer. It
        /// then writes the page with SleepWrite ms before each byte, waits for at least as many
        /// bytes back and compares them with the page. A stop between bytes returns false.
        /// </summary>
        protected bool SendPage(Page page)
        {
            byte value = 0;
            Thread.Sleep(10);
            _connector.ReadByte(ref value, 1);
            foreach (var b in page.Data)
            {
                if (_shouldStop == true)
                {
                    return false;
                }
                Thread.Sleep(SleepWrite);
                _connector.WriteByte(b);
            }

            // ReadBytes waits about 10 s at most for the count and then returns whatever has
            // arrived, so a short echo simply fails the comparison.
            byte[] copy = _connector.ReadBytes(page.Data.Count());

            // The echo may carry one or two extra bytes. For a 128-byte page, a 129-byte reply
            // keeps its first 128 bytes; a 130-byte reply drops its first and last bytes and keeps
            // bytes 1 to 128.
            if (copy.Length == page.Data.Length + 1)
            {
                Array.Resize(ref copy, page.Data.Length);
            }
            else if (copy.Length == page.Data.Length + 2)
            {
                var newArray = new byte[copy.Length - 2];
                Buffer.BlockCopy(copy, 1, newArray, 0, newArray.Length);
                copy = newArray;
            }

            // Any longer reply is cut to the page length before the comparison.
            if (copy.Length > page.Data.Length)
            {
                Array.Resize(ref copy, page.Data.Length);
            }

            return copy.SequenceEqual(page.Data);
        }


        /// <summary>
        /// Cuts the raw image into 128-byte pages in order; a partial last page keeps the 0xFF fill
        /// from Page's constructor. An empty image yields no pages.
        /// </summary>
        protected List<Page> GetPages(byte[] data)
        {
            List<Page> pages = new List<Page>();
            Page page = new Page();
            int counterPage = 0;
            foreach (var b in data)
            {
                page.SetData(counterPage++, b);
                if (counterPage == 128)
                {
                    counterPage = 0;
                    pages.Add(page);
                    page = new Page();
                }
            }

            if (counterPage > 0 && counterPage < 128)
            {
                pages.Add(page);
            }

            return pages;
        }

        /// <summary>
        /// Groups Intel HEX lines eight to a page; each line's data follows the line before it in
        /// the page, so eight lines of 16 bytes fill one page.
        /// </summary>
        protected List<Page> GetPages(string content)
        {
            List<Page> pages = new List<Page>();
            Page page = new Page();
            var lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                // A page is closed after eight lines, counted by line and not by bytes. A
                // zero-length record such as the end-of-file line :00000001FF still takes one of
                // the eight slots.
                if (page.IsComplete)
                {
                    pages.Add(page);
                    page = new Page();
                }
                IntelLine il = new IntelLine(line);
                // Each line's data lands at the sum of the earlier lines' byte counts. If a page's
                // lines hold more than 128 bytes in total, CopyTo throws ArgumentException.
                il.Data.CopyTo(page.Data, page.Lines.Sum(l => l.CountBytes));
                page.Lines.Add(il);
            }
            if (page.Lines.Count > 0)
            {
                pages.Add(page);
            }
            return pages;
        }

        protected class IntelLine
        {
            public int CountBytes;
            public int Address;
            public int Type;
            public byte[] Data;
            public int Checksum;

            public IntelLine()
            {
            }

            /// <summary>
            /// Strips the colon and decodes the rest as hex. Byte 0 is the data count, bytes 1 to 3
            /// (address and record type) are skipped, and data starts at byte 4; only CountBytes
            /// and Data are filled. Example: :03001000010203E7 gives CountBytes 3 and Data {0x01,
            /// 0x02, 0x03}.
            /// </summary>
            public IntelLine(string line)
            {
                line = line.Replace(":", "");
                byte[] lineArr = HexStringConverter.ToByteArray(line);
                CountBytes = Convert.ToInt32(lineArr[0]);
                Data = new byte[CountBytes];
                for (int i = 4; i < CountBytes + 4; i++)
                {
                    Data[i - 4] = lineArr[i];
                }
            }
        }


        /// <summary>
        /// A 128-byte buffer pre-filled with 0xFF, plus the HEX lines placed in it. IsComplete
        /// counts lines only.
        /// </summary>
        protected class Page
        {
            public List<IntelLine> Lines = new List<IntelLine>();

            public Page()
            {
                _data = Enumerable.Repeat((byte)0xFF, 128).ToArray();
            }

            public bool IsComplete
            {
                get { return Lines.Count == 8; }
            }

            public byte[] _data;

            public byte[] Data
            {
                get { return _data; }
            }


            /// <summary>
            /// address is the offset within the page, 0 to 127; any other value throws
            /// IndexOutOfRangeException.
            /// </summary>
            public void SetData(int address, byte value)
            {
                _data[address] = value;
            }
        }
    }
}
