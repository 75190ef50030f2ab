/*
 * Settings for a device with both T5 and LED channels and changeable custom colors.
 */
using System;
using System.Collections.Generic;

namespace TelviTix.Device.DeviceSettings
{
    public class HybridSettings : BaseSettings
    {
        public HybridSettings()
        {
            _hasLedChannels = true;
            _hasT5Channels = true;
            _isCustomColorChangerEnabled = true;
            _languageSuffix = "n";
        }

        #region BaseSettings Members

        /// <summary>
        /// Spots 1 to 8 and channels 1 to 4 map to addresses 2 to 33, after the two T5 addresses;
        /// for example, spot 3 channel 2 gives (3 - 1) * 4 + (2 - 1) + 2 = 11.
        /// </summary>
        public override byte GetSpotChannelAddress(byte spotAddress, byte channel)
        {
            if (spotAddress > 8 || spotAddress == 0) 
                throw new Exception(string.Format("Led spots must not have address greater 8 or equal 0 (given address: {0})", spotAddress));
            if (channel > 4 || channel == 0)
                throw new Exception(string.Format("Channel must not have address greater 4 or equal 0 (given channel: {0})", channel)); ;

            return (byte)( ((spotAddress - 1) * 4) + (channel - 1) + 2);
        }

        /// <summary>
        /// T5 addresses 0 and 1 pass through unchanged; any larger value throws.
        /// </summary>
        public override byte GetT5ChannelAddress(byte t5Address)
        {
            if (t5Address > 1)
                throw new Exception(string.Format("T5 must not have address greater 1 (given address: {0})", t5Address));

            return t5Address;
        }

        public override List<ElmeVia> GetPredefinedColors()
        {
            return new List<ElmeVia>()
                       {
                           ElmeVias.BluePlus,
                           ElmeVias.AquaBlueSpecial,
                           ElmeVias.BlueAquaBlue,
                           ElmeVias.CoralPlus,
                           ElmeVias.PurplePlus
                       };
        }

        #endregion
    }
}
