/*
 * Contract for reading the device version and loading or saving lists of Lamp and ElmeVia, each
 * reporting success as bool, with a settable BackgroundWorker.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TelviTix.Device.Connector
{
    public interface IConnector
    {
        bool LoadVersion(ref DeviceVersion version);
        bool SaveLamps(List<Lamp> lamps);
        bool LoadLamps(List<Lamp> lamps);
        bool LoadColors(List<ElmeVia> colors);
        bool SaveColors(List<ElmeVia> colors);
        BackgroundWorker Worker { get; set; }
    }
}
