/*
 * Moves lamp schedules and the custom color table between the application and a device EEPROM
 * reached through SpiTortarex, one byte at a time, at the offsets of a BaseSettings layout.
 * LoadColors opens a transaction and fills _colors. LoadLamps then needs _colors to map each spot
 * node's stored color index, and it ends the transaction. SaveColors starts a transaction with
 * startTransaction and SaveLamps ends it, so colors are written before lamps. Every byte read or
 * written adds to ProgressedBytes, which becomes a percentage on Worker when one is set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using TelviTix.Device.Connector.SPI;
using TelviTix.Device.Communication.SPI;

namespace TelviTix.Device.Connector
{
    class SpiConn : IConnector
    {
        #region members
        private List<ElmeVia> _colors;
        private int _progressedBytes;
        
        protected BackgroundWorker _worker;

        protected BaseSettings _settings = null;
        protected SpiTortarex _spi = new SpiTortarex();

        /// <summary>
        /// -1 means not yet read from the EEPROM. Any other value, including 0, is a cached count.
        /// </summary>
        private int _numberOfSpots = -1;
        
        protected int _version = -1;
        #endregion

        #region constructor
        public SpiConn()
        {
            _spi.Vendor_ID = 0x16c0;
            _spi.Product_ID = 0x480;
            _spi.Connect();
        }
        #endregion

        #region public methods
        public int GetNumberOfSpots()
        {
            // Wraps the read in its own transaction. After the first call the count comes from the
            // cache, but the transaction calls still run.
            _spi.TransactionBegin();
            int numberOfSpots = NumberOfSpots;
            _spi.TransactionEnd();
            return numberOfSpots;
        }
        #endregion

        #region protected methods

        public int NumberOfSpots
        {
            get
            {
                if(_numberOfSpots == -1)
                {
                    _numberOfSpots = _countSpots();

                    // A count above 7 is replaced by 4: a read of 9 gives 4, while 7 stays 7. The
                    // result is cached and not read again.
                    if (_numberOfSpots > 7)
                    {
                        _numberOfSpots = 4;
                    }
                }

                return _numberOfSpots;
            }
        }

        public int ProgressedBytes
        {
            get { return _progressedBytes; }
            set 
            {
                // Progress is reported only on a real change, so adding 0 reports nothing.
                if(_progressedBytes != value)
                {
                    _progressedBytes = value;
                    _updateWorker();
                }
            }
        }

        protected BaseSettings Settings
        {
            get
            {
                // Builds layout 0, the hybrid one, unless a layout was assigned through the setter
                // first.
                if(_settings == null)
                {
                    _settings = BaseSettings.Create(0);
                }
                return _settings;
            }
            set { _settings = value; }
        }

        
        protected int Version
        {
            get
            {
                if(_version == -1)
                {
                    // The sentinel -1 becomes 0 on first access. Nothing here reads a version from
                    // the device.
                    _version = 0;
                }
                return _version;
            }
        }
        #endregion

        #region IConnector Members

        public BackgroundWorker Worker
        {
            get
            {
                return _worker;
            }
            set
            {
                _worker = value;
            }
        }

        public bool LoadVersion(ref DeviceVersion version)
        {
            version = DeviceVersion.Hybrid;
            _version = 0;
            return true;
        }

        public bool LoadColors(List<ElmeVia> colors)
        {
            int index = 0;

            // A failed TransactionBegin throws instead of returning false. The transaction opened
            // here stays open for the following LoadLamps, which ends it.
            if (_spi.TransactionBegin())
            {
                _loadColorTable((ushort)Settings.AdrColorTable, colors);
                // Indexes 0 to 9 are assigned after the table is read. These are the numbers the
                // spot color nibbles refer to.
                foreach (var color in colors)
                    color.Index = index++;

                _colors = colors;
                return true;
            }
            throw new Exception("Error while begin transaction...");
        }
        #endregion
        
        public virtual bool LoadLamps(List<Lamp> lamps)
        {
            bool success = true;
            lamps.Clear();

            try
            {
                // Lamps are built only for a layout with T5 channels. Otherwise the list stays
                // empty and the method still returns true.
                if (Settings.HasT5Channels)
                {
                    Lamp lamp = GetLamp((ushort)Settings.AdrT5Channel1, Lamp.Types.T5);
                    lamp.Name = "T5 Channel 1";
                    lamp.Address = 0;
                    lamps.Add(lamp);

                    lamp = GetLamp((ushort)Settings.AdrT5Channel2, Lamp.Types.T5);
                    lamp.Name = "T5 Channel 2";
                    lamp.Address = 1;
                    lamps.Add(lamp);

                    // LED addresses restart at 1. Spot i has its schedule at AdrStartSpot + 120 *
                    // i and its five color bytes at AdrNodeColors + 5 * i, so in the hybrid layout
                    // spot 1 uses 191 and 916.
                    int address = 1;
                    for (int i = 0; i < NumberOfSpots; i++)
                    {
                        lamp = GetLamp((ushort)(Settings.AdrStartSpot + (i * 120)), Lamp.Types.LED);
                        lamp.Address = address++;
                        lamp.Name = "LED Module " + (i + 1).ToString();
                        _loadSpotColors(lamp, (ushort)(Settings.AdrNodeColors + (5 * i)));
                        lamps.Add(lamp);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure ends in false, including _colors not having been loaded. The lamps
                // read so far stay in the list, and the transaction is ended on both paths.
                success = false;
            }
            _spi.TransactionEnd();

            return success;
        }
        #region data transfer
        public bool SaveLamps(List<Lamp> lamps)
        {
            bool success = true;
            try
            {
                if (Settings.HasT5Channels)
                {
                    // The list must hold the two T5 lamps first and the LED modules from index 2,
                    // the order LoadLamps builds. A shorter list makes the indexer throw, and the
                    // method returns false.
                    _saveLamp(lamps[0], (ushort)Settings.AdrT5Channel1);
                    _saveLamp(lamps[1], (ushort)Settings.AdrT5Channel2);
                }

                if (Settings.HasLedChannels)
                {
                    // Only NumberOfSpots modules are written, even if the list holds more.
                    for (int i = 0; i < NumberOfSpots; i++)
                    {
                        _saveLamp(lamps[2 + i], (ushort)(Settings.AdrStartSpot + (120 * i)));
                        _saveSpotColors(lamps[2 + i], (ushort)(Settings.AdrNodeColors + (5 * i)));
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }
            _spi.TransactionEnd();

            return success;
        }


        public bool SaveColors(List<ElmeVia> colors)
        {
            try
            {
                // Returns false both when the transaction cannot start and when any write throws.
                if (_spi.startTransaction())
                {
                    _saveColorTable((ushort)Settings.AdrColorTable, colors);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            
            return false;
        }
        #endregion

        #region Helper methodes
        /// <summary>
        /// Both kinds read ten nodes, at Address, Address + 3 and so on up to Address + 27. Any
        /// other type leaves endAddress at 0 and returns a lamp with no nodes.
        /// </summary>
        protected Lamp GetLamp(ushort Address, Lamp.Types type)
        {
            ushort stepSize = 0;
            ushort endAddress = 0;
            var lamp = new Lamp(type);

            if (type == Lamp.Types.T5)
            {
                endAddress = 30;
                stepSize = 3;
            }
            else if (type == Lamp.Types.LED)
            {
                endAddress = 30;
                stepSize = 3;
            }
               
            for (ushort i = Address; i < Address + endAddress; i += stepSize)
            {
                if (type == Lamp.Types.T5)
                    lamp.AddSupportingPoint(_GetLampNode(i));
                else if (type == Lamp.Types.LED)
                    lamp.AddSupportingPoint(_GetSpotNode(i));
            }

            return lamp;
        }

        /// <summary>
        /// Reads three consecutive bytes: hours, minutes and a raw intensity. E.g. 10, 30 and 128
        /// give a timestamp of 37800 seconds, and 128 / 255 * 100 = 50.2, which Convert.ToInt32
        /// rounds to 50.
        /// </summary>
        protected Node _GetLampNode(ushort Address)
        {
            byte result = 0;
            Node node = new Node();
            result = _spi.GetEepromByte(Address++);
            node.Timestamp = Convert.ToInt32(result) * 60 * 60;
            result = _spi.GetEepromByte(Address++);
            node.Timestamp += Convert.ToInt32(result) * 60;
            result = _spi.GetEepromByte(Address++);
            double intensity = (result / 255.0) * 100;
            node.Intensity = Convert.ToInt32(intensity);
            node.ElmeVia = ElmeVias.T5Lamp;

            ProgressedBytes += 3;
            
            return node;
        }

        /// <summary>
        /// The time is read only from the first channel block. The four channel values sit 30 bytes
        /// apart at +2, +32, +62 and +92, the same offsets _saveSpotNode writes.
        /// </summary>
        protected Node _GetSpotNode(ushort Address)
        {
            byte result = 0;
            Node node = new Node();
            ElmeVia color = new ElmeVia("default", 0, 0, 0, 0, Colors.Black, false);

            result = _spi.GetEepromByte(Address);
            node.Timestamp = Convert.ToInt32(result) * 60 * 60;
            result = _spi.GetEepromByte((ushort)(Address + 1));

            node.Timestamp += Convert.ToInt32(result) * 60;
            result = _spi.GetEepromByte((ushort)(Address + 2));
            color.Channels[0] = Convert.ToInt32(result);
            result = _spi.GetEepromByte((ushort)(Address + 32));
            color.Channels[1] = Convert.ToInt32(result);
            result = _spi.GetEepromByte((ushort)(Address + 62));
            color.Channels[2] = Convert.ToInt32(result);
            result = _spi.GetEepromByte((ushort)(Address + 92));
            color.Channels[3] = Convert.ToInt32(result);
            
            node.ElmeVia = color;

            // Intensity is the strongest channel as an unrounded percentage, e.g. channels 51,
            // 255, 0, 0 give 100.
            int maxValueOfChannels = 0;
            foreach (var channelValue in node.ElmeVia.Channels)
            {
                if (channelValue > maxValueOfChannels)
                    maxValueOfChannels = channelValue;
            }

            node.Intensity = (maxValueOfChannels / 255.0) * 100;

            ProgressedBytes += 12;
            return node;
        }

        /// <summary>
        /// Always writes ten slots. A lamp with fewer nodes repeats its last node in the remaining
        /// slots, and a lamp with no nodes makes Last() throw. Writing stops at the first slot that
        /// fails.
        /// </summary>
        protected bool _saveLamp(Lamp lamp, ushort Address)
        {
            int counter = 0;
            Node node = null;
            ushort stepSize = 0;
            ushort endAddress = 0;

            if (lamp.Type == Lamp.Types.T5)
            {
                endAddress = 30;
                stepSize = 3;
            }
            else if (lamp.Type == Lamp.Types.LED)
            {
                endAddress = 30;
                stepSize = 3;
            }
            for (ushort i = Address; i < Address + endAddress; i += stepSize)
            {
                if (lamp.SupportingPoints.Count > counter)
                    node = lamp.SupportingPoints[counter++];
                else
                    node = lamp.SupportingPoints.Last();

                if (lamp.Type == Lamp.Types.T5)
                {
                    if (!_saveLampNode(node, i))
                        return false;
                }
                else if (lamp.Type == Lamp.Types.LED)
                {
                    if (!_saveSpotNode(node, i))
                        return false;
                }
            }
            return true;
        }

        protected bool _saveLampNode(Node node, ushort Address)
        {
            // Only the Hours and Minutes parts are stored, so whole days are dropped: 37800 s
            // writes 10 and 30, and 90000 s writes 1 and 0.
            TimeSpan clock = TimeSpan.FromSeconds(node.Timestamp);
            bool success = true;

            // A negative intensity is clamped to 0 on the node itself, not just for this write.
            if (node.Intensity < 0)
                node.Intensity = 0;

            // &= lets every write run after a failure while still reporting false. A channel value
            // outside 0 to 255 makes Convert.ToByte throw.
            success &= _spi.SetEepromByte(Address++, Convert.ToByte(clock.Hours));
            success &= _spi.SetEepromByte(Address++, Convert.ToByte(clock.Minutes));
            success &= (_spi.SetEepromByte(Address++, Convert.ToByte(ElmeVias.T5Lamp.GetChannel(ElmeVia.ChannelTypes.White, node.Intensity))));
            ProgressedBytes += 3;
           
            return success;
        }

        protected void _saveSpotColors(Lamp spot, ushort Address)
        {
           
            // Two nodes share one byte: the even node's color index goes in the high nibble and
            // the next node's in the low nibble, e.g. indexes 3 and 7 give 0x37. With an odd count
            // the last low nibble is 0. A failed write throws.
            for (int deviceIndex = 0; deviceIndex < spot.Nodes.Count; deviceIndex += 2)
            {
                byte temp = 0;
                
                if (deviceIndex + 1 < spot.SupportingPoints.Count)
                {
                    temp = Convert.ToByte(spot.SupportingPoints[deviceIndex + 1].ElmeVia.Index);
                }

                temp = (byte)(temp | (Convert.ToByte(spot.SupportingPoints[deviceIndex].ElmeVia.Index) << 4));
                
                if (!_spi.SetEepromByte(Address++, temp))
                {
                    throw new Exception("Error while write spot colors to EEPROM");
                }
                ProgressedBytes += 1;
            }
        }

        protected bool _saveSpotNode(Node node, ushort Address)
        {
            bool success = true;
            TimeSpan clock = TimeSpan.FromSeconds(node.Timestamp);

            // The non-short-circuit & makes all three writes of each block run. The same time goes
            // into all four blocks, 30 bytes apart, with the red, blue, royal blue and white
            // values at +2, +32, +62 and +92.
            success &= _spi.SetEepromByte(Address, Convert.ToByte(clock.Hours)) &
                 _spi.SetEepromByte((ushort)(Address + 1), Convert.ToByte(clock.Minutes)) &
                 _spi.SetEepromByte((ushort)(Address + 2), Convert.ToByte(node.ElmeVia.GetChannel(ElmeVia.ChannelTypes.Red, node.Intensity)));
            ProgressedBytes += 3;
            success &= _spi.SetEepromByte((ushort)(Address + 30), Convert.ToByte(clock.Hours)) &
                 _spi.SetEepromByte((ushort)(Address + 31), Convert.ToByte(clock.Minutes)) &
                 _spi.SetEepromByte((ushort)(Address + 32), Convert.ToByte(node.ElmeVia.GetChannel(ElmeVia.ChannelTypes.Blue, node.Intensity)));
            ProgressedBytes += 3;
            success &= _spi.SetEepromByte((ushort)(Address + 60), Convert.ToByte(clock.Hours)) &
              _spi.SetEepromByte((ushort)(Address + 61), Convert.ToByte(clock.Minutes)) &
              _spi.SetEepromByte((ushort)(Address + 62), Convert.ToByte(node.ElmeVia.GetChannel(ElmeVia.ChannelTypes.RoyalBlue, node.Intensity)));
            ProgressedBytes += 3;
            success &= _spi.SetEepromByte((ushort)(Address + 90), Convert.ToByte(clock.Hours)) &
              _spi.SetEepromByte((ushort)(Address + 91), Convert.ToByte(clock.Minutes)) &
              _spi.SetEepromByte((ushort)(Address + 92), Convert.ToByte(node.ElmeVia.GetChannel(ElmeVia.ChannelTypes.White, node.Intensity)));
            ProgressedBytes += 3;

            return success;
        }

        protected void _saveColorTable(ushort Address, List<ElmeVia> colors)
        {
            int csAddressCounter = 0;
            int addressRgbColors = 0;
            bool success = true;
            foreach (ElmeVia color in colors)
            {
                // Only non-predefined colors are written, packed one after another as four channel
                // bytes, each with one RGB table key starting at AdrRgbColors. In the hybrid
                // layout the third custom color lands at 954 to 957, with its key at 968.
                if (!color.IsPredefinedColor)
                {
                    success &= _spi.SetEepromByte((ushort)(Address + (csAddressCounter++)), Convert.ToByte(color.Channels[0]));
                    success &= _spi.SetEepromByte((ushort)(Address + (csAddressCounter++)), Convert.ToByte(color.Channels[1]));
                    success &= _spi.SetEepromByte((ushort)(Address + (csAddressCounter++)), Convert.ToByte(color.Channels[2]));
                    success &= _spi.SetEepromByte((ushort)(Address + (csAddressCounter++)), Convert.ToByte(color.Channels[3]));

                    if (!color.IsPredefinedColor)
                    {
                        int index = ElmeVia.RgbColorTable.FindKeyByValue(color.RgbColor);
                        success &= _spi.SetEepromByte((ushort)(Settings.AdrRgbColors + addressRgbColors++), Convert.ToByte(index));
                    }

                    
                    // The RGB key byte is not counted in progress, in line with the 20 color-table
                    // bytes in _updateWorker. A failure in any of this color's writes then throws,
                    // so later colors are not written.
                    ProgressedBytes += 4;
                    if (!success)
                    {
                        throw new Exception("Error while write color table to EEPROM");
                    }
                }
            }
        }

        protected void _loadColorTable(ushort Address, List<ElmeVia> colors)
        {
            int csAddressCounter = 0;
            byte result = 0;

            if (colors != null)
                colors.Clear();
            else
                colors = new List<ElmeVia>();
            
            // The five predefined colors always take indexes 0 to 4, and the five custom colors
            // read next follow them.
            colors.Add(ElmeVias.BluePlus);
            colors.Add(ElmeVias.AquaBlueSpecial);
            colors.Add(ElmeVias.BlueAquaBlue);
            colors.Add(ElmeVias.CoralPlus);
            colors.Add(ElmeVias.PurplePlus);
            
            for (int i = 0; i < 5; i++)
            {
                ElmeVia color = new ElmeVia();

                result = _spi.GetEepromByte((ushort)(Address + (csAddressCounter++)));
                color.Channels[0] = Convert.ToInt32(result);
                result = _spi.GetEepromByte((ushort)(Address + (csAddressCounter++)));
                color.Channels[1] = Convert.ToInt32(result);
                result = _spi.GetEepromByte((ushort)(Address + (csAddressCounter++)));
                color.Channels[2] = Convert.ToInt32(result);
                result = _spi.GetEepromByte((ushort)(Address + (csAddressCounter++)));
                color.Channels[3] = Convert.ToInt32(result);

                // The custom color's RGB key is read from AdrRgbColors + i. A key missing from
                // RgbColorTable falls back to white.
                result = _spi.GetEepromByte((ushort)(Settings.AdrRgbColors + i));
                if (ElmeVia.RgbColorTable.ContainsKey(Convert.ToInt32(result)))
                {
                    color.RgbColor = ElmeVia.RgbColorTable[Convert.ToInt32(result)];
                }
                else
                    color.RgbColor = Colors.White;
                color.Name = "Custom " + (i + 1).ToString();

                colors.Add(color);
                ProgressedBytes += 4;
            }
            
           
            _colors = colors;
        }
             
        protected void _loadSpotColors(Lamp spot, ushort Address)
        {
            byte result = 0;
            int indexOfColor = 0;

            // Reverses _saveSpotColors: the high nibble goes to the even node and the low nibble
            // to the odd node.
            for (int deviceIndex = 0; deviceIndex < spot.SupportingPoints.Count; deviceIndex += 2)
            {
                result = _spi.GetEepromByte(Address++);
                ProgressedBytes += 1;
                
                if (deviceIndex + 1 < spot.SupportingPoints.Count)
                {
                     indexOfColor = result & 0x0F;
                     // With ten colors loaded, nibble values 10 to 15 fall back to the first
                     // color.
                     if (indexOfColor < _colors.Count)
                         spot.SupportingPoints[deviceIndex + 1].ElmeVia = _colors[indexOfColor];
                     else
                         spot.SupportingPoints[deviceIndex + 1].ElmeVia = _colors[0];
                }

                indexOfColor = (result & 0xF0) >> 4;
                if (indexOfColor < _colors.Count)
                    spot.SupportingPoints[deviceIndex].ElmeVia = _colors[indexOfColor];
                else
                    spot.SupportingPoints[deviceIndex].ElmeVia = _colors[0];
            }
        }

        protected int _countSpots()
        {
            byte result = 0, resultOld = 0;
            int testCounter = 5;

            // Rereads the count byte until two consecutive reads agree. It allows six mismatches,
            // seven reads in all, before giving up.
            result = _spi.GetEepromByte((ushort)Settings.AdrNumberOfSpots);

            while (result != (resultOld = _spi.GetEepromByte((ushort)Settings.AdrNumberOfSpots)))
            {
                if (testCounter-- <= 0)
                    break;

                result = resultOld;
            }
            // Only the break path leaves testCounter below 0. The value is logged and the count
            // treated as 0.
            if (testCounter < 0)
            {
                LogUtility.Log.Debug("SpiConn - _countSpots() - error - lastValue:{0}", Convert.ToInt32(result));
                result = 0;

            }
            return Convert.ToInt32(result);
        }

        protected virtual void _updateWorker()
        {
            if (Worker != null)
            {
                // The total mirrors a full load: 60 bytes for the two T5 channels, 5 color bytes
                // and 120 schedule bytes per spot, and 20 color-table bytes. With 4 spots that is
                // 580, so 290 bytes done reports 50.
                int bytesToTransfer = 60 + (5 * NumberOfSpots) + 20 + (120 * NumberOfSpots);
                Worker.ReportProgress((int)(((double)_progressedBytes / bytesToTransfer) * 100));
            }
        }
        #endregion
    }
}
