/*
 * Moves lamp schedules and color tables between the application and a device over a serial link.
 * Raw messages go through the shared ComTortarex instance, and CommCOM supplies the device
 * version. Each load sends a request, waits a fixed time, reads whatever bytes have arrived and
 * throws if the reply length is not the expected one. Each save writes values one message at a
 * time, reads them back to compare, and only then sends a store command. LoadColors or SaveColors
 * must run before LoadLamps, because spot nodes look up their color in the list those calls keep
 * in _colors; progress is counted in _process against _processMax and reported through the
 * optional BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using TelviTix.Device.Communication;
using TelviTix.Device.Communication.COM;
using TelviTix.Settings;

namespace TelviTix.Device.Connector
{
    class Com : IConnector
    {
        protected BackgroundWorker _worker;
        public BackgroundWorker Worker
        {
            get { return _worker; }
            set { _worker = value; }
        }

        /// <summary>
        /// _process counts finished steps and _processMax holds the total for the current
        /// operation; _updateWorker turns their ratio into a percentage.
        /// </summary>
        protected int _processMax;
        protected int _process;
        /// <summary>
        /// Color list from the last LoadColors or SaveColors call; LoadSpot maps each node's color
        /// byte to an entry by its position in this list.
        /// </summary>
        protected List<ElmeVia> _colors;

        protected ComTortarex _com = ComTortarex.Instance;
        protected CommCOM _communication = new CommCOM();

        /// <summary>
        /// Milliseconds to wait after a request before reading its reply. Only the bytes buffered
        /// by then are read, so a reply that arrives later comes back short and fails the length
        /// check.
        /// </summary>
        protected const int TimeoutReadBuffer = 1500;
        protected const int TimeoutWriteByte = 5;
        #region IConnector Members

        /// <summary>
        /// Reports the device version held by CommCOM without sending anything.
        /// </summary>
        public bool LoadVersion(ref DeviceVersion version)
        {
            version = _communication.Version.Device;
            return true;
        }


        public bool SaveLamps(List<Lamp> lamps)
        {
            // Ten progress steps per lamp, one per supporting point written on the first attempt;
            // for example, three lamps give a maximum of 30.
            _processMax = lamps.Count*10;
            foreach (var lamp in lamps)
            {
                // Each lamp gets up to three attempts, with i counting down from 2, and only the
                // first attempt advances progress. A failed read-back returns false and starts the
                // next attempt, while a reply of the wrong length throws at once.
                for (int i = 2; i >= 0; i--)
                {
                    if (SaveLamp(lamp, i == 2))
                        break;
                    else
                        if (i == 0)
                            throw new Exception("ERROR");
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one lamp's supporting points into the device's working vector, reads the vector
        /// back and compares it, then stores it under the lamp's address. Returns false on a
        /// mismatch so that SaveLamps can retry.
        /// </summary>
        protected bool SaveLamp(Lamp lamp, bool updateWorker)
        {
            Thread.Sleep(1000);
            int i = 0;
            // Each point is sent as four separate values under the point's index: 4 is the hour, 3
            // the minutes, 2 the intensity and 1 the color's Index.
            foreach (var node in lamp.SupportingPoints)
            {
                _com.SendComMessage(ComTortarexMessages.FillWorkVector((byte) i, 4, node.Hour));
                Thread.Sleep(TimeoutWriteByte);
                _com.SendComMessage(ComTortarexMessages.FillWorkVector((byte)i, 3, node.Minutes));
                Thread.Sleep(TimeoutWriteByte);
                // Intensity in percent becomes a byte: 50 gives 255 * 0.5 = 127.5, which is
                // truncated to 127.
                _com.SendComMessage(ComTortarexMessages.FillWorkVector((byte)i, 2, (byte)(255*(node.Intensity / 100.0)) ));
                Thread.Sleep(TimeoutWriteByte);
                _com.SendComMessage(ComTortarexMessages.FillWorkVector((byte)i, 1, (byte)(node.ElmeVia.Index)));
                Thread.Sleep(TimeoutWriteByte);
                
                if (updateWorker)
                {
                    _process++;
                    _updateWorker();
                }

                i++;
            }

            // Reads the vector back through GetSpotNodes(0); the reply must hold ten points of
            // four bytes each.
            _com.SendComMessage(ComTortarexMessages.GetSpotNodes(0));
            Thread.Sleep(TimeoutReadBuffer);
            var data = new byte[_com.BytesToRead];
            _com.Read(data, 0, _com.BytesToRead);
            _com.DiscardInBuffer();

            if (data.Length != 40)
                throw new Exception("ERROR");

            i = 0;
            for (int x = 0; x < data.Length; x += 4)
            {
                // Hour, minute and intensity are compared, but the color byte at x + 2 is not.
                // Intensity is compared after rescaling both sides to whole percent with Ceiling:
                // byte 127 gives 49.8, rounded up to 50, which matches a stored 50. The lamp needs
                // at least ten supporting points for SupportingPoints[i] to exist.
                if (!(Convert.ToInt32(data[x]) == lamp.SupportingPoints[i].Hour &&
                      Convert.ToInt32(data[x + 1]) == lamp.SupportingPoints[i].Minutes &&
                      ((int)Math.Ceiling(data[x + 3] / 255.0 * 100.0)) == (int)Math.Ceiling(lamp.SupportingPoints[i].Intensity)))
                    return false;
                i++;
            }

            // T5 lamps are stored under their own address (0 or 1), and LED lamps under Address -
            // 1, because LoadLamps numbers them from 1.
            if (lamp.Type == Lamp.Types.T5)
                _com.SendComMessage(ComTortarexMessages.SaveT5WorkVector((byte) lamp.Address));
            else
                _com.SendComMessage(ComTortarexMessages.SaveSpotWorkVector((byte)(lamp.Address - 1)));

            Thread.Sleep(1000);
            
            return true;
        }

        public virtual bool LoadLamps(List<Lamp> lamps)
        {
            // One step per spot plus one, with two more added below when the device has T5
            // channels; for example, four spots with T5 give 7.
            _processMax = _communication.Version.NumberOfSpots + 1;
            lamps.Clear();
            if (_communication.Version.HasT5Channel)
            {
                _processMax += 2;
                // T5 channels come first with addresses 0 and 1, then LED modules with addresses 1
                // to NumberOfSpots. LED modules are queried with the zero-based index i, not with
                // Address.
                for (int i = 0; i < 2; i++)
                {
                    var lamp = new Lamp(Lamp.Types.T5);
                    LoadT5(i, ref lamp);
                    lamp.Name = "T5 Channel " + (i + 1);
                    lamp.Address = i;
                    lamps.Add(lamp);
                    _process++;
                    _updateWorker();
                }
            }

            for (int i = 0; i < _communication.Version.NumberOfSpots; i++)
            {
                var lamp = new Lamp(Lamp.Types.LED);
                LoadSpot(i, ref lamp);
                lamp.Name = "LED Module " + (i + 1);
                lamp.Address = i + 1;
                lamps.Add(lamp);
                _process++;
                _updateWorker();
            }
            return true;
        }

        /// <summary>
        /// Asks the device to load a T5 channel's points and discards whatever comes back from that
        /// request. It then requests the points and parses a reply of ten points at three bytes
        /// each: hour, minute and intensity.
        /// </summary>
        protected bool LoadT5(int address, ref Lamp lamp)
        {
            _com.SendComMessage(ComTortarexMessages.LoadT5Nodes((byte)address));
            Thread.Sleep(500);
            _com.DiscardInBuffer();
            
            _com.SendComMessage(ComTortarexMessages.GetT5Nodes((byte)address));
            Thread.Sleep(TimeoutReadBuffer);
            var data = new byte[_com.BytesToRead];
            _com.Read(data, 0, _com.BytesToRead);
            _com.DiscardInBuffer();

            if (data.Length != 30)
                throw new Exception("ERROR");

            for (int i = 0; i < data.Length; i+= 3)
            {
                var node = new Node();
                // Timestamp is in seconds since midnight: hour 7 and minute 30 give 7 * 3600 + 30
                // * 60 = 27000.
                node.Timestamp = Convert.ToInt32(data[i])*60*60;
                node.Timestamp += Convert.ToInt32(data[i + 1])*60;
                // Converts the intensity byte back to percent: 255 gives 100, and 128 gives about
                // 50.2.
                node.Intensity = (data[i + 2] / 255.0) * 100.0;
                node.ElmeVia = ElmeVias.T5Lamp;
                lamp.AddSupportingPoint(node);
            }

            return true;
        }

        /// <summary>
        /// Same exchange as LoadT5, but for an LED module, whose reply holds four bytes per point:
        /// hour, minute, color index and intensity. Returns false without any traffic if given a T5
        /// lamp.
        /// </summary>
        protected bool LoadSpot(int address, ref Lamp lamp)
        {
            if (lamp.Type == Lamp.Types.T5)
                return false;
            _com.SendComMessage(ComTortarexMessages.LoadSpotNodes((byte)address));
            Thread.Sleep(500);
            _com.DiscardInBuffer();

            _com.SendComMessage(ComTortarexMessages.GetSpotNodes((byte)address));
            Thread.Sleep(TimeoutReadBuffer);
            var data = new byte[_com.BytesToRead];
            _com.Read(data, 0, _com.BytesToRead);
            _com.DiscardInBuffer();
            if (data.Length != 40)
                throw new Exception("ERROR");

            int color = 0;
            for (int i = 0; i < data.Length; i += 4)
            {
                var node = new Node();
                node.Timestamp = Convert.ToInt32(data[i]) * 60 * 60;
                node.Timestamp += Convert.ToInt32(data[i + 1]) * 60;
                color = Convert.ToInt32(data[i + 2]);
                node.Intensity = (data[i + 3] / 255.0) * 100.0;
                lamp.AddSupportingPoint(node);
                // A color index beyond the known list falls back to PurplePlus. If _colors is
                // still null this line throws, so colors must be loaded first.
                if (color < _colors.Count)
                    node.ElmeVia = _colors[color];
                else
                    node.ElmeVia = ElmeVias.PurplePlus;
            }

            return true;
        }

        /// <summary>
        /// Builds the full color list: the version's predefined colors first, then five custom
        /// colors read from the device table at four channel bytes each.
        /// </summary>
        public bool LoadColors(List<ElmeVia> colors)
        {
            _processMax = _communication.Version.NumberOfSpots + 1;
            // A null argument gets a new list that only this connector keeps in _colors; the
            // caller's reference stays null.
            if (colors != null)
                colors.Clear();
            else
                colors = new List<ElmeVia>();

            _communication.Version.CreatePredefinedColors(ref colors);

            // Clears stale input before the request so that the 20-byte length check sees only
            // this reply.
            _com.DiscardInBuffer();
            _com.SendComMessage(ComTortarexMessages.GetColorTable);
            Thread.Sleep(TimeoutReadBuffer);
            var data = new byte[_com.BytesToRead];
            _com.Read(data, 0, _com.BytesToRead);

            if (data.Length != 20)
                throw new Exception("ERROR");
            var j = 0;
            for (int i = 0; i < data.Length; i += 4)
            {
                colors.Add(new ElmeVia("Custom " + ++j, data[i], data[i + 1], data[i + 2], data[i + 3], Colors.Green, false));
            }

            // Screen colors for the custom entries come from the application settings. Indices 5
            // to 9 assume the predefined part contributed five entries, which is what each
            // GetPredefinedColors list here returns.
            colors[5].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor1;
            colors[6].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor2;
            colors[7].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor3;
            colors[8].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor4;
            colors[9].RgbColor = ApplicationSettings.Instance().DiagrammSettings.CustomColor5;
            

            // Renumbers the whole list from 0. This number is what SaveColor writes into the
            // device table and what the color byte of a spot node refers to.
            int k = 0;
            foreach (ElmeVia color in colors)
                color.Index = k++;

            _colors = colors;
            _process++;
            _updateWorker();
            return true;
        }

        /// <summary>
        /// Writes every non-predefined color to the device's temporary table and reads that table
        /// back. Only if all five custom entries match does it send the command that stores the
        /// table; otherwise it returns false.
        /// </summary>
        public bool SaveColors(List<ElmeVia> colors)
        {
            _colors = colors;
            foreach (var color in colors)
            {
                if (!color.IsPredefinedColor)
                {
                    // An all-zero custom color is sent with all four channels at 255, and the list
                    // entry itself is changed too.
                    if (color.Channels[0] == 0 && color.Channels[1] == 0 && color.Channels[2] == 0 && color.Channels[3] == 0)
                    {
                        color.Channels[0] = 255;
                        color.Channels[1] = 255;
                        color.Channels[2] = 255;
                        color.Channels[3] = 255;
                    }
                    SaveColor(color);
                }
            }
            _com.DiscardInBuffer();
            _com.SendComMessage(ComTortarexMessages.GetTempColorTable);
            Thread.Sleep(TimeoutReadBuffer);
            var data = new byte[_com.BytesToRead];
            _com.Read(data, 0, _com.BytesToRead);
            if (data.Length != 20)
                throw new Exception("ERROR");
            // The read-back is compared with entries 5 to 9, so the custom colors must sit at
            // those positions.
            var j = 5;
            for (int i = 0; i < data.Length; i += 4)
            {
                if (!(colors[j].Channels[0] == data[i] && colors[j].Channels[1] == data[i + 1] && colors[j].Channels[2] == data[i + 2] && colors[j].Channels[3] == data[i + 3]))
                    return false;
                j++;
            }
            _com.SendComMessage(ComTortarexMessages.SaveTempColorTable);
            return true;
        }

        /// <summary>
        /// Sends four writes, channels 0 to 3, under the color's Index, with no pause between them.
        /// Each channel value is cast to byte, which keeps only its low eight bits.
        /// </summary>
        protected bool SaveColor(ElmeVia color)
        {
            _com.SendComMessage(ComTortarexMessages.FillColorTable((byte) color.Index, 0, (byte) color.Channels[0]));
            _com.SendComMessage(ComTortarexMessages.FillColorTable((byte)color.Index, 1, (byte)color.Channels[1]));
            _com.SendComMessage(ComTortarexMessages.FillColorTable((byte)color.Index, 2, (byte)color.Channels[2]));
            _com.SendComMessage(ComTortarexMessages.FillColorTable((byte)color.Index, 3, (byte)color.Channels[3]));
            return true;
        }


        /// <summary>
        /// Reports _process / _processMax as a whole percentage; for example, 3 of 12 gives 25.
        /// Nothing happens when there is no worker.
        /// </summary>
        protected virtual void _updateWorker()
        {
            if (Worker != null)
                Worker.ReportProgress((int)(((double)_process / _processMax) * 100.0));
        }


        #endregion
    }
}
