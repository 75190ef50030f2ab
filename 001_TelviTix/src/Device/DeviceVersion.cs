/*
 * Device kinds carried by Version.Device and IConnector.LoadVersion, plus Undefined.
 */
namespace TelviTix.Device
{
    public enum DeviceVersion
    {
        HybridOsram,
        SiriusOsram,
        Hybrid,
        Sirius,
        T5,
        Undefined
    }
}
