// Stand-in for Plugin.BLE's contracts (Plugin.BLE.Abstractions.Contracts): the members the app
// calls, and the IDevice shape the app's own MockDevice implements.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    /// <summary>
    /// Plugin.BLE's IAdapter also has events such as DeviceConnected and DeviceDisconnected; this
    /// stub declares only the members below.
    /// </summary>
    public interface IAdapter
    {
        bool IsScanning { get; }
        ScanMode ScanMode { get; set; }
        int ScanTimeout { get; set; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }

        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler ScanTimeoutElapsed;

        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        /// <summary>
        /// Plugin.BLE's version also takes connect parameters and a cancellation token; this stub
        /// takes only the device.
        /// </summary>
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        object NativeDevice { get; }
        DeviceState State { get; }
        IList<AdvertisementRecord> AdvertisementRecords { get; }

        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
        Task<int> RequestMtuAsync(int requestValue);
        bool UpdateConnectionInterval(ConnectionInterval interval);
        Task<bool> UpdateRssiAsync();
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        byte[] Value { get; }

        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Task<bool> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}
