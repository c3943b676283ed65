namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Storage and memory figures of the device, in bytes, and its id.
    /// </summary>
    public interface INativePlatform
    {
        long RemainingStorage { get; }
        long TotalStorage { get; }
        long TotalRam { get; }
        long FreeRam { get; }
        long UsedRam { get; }
        string DeviceId { get; }
    }
}
