// Stand-in for a NeoSpectra spectrometer in Bluetooth range (the hardware the app reaches through
// Plugin.BLE). It offers the P3 service: a command written to the RX characteristic is answered
// through notifications on the TX characteristic, once notifications are on. A command is the
// command code, the scan time in ms (4 bytes little-endian), then one byte a setting. A scan
// (code 2, background; code 3, absorbance) lasts the scan time and is answered by a header
// [0, point count (2 bytes little-endian)] and then, in 20-byte notifications, the point count's
// wavenumbers (cm-1) and then its values, 8-byte little-endian doubles. The points lie evenly over
// the device's wavelength range; the values come from its lamp (background) or from the sample in
// front of it (reflectance).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;

namespace Plugin.BLE
{
    public class NeoSpectraDevice : IDevice
    {
        static readonly Guid P3ServiceId = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Guid P3RxId = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Guid P3TxId = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        const byte RunBackground = 2;
        const byte RunAbsorbance = 3;
        const int NotificationSize = 20;

        readonly Characteristic rx;
        readonly Characteristic tx;
        readonly Service p3;

        public NeoSpectraDevice(string name)
        {
            Name = name;
            rx = new Characteristic(P3RxId, Receive);
            tx = new Characteristic(P3TxId, data => false);
            p3 = new Service(P3ServiceId, rx, tx);
        }

        /// <summary>
        /// The wavelength range (nm) and the number of points a scan gives.
        /// </summary>
        public double StartWavelength { get; set; } = 1350;
        public double EndWavelength { get; set; } = 2550;
        public int Points { get; set; } = 257;

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public int Rssi => -60;
        public object NativeDevice => this;
        public DeviceState State { get; internal set; } = DeviceState.Disconnected;
        public IList<AdvertisementRecord> AdvertisementRecords { get; } = new List<AdvertisementRecord>();

        /// <summary>
        /// The sample: a reflectance of 0.6 with a water band at 1940 nm.
        /// </summary>
        public double Reflectance(double wavelength) => 0.6 - 0.25 * Math.Exp(-Math.Pow((wavelength - 1940) / 60, 2));

        /// <summary>
        /// The lamp's signal, a broad curve peaking at 1600 nm.
        /// </summary>
        public double LampSignal(double wavelength) => Math.Exp(-Math.Pow((wavelength - 1600) / 800, 2));

        public double[] Wavelengths() => Enumerable.Range(0, Points).Select(i => StartWavelength + (EndWavelength - StartWavelength) * i / (Points - 1)).ToArray();

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<IService>>(new[] { p3 });

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default) => Task.FromResult<IService>(id == P3ServiceId ? p3 : null);

        public Task<int> RequestMtuAsync(int requestValue) => Task.FromResult(NotificationSize + 3);

        public bool UpdateConnectionInterval(ConnectionInterval interval) => false;

        public Task<bool> UpdateRssiAsync() => Task.FromResult(true);

        public void Dispose()
        {
        }

        bool Receive(byte[] command)
        {
            if (State != DeviceState.Connected)
            {
                return false;
            }
            if (command[0] == RunBackground || command[0] == RunAbsorbance)
            {
                Task.Run(() => ScanAsync(command[0], BitConverter.ToInt32(command, 1)));
            }
            return true;
        }

        async Task ScanAsync(byte command, int scanTime)
        {
            await Task.Delay(scanTime);

            double[] wavelengths = Wavelengths();
            IEnumerable<double> values = wavelengths.Select(command == RunBackground ? (Func<double, double>)LampSignal : Reflectance);
            byte[] data = wavelengths.Select(w => 1E7 / w).Concat(values).SelectMany(BitConverter.GetBytes).ToArray();

            tx.Notify(new byte[] { 0, (byte)Points, (byte)(Points >> 8) });
            foreach (byte[] packet in data.ToPackets(NotificationSize))
            {
                tx.Notify(packet);
            }
        }

        class Service : IService
        {
            readonly Characteristic[] characteristics;

            public Service(Guid id, params Characteristic[] characteristics)
            {
                Id = id;
                this.characteristics = characteristics;
            }

            public Guid Id { get; }

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult<ICharacteristic>(characteristics.FirstOrDefault(c => c.Id == id));
        }

        class Characteristic : ICharacteristic
        {
            readonly Func<byte[], bool> write;
            bool notifying;

            public Characteristic(Guid id, Func<byte[], bool> write)
            {
                Id = id;
                this.write = write;
            }

            public Guid Id { get; }
            public byte[] Value { get; private set; }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Task<bool> WriteAsync(byte[] data) => Task.FromResult(write(data));

            public Task StartUpdatesAsync()
            {
                notifying = true;
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync()
            {
                notifying = false;
                return Task.CompletedTask;
            }

            public void Notify(byte[] value)
            {
                if (notifying)
                {
                    Value = value;
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                }
            }
        }
    }
}
