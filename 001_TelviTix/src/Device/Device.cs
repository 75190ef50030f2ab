/*
 * Holds one controller's lamps and color list and drives their live preview through an
 * ICommunication channel. Load reads the version, colors and lamps through an IConnector and
 * subscribes to each lamp's property changes. Save writes them back only when the target reports
 * the same version and, except for a SaveFile, the same number of LED spots. Toggling a lamp's
 * IsPreviewMode triggers the matching send at once. A flag set there makes the next
 * UpdateTemperatures call skip its whole round.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using TelviTix.Device.Communication;
using TelviTix.Device.Connector;
using TelviTix.Device.DeviceSettings;
using TelviTix.Diagram;
using LogUtility;

namespace TelviTix.Device
{
    public class Device
    {
        protected IConnector _connector;

        public IConnector Connector
        {
            get { return _connector; }
            set { _connector = value; }
        }

        public List<Lamp> Lamps
        {
            get { return _lamps; }
            set { _lamps = value;  }
        }

        public List<ILine> DataProviderForDiagram
        {
            get { 
                // Only lamps that also implement ILine are exposed to the diagram.
                IEnumerable<ILine> lines= _lamps.OfType<ILine>();
                return lines.ToList();
            }
            set
            {
                // Items that are not Lamp are dropped, and the result replaces _lamps with a new
                // list.
                IEnumerable<Lamp> lamps= value.OfType<Lamp>();
                _lamps = lamps.ToList();
            }
        }

        public List<ElmeVia> Colors
        {
            get { return _colors; }
            set { _colors = value;}
        }

        protected List<Lamp> _lamps = new List<Lamp>();
        protected List<ElmeVia> _colors = new List<ElmeVia>();

        public bool IsConnected
        {
            get
            {
                return _communication.IsConnected;
            }
        }

        protected ICommunication _communication;
        protected ElmeVia _previewColorLED;
        protected int _previewIntensityT5;

        public ElmeVia PreviewColorLED
        {
            get { return _previewColorLED; }
            // Stores a clone, so later edits to the caller's color do not change the preview.
            set { if (null != value) { _previewColorLED = value.Clone(); } else { _previewColorLED = null; } }
        }

        public int PreviewIntensityT5
        {
            get { return _previewIntensityT5; }
            set { _previewIntensityT5 = value; }
        }

        public ICommunication Communication
        {
            get { return _communication; }
            set { _communication=value; }
        }

        protected DeviceVersion _version;

        public DeviceVersion Version
        {
            get { return _version; }
        }

        protected BaseSettings _settings;

        public BaseSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// A new device starts on a CommCOM channel; SetCommunication or the Communication setter
        /// replaces it.
        /// </summary>
        public Device()
        {
            _communication = new CommCOM();
        }


        public void SendChannelValueToSpots(int channel, int value)
        {
            // Each LED lamp in preview gets the value, with a 10 ms pause after each send; the
            // byte casts keep only the low 8 bits, so 256 goes out as 0.
            foreach (Lamp lamp in Lamps)
            {
                if(lamp.IsPreviewMode && lamp.Type == Lamp.Types.LED)
                {
                    Communication.SendChannelValueToSpot(lamp, (byte)channel, (byte)value);
                    System.Threading.Thread.Sleep(10);
                }
            }

            // Lamps.Last() gets a second send after the loop, and here it gets zero when it is not
            // in preview. With no lamps there is nothing to send.
            if (Lamps.Count == 0)
            {
                return;
            }
            if(!Lamps.Last().IsPreviewMode)
            {
                value = 0;
            }

            if (Lamps.Last().Type == Lamp.Types.LED)
            {
                Communication.SendChannelValueToSpot(Lamps.Last(), (byte)channel, (byte)value);
            }
        }

        public void TurnOffAll()
        {
            // T5 lamps in preview are set to zero on channel 4 first; then each lamp in preview is
            // sent ElmeVias.Off twice.
            SendChannelValueToT5(0);

            foreach (Lamp lamp in Lamps)
            {
                if (lamp.IsPreviewMode)
                {
                    SendColorToSpot(lamp, ElmeVias.Off);
                    SendColorToSpot(lamp, ElmeVias.Off);
                }
            }
        }

        public void TurnOffLamp(Lamp lamp)
        {
            SendColorToSpot(lamp, ElmeVias.Off);
        }

        public void SendChannelValueToT5(int value)
        {
            foreach (Lamp lamp in Lamps)
            {
                if (lamp.IsPreviewMode && lamp.Type == Lamp.Types.T5)
                {
                    // Channel 4 is the only T5 channel, matching SendColorToSpot, where a T5 lamp
                    // gets only array index 3.
                    Communication.SendChannelValueToSpot(lamp, 4, (byte)value);
                }
            }
        }

        public string LastError { get { return _lastError; } }

        protected string _lastError;

        protected bool _turnOnT5;

        public void UpdateTemperatures()
        {
            // The flag is set in lamp_PropertyChanged when a T5 lamp enters preview; that skips
            // one full round and then clears the flag.
            if(_turnOnT5)
            {
                _turnOnT5 = false;
                return;
            }

            Lamp lamp;
            for (int i = 0; i < _lamps.Count; i++)
            {
                lamp = _lamps[i];

                // Only non-T5 lamps are queried, with a 2 ms pause between queries.
                if (lamp.Type != Lamp.Types.T5)
                {
                    Communication.UpdateTemperature(ref lamp);
                    System.Threading.Thread.Sleep(2);
                }
            }
        }

        public bool SendKeepAlive()
        {
            // Returns false without sending anything when the channel is not in master mode.
            if (!_communication.MasterMode)
            {
                return false;
            }

            return _communication.KeepAlive();
        }

        public void SendColorsToSpotByTimestamp(int timestamp, Lamp lamp)
        {
            if (!_communication.MasterMode)
            {
                return;
            }

            // A null lamp means every lamp; lamps not in preview get all four channels zeroed
            // instead of the timestamp color.
            if (null!=lamp)
            {
                if (lamp.IsPreviewMode)
                {
                    SendColorToSpot(lamp, lamp.GetElmeViaByTimestamp(timestamp));
                }else
                {
                    SendColorToSpot(lamp, new ElmeVia(0,0,0,0));
                }
            }
            else
            {
                foreach (Lamp l in Lamps)
                {
                    if (l.IsPreviewMode)
                    {
                        SendColorToSpot(l, l.GetElmeViaByTimestamp(timestamp));
                    }else
                    {
                        SendColorToSpot(l, new ElmeVia(0, 0, 0, 0));
                    }
                }
            }
        }

        public void SendColorValueToSpots(ElmeVia color)
        {
            // Array index i goes out as channel i+1, so red, blue, royal blue and white go to
            // channels 1 to 4.
            for (int i = 0; i < color.Channels.Count(); i++)
            {
                SendChannelValueToSpots(i + 1, color.Channels[i]);
            }
        }

        public void SendColorToSpot(Lamp lamp, ElmeVia color)
        {
            for (int i = 0; i < color.Channels.Count(); i++)
            {
                // T5 lamps take only index 3 (white, channel 4). A lamp not in preview gets 0 on
                // each channel, whatever the color.
                if (lamp.Type != Lamp.Types.T5 || (lamp.Type == Lamp.Types.T5 && i == 3))
                {
                    if (lamp.IsPreviewMode)
                    {
                        _communication.SendChannelValueToSpot(lamp, (byte)(i + 1), (byte)color.Channels[i]);
                    }
                    else
                    {
                        _communication.SendChannelValueToSpot(lamp, (byte)(i + 1), 0);
                    }
                }
            }
        }

        public void SendPreviewColors()
        {
            foreach (Lamp lamp in _lamps)
            {
                if (!lamp.IsPreviewMode)
                {
                    TurnOffLamp(lamp);
                    continue;
                }

                // An LED lamp gets no send while PreviewColorLED is null, and a T5 lamp gets none
                // unless the intensity is above zero.
                if (lamp.Type == Lamp.Types.LED && PreviewColorLED != null)
                {
                    SendColorToSpot(lamp, PreviewColorLED);
                }
                else if (lamp.Type == Lamp.Types.T5 && PreviewIntensityT5 > 0)
                {
                    // SendChannelValueToT5 addresses every T5 lamp in preview, not just this one,
                    // so it runs once per such lamp.
                    SendChannelValueToT5(PreviewIntensityT5);
                }
            }
        }

        public bool Load()
        {
            bool success = true;
            try
            {

                // The version must load first, because the settings and thus the language suffix
                // are built from it. With &=, later steps still run after an earlier one returns
                // false.
                success &= _connector.LoadVersion(ref _version);

                _settings = BaseSettings.CreateByDeviceVersion(_version);
                if (Translate.CustomLanguageSuffix != _settings.LanguageSuffix)
                {
                    Translate.CustomLanguageSuffix = _settings.LanguageSuffix;
                }

                success &= _connector.LoadColors(_colors);
                success &= _connector.LoadLamps(_lamps);

                foreach (Lamp lamp in _lamps)
                {
                    // The handler keeps the hardware in step with each lamp's preview toggle.
                    lamp.PropertyChanged += new PropertyChangedEventHandler(lamp_PropertyChanged);
                }


            }
            catch(Exception ex)
            {
                // Any exception means failure; its message is kept in LastError.
                _lastError = ex.Message;
                return false;
            }

            return success;
        }

        public bool Load(IConnector connector)
        {
            Connector = connector;
            return Load();
        }

        public bool Save(IConnector connector)
        {
            Connector = connector;
            return Save();
        }

        public bool Save()
        {
            bool suc = true;
            // This starting value is replaced by whatever LoadVersion writes into it.
            DeviceVersion ver = DeviceVersion.HybridOsram;
            _lastError = "";

            try
            {
                _connector.LoadVersion(ref ver);
                // A target with another version is refused; Error002 is formatted with the
                // target's version, then the loaded one.
                if(ver!=_version)
                {
                    _lastError = Translate.GetString("Error002");
                    _lastError = string.Format(_lastError, ver.ToString(), _version.ToString());
                    return false;
                }

                BaseSettings.CreateByDeviceVersion(ver);
                int numberOfSpots = 0;
                // The spot count check is skipped when writing to a SaveFile.
                if (_connector.GetType() != typeof(SaveFile))
                {
                    if (_communication.GetType() == typeof(CommCOM))
                    {
                        numberOfSpots = ((CommCOM)_communication).Version.NumberOfSpots;
                    }
                    else if (_communication.GetType() == typeof(CommSPI))
                    {
                        // With an SPI channel the connector is cast to SpiConn; any other
                        // connector throws here and ends in Error003.
                        numberOfSpots = ((SpiConn)_connector).GetNumberOfSpots();
                    }

                    var ledCount = from x in Lamps where x.Type == Lamp.Types.LED select x;

                    // A channel of neither type leaves numberOfSpots at 0. Example: 3 LED lamps
                    // and a device reporting 4 spots fails with Error001, formatted with 3 then 4.
                    if (ledCount.Count() != numberOfSpots)
                    {
                        _lastError = Translate.GetString("Error001");
                        _lastError = string.Format(_lastError, ledCount.Count(), numberOfSpots);
                        return false;
                    }
                }

                // With &&, lamps are not saved when saving colors fails.
                suc = suc && _connector.SaveColors(Colors);
                suc = suc && _connector.SaveLamps(Lamps);
            }
            catch(Exception)
            {
                // The exception message is dropped; only the translated Error003 text is kept.
                _lastError = Translate.GetString("Error003");
                return false;
            }
            return suc;
        }

        public bool InitByLamp()
        {
            bool suc = true;

            // Lamps already present count as success without loading anything.
            if(_lamps.Count>0)
            {
                return true;
            }

            SpiInit connector = new SpiInit();

            suc &= connector.LoadColors(_colors);
            suc &= connector.LoadLamps(_lamps);
            return suc;
        }

        public void SetCommunication(ICommunication comm)
        {
            // The old channel is closed before it is replaced; the Communication setter does not
            // do this.
            if(null!=_communication)
            {
                _communication.Close();
            }
            _communication = comm;
        }



        protected void lamp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Lamp lamp = (Lamp)sender;

            // Only changes to IsPreviewMode are acted on; leaving preview turns the lamp off.
            if(e.PropertyName == "IsPreviewMode")
            {
                if (!lamp.IsPreviewMode)
                {
                    TurnOffLamp(lamp);
                    return;
                }

                if (PreviewColorLED != null && lamp.Type == Lamp.Types.LED)
                {
                    SendColorToSpot(lamp, PreviewColorLED);
                    return;
                }

                // An intensity of -1 suppresses this. Unlike SendPreviewColors, 0 is still sent
                // here.
                if (PreviewIntensityT5 != -1 && lamp.Type == Lamp.Types.T5)
                {
                    SendChannelValueToT5(PreviewIntensityT5);
                    _turnOnT5 = true;
                }
            }
        }
    }
}
