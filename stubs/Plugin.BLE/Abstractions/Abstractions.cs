// Stand-in for Plugin.BLE's plain types (Plugin.BLE.Abstractions) that the app names.
namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connected
    }

    public enum ScanMode
    {
        LowLatency
    }

    /// <summary>
    /// The app names the interval type only; no interval is offered.
    /// </summary>
    public enum ConnectionInterval
    {
    }

    public class AdvertisementRecord
    {
    }
}
