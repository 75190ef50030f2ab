/*
 * Keeps the channel layout and flags of HybridSettings, but sets the language suffix to o and
 * offers a different five-color predefined list.
 */
using System.Collections.Generic;

namespace TelviTix.Device.DeviceSettings
{
    internal class HybridOsramSettings : HybridSettings
    {
        public HybridOsramSettings()
        {
            _languageSuffix = "o";
        }
        public override List<ElmeVia> GetPredefinedColors()
        {
            return new List<ElmeVia>()
                       {
                           ElmeVias.Violet,
                           ElmeVias.RoyalBlue,
                           ElmeVias.Blue,
                           ElmeVias.White,
                           ElmeVias.LpsSpsOsram
                       };
        }
    }
}
