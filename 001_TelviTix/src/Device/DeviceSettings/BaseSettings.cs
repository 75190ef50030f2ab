/*
 * Describes what each device version offers: T5 and LED channels, whether custom colors can be
 * changed, a language suffix, its predefined colors, and how lamp channels map to device channel
 * addresses. CreateByDeviceVersion picks the subclass, and the subclass constructors overwrite the
 * protected defaults.
 */
using System.Collections.Generic;

namespace TelviTix.Device.DeviceSettings
{
    public abstract class BaseSettings
    {
        
        protected int _offsetSpotChannels;

        protected bool _hasT5Channels = true;
        protected bool _hasLedChannels = true;
        protected bool _isCustomColorChangerEnabled = true;
        protected string _languageSuffix = "";
        /// <summary>
        /// Nothing here adds to this list; the predefined colors come from GetPredefinedColors
        /// instead.
        /// </summary>
        protected List<ElmeVia> _predefinedColors = new List<ElmeVia>();

        public abstract byte GetSpotChannelAddress(byte spotAddress, byte channel);
        public abstract byte GetT5ChannelAddress(byte t5Address);

        /// <summary>
        /// Any value not listed here gets HybridSettings.
        /// </summary>
        public static BaseSettings CreateByDeviceVersion(DeviceVersion version)
        {
            BaseSettings settings;
            switch (version)
            {
                case DeviceVersion.SiriusOsram:
                    settings = new LedOsramSettings();
                    break;
                case DeviceVersion.HybridOsram:
                    settings = new HybridOsramSettings();
                    break;
                case DeviceVersion.Hybrid:
                    settings = new HybridSettings();
                    break;
                case DeviceVersion.Sirius:
                    settings = new LedSettings();
                    break;
                default:
                    settings = new HybridSettings();
                    break;
            }

            return settings;
        }


        #region Properties

        public bool HasT5Channel
        {
            get { return _hasT5Channels; }
        }

        public bool HasLedChannel
        {
            get { return _hasLedChannels; }
        }
        public bool IsCustomColorChangerEnabled
        {
            get { return _isCustomColorChangerEnabled; }
        }
        public string LanguageSuffix
        {
            get { return _languageSuffix; }
        }

        public List<ElmeVia> PredefinedColors
        {
            get { return _predefinedColors; }
        }

        #endregion

        /// <summary>
        /// The base class returns an empty list; each subclass returns a new five-entry list on
        /// every call.
        /// </summary>
        public virtual List<ElmeVia> GetPredefinedColors()
        {
            return new List<ElmeVia>();
        }
    }
}
