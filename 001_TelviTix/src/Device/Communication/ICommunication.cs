/*
 * Contract for a device link: connection state, master mode, sending a channel value to a lamp,
 * temperature refresh, keep-alive and closing.
 */
namespace TelviTix.Device.Communication
{
    public interface ICommunication
    {
        bool IsConnected { get; }
        double SendChannelValueToSpot(Lamp lamp, byte channel, byte value);
        void UpdateTemperature(ref Lamp lamp);
        bool KeepAlive();
        bool Close();

        bool IsConnectedDevice { get; }
        bool MasterMode { get; set; }
    }


}
