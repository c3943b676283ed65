// Stand-in for Plugin.BLE's adapter: scans the devices in range and connects to them. Nothing is in
// range until a device is added to DevicesInRange, or named by PRIBEVEL_NEOSPECTRA_NAME (a
// NeoSpectraDevice of that name is then in range from the start).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class Adapter : IAdapter
    {
        /// <summary>
        /// How often each device in range advertises, so how often a scan hears it.
        /// </summary>
        const int AdvertisingInterval = 100;

        readonly List<IDevice> connectedDevices = new List<IDevice>();
        CancellationTokenSource currentScan;

        public Adapter()
        {
            string name = Environment.GetEnvironmentVariable("PRIBEVEL_NEOSPECTRA_NAME");
            if (!string.IsNullOrWhiteSpace(name))
            {
                DevicesInRange.Add(new NeoSpectraDevice(name));
            }
        }

        public List<IDevice> DevicesInRange { get; } = new List<IDevice>();

        public bool IsScanning => currentScan != null;
        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;
        public IReadOnlyList<IDevice> ConnectedDevices => connectedDevices.ToList();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>
        /// Completes when the scan ends: at ScanTimeout (raising ScanTimeoutElapsed), on
        /// StopScanningForDevicesAsync or on cancellation.
        /// </summary>
        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            currentScan = scan;
            Task timeout = Task.Delay(ScanTimeout);

            while (!scan.IsCancellationRequested && !timeout.IsCompleted)
            {
                foreach (IDevice device in DevicesInRange.ToList())
                {
                    if (!scan.IsCancellationRequested)
                    {
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs(device));
                    }
                }
                await Task.WhenAny(Task.Delay(AdvertisingInterval, scan.Token), timeout);
            }

            currentScan = null;
            if (!scan.IsCancellationRequested)
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            currentScan?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the stand-in devices of this radio can be connected.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device)
        {
            ((NeoSpectraDevice)device).State = DeviceState.Connected;
            connectedDevices.Add(device);
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((NeoSpectraDevice)device).State = DeviceState.Disconnected;
            connectedDevices.Remove(device);
            return Task.CompletedTask;
        }
    }
}
