/*
 * Holds a device's hardware and firmware strings, its DeviceVersion and its spot count.
 * HasT5Channel, LanguageSuffix and CreatePredefinedColors each call
 * BaseSettings.CreateByDeviceVersion with the stored version on every use, so they follow Device
 * when it changes.
 */
using System.Collections.Generic;
using TelviTix.Device.DeviceSettings;

namespace TelviTix.Device.Communication.COM
{
    public class Version
    {
        private string _hardware;
        public string Hardware
        {
            get { return _hardware; }
            set { _hardware = value; }
        }

        private string _firmware;
        public string Firmware
        {
            get { return _firmware; }
            set { _firmware = value; }
        }

        private DeviceVersion _deviceVersion;
        public DeviceVersion Device
        {
            get { return _deviceVersion; }
            set { _deviceVersion = value; }
        }

        private int _numberOfSpots;
        public int NumberOfSpots
        {
            get { return _numberOfSpots; }
            set { _numberOfSpots = value; }
        }

        /// <summary>
        /// Appends to the caller's list; entries already in it stay.
        /// </summary>
        public void CreatePredefinedColors(ref List<ElmeVia> colors)
        {
            colors.AddRange(BaseSettings.CreateByDeviceVersion(_deviceVersion).GetPredefinedColors());
        }

        public bool HasT5Channel
        {
            get
            {
                return BaseSettings.CreateByDeviceVersion(_deviceVersion).HasT5Channel;
            }
        }

        public string LanguageSuffix
        {
            get { return BaseSettings.CreateByDeviceVersion(_deviceVersion).LanguageSuffix; }
        }
    }
}
