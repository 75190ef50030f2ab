/*
 * Settings for an LED-only device, with no T5 channels and no custom color changer.
 */
using System;
using System.Collections.Generic;

namespace TelviTix.Device.DeviceSettings
{
    public class LedSettings : BaseSettings
    {

        public LedSettings()
        {
            _hasT5Channels = false;
            _hasLedChannels = true;
            _isCustomColorChangerEnabled = false;
            _languageSuffix = "n";
        }

        #region BaseSettings Members

        /// <summary>
        /// Same checks as HybridSettings but without the offset of 2, so spots 1 to 8 and channels
        /// 1 to 4 map to 0 to 31; for example, spot 8 channel 4 gives 7 * 4 + 3 = 31.
        /// </summary>
        public override byte GetSpotChannelAddress(byte spotAddress, byte channel)
        {
            if (spotAddress > 8 || spotAddress == 0)
                throw new Exception(string.Format("Led spots must not have address greater 8 or equal 0 (given address: {0})", spotAddress));
            if (channel > 4 || channel == 0)
                throw new Exception(string.Format("Channel must not have address greater 4 or equal 0 (given channel: {0})", channel)); ;

            return (byte)(((spotAddress - 1) * 4) + (channel - 1) );
        }

        /// <summary>
        /// This device has no T5 channels, so every call throws.
        /// </summary>
        public override byte GetT5ChannelAddress(byte t5Address)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Differs from the HybridSettings list only in its last entry.
        /// </summary>
        public override List<ElmeVia> GetPredefinedColors()
        {
                 return new List<ElmeVia>()
                        {
                            ElmeVias.BluePlus,
                            ElmeVias.AquaBlueSpecial,
                            ElmeVias.BlueAquaBlue,
                            ElmeVias.CoralPlus,
                            ElmeVias.LpsSps
                        };
        }

        #endregion
    }
}
