/*
 * Scans for nearby Bluetooth LE devices and keeps a list of what it finds, with duplicates
 * removed, behind a lazily created shared instance. The static ScanForDevices creates the instance
 * on first use and starts a scan without waiting for it. Devices arrive through DeviceDiscovered
 * events until the adapter's scan timeout fires, and then the discovery handler is detached.
 * FoundDevices exposes only the names, and MockSetup swaps in a single fake device so listing can
 * be tested without hardware.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.BLE;
using System.Threading;

namespace Pribevel.Cameras.NeoSpectra
{
    public class BluetoothScanner
    {
        IBluetoothLE Ble;
        IAdapter BAdapter;

        /* Singleton */
        static BluetoothScanner _Instance;

        /// <summary>
        /// Before any scan, _Instance is null, so callers get an empty list instead of an
        /// exception.
        /// </summary>
        public static IEnumerable<string> FoundDevices { get => _Instance == null ? new List<string>() : _Instance._FoundDevices.Select(x => x.Name); }

        List<IDevice> _FoundDevices = new List<IDevice>();

        public BluetoothScanner()
        {
            Ble = CrossBluetoothLE.Current;
            BAdapter = Ble.Adapter;
        }

        public static void ScanForDevices(int scanTime = 3000, CancellationToken cancelation = default)
        {
            if(_Instance == null)
            {
                _Instance = new BluetoothScanner();
            }

            // The returned task is not awaited, so this call returns while the scan runs and
            // FoundDevices fills in as events arrive.
            _Instance.ScanForDevicesAsync(scanTime, cancelation);
        }

        public void MockSetup()
        {
            _FoundDevices = new List<IDevice>();
            _FoundDevices.Add(new MockDevice() { Name = "NS-Mock" });
        }

        public async Task ScanForDevicesAsync(int scanTime = 3000, CancellationToken cancelation = default)
        {
            System.Console.WriteLine("BLE Scan Starting..");
            if (BAdapter.IsScanning)
            {
                // A running scan is stopped and its handler detached first, so the handler is
                // attached only once when it is re-added below.
                await BAdapter.StopScanningForDevicesAsync();
                BAdapter.DeviceDiscovered -= DeviceDiscoveredEvent;
            }

            // Each scan starts with a fresh list, so devices from earlier scans are dropped.
            _FoundDevices = new List<IDevice>();
            BAdapter.DeviceDiscovered += DeviceDiscoveredEvent;
            BAdapter.ScanTimeoutElapsed += BAdapter_ScanTimeoutElapsed;

            BAdapter.ScanMode = ScanMode.LowLatency;
            // The timeout is in milliseconds, so the default of 3000 gives a three-second scan.
            BAdapter.ScanTimeout = scanTime;

            if(cancelation == default)
            {
                BAdapter.StartScanningForDevicesAsync();
            }
            else
            {
                BAdapter.StartScanningForDevicesAsync(cancellationToken: cancelation);
            }
        }

        void DeviceDiscoveredEvent(object s, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            // The adapter can report the same device several times in one scan, so entries are
            // matched by Id and each device is kept once.
            if(!_FoundDevices.Exists(x => x.Id == args.Device.Id))
            {
                _FoundDevices.Add(args.Device);
            }
        }

        void BAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            System.Console.WriteLine("BLE Scan Stopped");
            // Detaching here stops late discovery events from changing the list after the scan
            // window.
            BAdapter.DeviceDiscovered -= DeviceDiscoveredEvent;
        }

        /* Let's mock the native device to allow for relatively lower level testing. */
        private class MockDevice : IDevice
        {
            /// <summary>
            /// Each mock gets a new Guid, so the Id check treats every mock as a distinct device.
            /// Only Id and Name work, and every other member throws.
            /// </summary>
            private Guid _Id = Guid.NewGuid();

            public Guid Id => _Id;

            public string Name { get; set; }

            public int Rssi => throw new NotImplementedException();

            public object NativeDevice => throw new NotImplementedException();
            public DeviceState State => throw new NotImplementedException();

            public IList<AdvertisementRecord> AdvertisementRecords => throw new NotImplementedException();

            public void Dispose()
            {
            }

            public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
            {
                throw new NotImplementedException();
            }

            public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
            {
                throw new NotImplementedException();
            }

            public Task<int> RequestMtuAsync(int requestValue)
            {
                throw new NotImplementedException();
            }

            public bool UpdateConnectionInterval(Plugin.BLE.Abstractions.ConnectionInterval interval)
            {
                throw new NotImplementedException();
            }

            public Task<bool> UpdateRssiAsync()
            {
                throw new NotImplementedException();
            }
        }
    }
}
