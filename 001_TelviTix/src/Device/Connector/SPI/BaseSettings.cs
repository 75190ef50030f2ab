/*
 * Describes where data sits in the device EEPROM and which lamp kinds a firmware layout has.
 * Create picks the layout by number: 0 for the T5/LED hybrid, 1 for the LED-only one, and the
 * hybrid for any other number. The subclasses only fill the protected fields that the read-only
 * properties expose.
 */
using System;

namespace TelviTix.Device.Connector.SPI
{
    abstract class BaseSettings
    {
        protected int _adrColorTable;
        protected int _adrNodeColors;
        protected int _adrNumberOfSpots;
        protected int _adrT5Channel1;
        protected int _adrT5Channel2;
        protected int _adrStartSpot;
        protected int _adrRgbColors;
        protected int _versionNumber;
        protected string _version;

        protected bool _isEnabledCustomColorChange;
        protected bool _hasT5Channels;
        protected bool _hasLedChannels;

        public static BaseSettings Create(int version)
        {
            switch (version)
            {
                case 0:
                    return new HybridSettings();
                case 1:
                    return new LedSettings();
            }
            return new HybridSettings();
        }

        #region Public properties
        public int AdrColorTable
        {
            get { return _adrColorTable; }
        }

        public int AdrNodeColors
        {
            get { return _adrNodeColors; }
        }

        public int AdrNumberOfSpots
        {
            get { return _adrNumberOfSpots; }
        }

        public int AdrT5Channel1
        {
            get { return _adrT5Channel1; }
        }

        public int AdrT5Channel2
        {
            get { return _adrT5Channel2; }
        }

        public int AdrStartSpot
        {
            get { return _adrStartSpot; }
        }

        public string Version
        {
            get { return _version; }
        }

        public int VersionNumber
        {
            get { return _versionNumber; }
        }

        public bool IsEnabledCustomColorChange
        {
            get { return _isEnabledCustomColorChange; }
        }

        public bool HasT5Channels
        {
            get { return _hasT5Channels; }
        }

        public bool HasLedChannels
        {
            get { return _hasLedChannels; }
        }

        public int AdrRgbColors
        {
            get { return _adrRgbColors; }
        }
        #endregion
    }

    /// <summary>
    /// The hybrid offsets are packed back to back. Each T5 channel takes 30 bytes (ten nodes of
    /// three bytes), so channel 1 spans 11 to 40, channel 2 spans 41 to 70, and LED spots start at
    /// 71. The 20 color-table bytes (five colors of four channels) end at 965, just before the RGB
    /// keys at 966.
    /// </summary>
    class HybridSettings: BaseSettings
    {
        public HybridSettings()
        {
            _adrColorTable = 946;
            _adrRgbColors = 966;
            
            // Each spot has five color bytes here, so spot i uses 911 + 5i to 915 + 5i.
            _adrNodeColors = 911;
            _adrNumberOfSpots = 1;
            _adrT5Channel1 = 11;
            _adrT5Channel2 = 41;
            _adrStartSpot = 71;
            
            _version = "T5/LED 1.0.0.0";
            _versionNumber = 1;

            _isEnabledCustomColorChange = false;
            _hasT5Channels = true;
            _hasLedChannels = true;
        }
    }

    /// <summary>
    /// The LED-only layout has no T5 channels and never sets _adrRgbColors, so AdrRgbColors stays
    /// at the int default 0.
    /// </summary>
    class LedSettings: BaseSettings
    {
        public LedSettings()
        {
            _adrColorTable = 1003;
            _adrNodeColors = 963;
            _adrNumberOfSpots = 0;
            _adrT5Channel1 = 0;
            _adrT5Channel2 = 0;
            _adrStartSpot = 3;

            _version = "LED 1.0.0.0";
            _versionNumber = 1;

            _isEnabledCustomColorChange = false;
            _hasT5Channels = false;
            _hasLedChannels = true;

        }
    }

    
}
