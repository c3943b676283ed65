/*
 * Manages one BLE link to a device chosen by name and runs measurements over it. Connect first
 * reuses an already connected device with that name. Otherwise it disconnects, scans until a
 * device with the name shows up and connects to it. TakeReading and TakeBackgroundScan write a
 * command packet to the RX characteristic and subscribe to TX notifications. ReadData treats the
 * first notification as a header giving the data length, then collects the expected number of
 * packets into an NSPacketResponse. When the last packet arrives, the decoded values become a
 * SpectraReading, which is stored globally and passed to DataRecievedEvent, and then the
 * notification subscription is removed. A connection must exist before a reading, because
 * ConnectionDevice is used directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;

namespace Pribevel.Cameras.NeoSpectra
{
    // Class for controlling the BLE connection to a NeoSpectra.
    public class ConnectionService
    {
        IBluetoothLE Ble;
        IAdapter BAdapter;
        IDevice ConnectionDevice;

        public string ConnectToName { get; set; }

        /// <summary>
        /// A null device counts as disconnected.
        /// </summary>
        public bool IsConnected { get => (ConnectionDevice?.State ?? Plugin.BLE.Abstractions.DeviceState.Disconnected) == Plugin.BLE.Abstractions.DeviceState.Connected; }

        /// <summary>
        /// Raised once for each completed reading, with the decoded spectrum.
        /// </summary>
        public Action<SpectraReading> DataRecievedEvent;
        /// <summary>
        /// Set by each reading request and run after delivery to release that request's
        /// notification subscription.
        /// </summary>
        public Action DataRecievedCleanupEvent;

        /// <summary>
        /// The global flag is copied once at construction, so changing it later does not affect
        /// packet counting in this instance.
        /// </summary>
        bool gIsInterpolationEnabled = SpectrumContstants.gIsInterpolationEnabled;


        public ConnectionService()
        {
            Ble = CrossBluetoothLE.Current;
            BAdapter = Ble.Adapter;
        }

        public async Task Init(string deviceName)
        {
            ConnectToName = deviceName;
            await Connect();
        }

        public async Task DisconnectFromActive()
        {
            if (ConnectionDevice != null)
            {
                await BAdapter.DisconnectDeviceAsync(ConnectionDevice);
                // Clearing the handle makes IsConnected false and lets GrabActiveCurrentConnection
                // look again.
                ConnectionDevice = null;
            }
        }

        public void GrabActiveCurrentConnection()
        {
            if (ConnectionDevice != null)
            {
                //We already have one, no need to grab it again.
                return;
            }

            // The name is compared case-insensitively against devices the adapter already reports
            // as connected. If none match, the handle stays null.
            var found = BAdapter.ConnectedDevices.FirstOrDefault(x => string.Equals(x.Name, ConnectToName, StringComparison.InvariantCultureIgnoreCase));
            ConnectionDevice = found;
        }

        public async Task<bool> Connect()
        {
            GrabActiveCurrentConnection();
            // An existing connection to the right device returns true without scanning.
            if (IsConnected && string.Equals(ConnectionDevice.Name, ConnectToName, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            await DisconnectFromActive();

            // A blank target name fails before any scan is started.
            if (string.IsNullOrWhiteSpace(ConnectToName))
            {
                return false;
            }

            await ScanForDevice();

            // Still null here means the scan ended without seeing the target name.
            if (ConnectionDevice == null)
            {
                return false;
            }

            await BAdapter.ConnectToDeviceAsync(ConnectionDevice);

            // The result reflects the device state after the connect attempt, not the return value
            // of the call.
            if (ConnectionDevice.State == DeviceState.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns when the scan ends, either at the timeout (3000 ms by default) or earlier when
        /// the handler stops it on a match.
        /// </summary>
        async Task ScanForDevice(int scanTime = 3000)
        {
            BAdapter.DeviceDiscovered += DeviceDiscoveredEvent;
            BAdapter.ScanMode = ScanMode.LowLatency;
            BAdapter.ScanTimeout = scanTime;
            await BAdapter.StartScanningForDevicesAsync();
            BAdapter.DeviceDiscovered -= DeviceDiscoveredEvent;
        }

        void DeviceDiscoveredEvent(object s, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            // Devices with no name are skipped. A match stores the device and stops the scan.
            if (args.Device.Name?.Equals(ConnectToName, StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                ConnectionDevice = args.Device;
                BAdapter.StopScanningForDevicesAsync();
            }
        }

        /// <summary>
        /// Collects every device whose name starts with "NS" during a timed scan. It uses the
        /// shared adapter directly and never touches ConnectionDevice. Entries are not matched by
        /// Id here, unlike the callback overload.
        /// </summary>
        public async Task<List<IDevice>> ScanForDevices(int scanTime = 3000)
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            List<IDevice> foundDevices = new List<IDevice>();
            EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> handler = (object s, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs a) =>
            {
                if (a.Device.Name?.StartsWith("NS") ?? false)
                {
                    foundDevices.Add(a.Device);
                }
            };
            adapter.ScanMode = ScanMode.LowLatency;
            adapter.DeviceDiscovered += handler;
            adapter.ScanTimeout = scanTime;
            await adapter.StartScanningForDevicesAsync();
            adapter.DeviceDiscovered -= handler;

            return foundDevices;
        }

        /// <summary>
        /// Returns at once. The action runs once for each new "NS" device, matched by Id, as
        /// devices are discovered over up to 30 seconds by default or until the token cancels.
        /// </summary>
        public void ScanForDevices(Action<IDevice> action, CancellationToken cancellation, int scanTimeout = 30000)
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            List<IDevice> foundDevices = new List<IDevice>();
            EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> handler = (object s, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs a) =>
            {
                if ((a.Device.Name?.StartsWith("NS") ?? false) && !foundDevices.Exists(x => x.Id.Equals(a.Device.Id)))
                {
                    foundDevices.Add(a.Device);
                    action.Invoke(a.Device);
                }
            };
            adapter.ScanMode = ScanMode.LowLatency;
            adapter.DeviceDiscovered += handler;
            adapter.ScanTimeout = scanTimeout;
            // ContinueWith runs however the scan task ends, so the handler is detached after a
            // timeout, a cancellation or a fault.
            adapter.StartScanningForDevicesAsync(cancellationToken: cancellation).ContinueWith(t => adapter.DeviceDiscovered -= handler);
        }

        /// <summary>
        /// Requests a background measurement. The packet matches TakeReading except for the
        /// Run_Background command.
        /// </summary>
        public async Task TakeBackgroundScan()
        {
            var requestedServices = await ConnectionDevice.GetServicesAsync();
            var service = await ConnectionDevice.GetServiceAsync(SpectrumContstants.P3_SERVICE_UUID);
            ICharacteristic writeCharacteristic = await service.GetCharacteristicAsync(SpectrumContstants.P3_RX_CHAR_UUID);
            ICharacteristic readCharacteristic = await service.GetCharacteristicAsync(SpectrumContstants.P3_TX_CHAR_UUID);

            //Create the packet that we want to send.
            NSPacket packet = new NSPacket();
            // Packet fields are strings made from enum member names, and PreparePacketContent
            // builds PacketStream from them.
            packet.SWS_P3Packet_Command = SpectrumContstants.Command.Run_Background.ToString();
            packet.SWS_P3Packet_ScanTime = "2000";
            packet.SWS_P3Packet_PointsCount = SpectrumContstants.PointsCount.Disable.ToString();
            packet.SWS_P3Packet_OpticalGain = SpectrumContstants.OpticalGain.UseSettingsSavedonDVK.ToString();
            packet.SWS_P3Packet_Apodization = SpectrumContstants.Apodization.Boxcar.ToString();
            packet.SWS_P3Packet_ZeroPadding = SpectrumContstants.ZeroPadding.Points_8k.ToString();
            packet.SWS_P3Packet_RunMode = SpectrumContstants.RunMode.Single_Mode.ToString();
            packet.PreparePacketContent();

            this.LastPacket = packet;
            // Removing before adding keeps exactly one subscription, even if an earlier request
            // left the handler attached.
            readCharacteristic.ValueUpdated -= ValueUpdated;
            readCharacteristic.ValueUpdated += ValueUpdated;
            // The cleanup captures this request's characteristic and replaces any cleanup set by
            // an earlier request.
            DataRecievedCleanupEvent = () => 
            {
                readCharacteristic.ValueUpdated -= ValueUpdated;
                readCharacteristic?.StopUpdatesAsync();
                DataRecievedCleanupEvent = null;
            };

            // The command is written first, and then notifications are enabled on the TX
            // characteristic.
            await writeCharacteristic.WriteAsync(packet.PacketStream);
            await readCharacteristic.StartUpdatesAsync();
        }

        /// <summary>
        /// Requests an absorbance measurement. Its result arrives later through ValueUpdated and
        /// DataRecievedEvent, not through this task.
        /// </summary>
        public async Task TakeReading()
        {
            var requestedServices = await ConnectionDevice.GetServicesAsync();
            var service = await ConnectionDevice.GetServiceAsync(SpectrumContstants.P3_SERVICE_UUID);
            ICharacteristic writeCharacteristic = await service.GetCharacteristicAsync(SpectrumContstants.P3_RX_CHAR_UUID);
            ICharacteristic readCharacteristic = await service.GetCharacteristicAsync(SpectrumContstants.P3_TX_CHAR_UUID);

            // Create the packet that we want to send.
            NSPacket packet = new NSPacket();
            packet.SWS_P3Packet_Command = SpectrumContstants.Command.Run_Absorbance.ToString();
            packet.SWS_P3Packet_ScanTime = "2000";
            packet.SWS_P3Packet_PointsCount = SpectrumContstants.PointsCount.Disable.ToString();
            packet.SWS_P3Packet_OpticalGain = SpectrumContstants.OpticalGain.UseSettingsSavedonDVK.ToString();
            packet.SWS_P3Packet_Apodization = SpectrumContstants.Apodization.Boxcar.ToString();
            packet.SWS_P3Packet_ZeroPadding = SpectrumContstants.ZeroPadding.Points_8k.ToString();
            packet.SWS_P3Packet_RunMode = SpectrumContstants.RunMode.Single_Mode.ToString();
            packet.PreparePacketContent();

            this.LastPacket = packet;
            readCharacteristic.ValueUpdated -= ValueUpdated;
            readCharacteristic.ValueUpdated += ValueUpdated;
            DataRecievedCleanupEvent = () =>
            {
                readCharacteristic.ValueUpdated -= ValueUpdated;
                readCharacteristic?.StopUpdatesAsync();
                DataRecievedCleanupEvent = null;
            };

            await writeCharacteristic.WriteAsync(packet.PacketStream);
            await readCharacteristic.StartUpdatesAsync();
        }

        public void ValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            var bytes = args.Characteristic.Value;
            ReadData(bytes);
        }

        /// <summary>
        /// Parser state is shared across notifications. While mHeaderPacketDone is false, the next
        /// packet is read as a header.
        /// </summary>
        bool mHeaderPacketDone = false;
        int mDataLength = 0;
        int mNumberOfPackets;
        NSPacket LastPacket;
        NSPacketResponse mPacketResponse;
        int mReceivedPacketsCounter = 0;
        /// <summary>
        /// A non-header packet that arrives while a header is awaited, and whose first byte is not
        /// zero, is ignored.
        /// </summary>
        public void ReadData(byte[] bytes)
        {
            if (!mHeaderPacketDone)
            {
                if (bytes[0] == 0)   //this is "corrent" packet. The header start with Oхx00.                                
                {
                    Int32 unsignedByte1Int = 0xFF & bytes[1];//make a signed byte to unsigned.
                    Int32 unsignedByte2Int = 0xFF & bytes[2];
                    // The length is little-endian, with bytes[1] low and bytes[2] high. For
                    // example, 0x34 and 0x01 give 52 | 256 = 308.
                    mDataLength = unsignedByte1Int | (unsignedByte2Int << 8);
                    if (mDataLength == 1 || mDataLength == 2)
                    {
                        // A length of 1 or 2 always means a single data packet.
                        mNumberOfPackets = 1;
                    }
                    else if (gIsInterpolationEnabled)
                    {
                        // For a length of 308, (310 * 8) / 20 = 124 packets.
                        mNumberOfPackets = (int)Math.Ceiling(((mDataLength + 2) * 8) / 20.0);
                    }
                    else
                    {
                        // For a length of 308, (308 * 16) / 20 = 246.4, which rounds up to 247
                        // packets.
                        mNumberOfPackets = (int)Math.Ceiling((mDataLength * 2 * 8) / 20.0);
                    }

                    mPacketResponse = new NSPacketResponse(mNumberOfPackets, mDataLength, gIsInterpolationEnabled);
                    mPacketResponse.LastPacket = LastPacket;
                    // Array sizing happens before any data packet is added.
                    mPacketResponse.PrepareArraySize();
                    mHeaderPacketDone = true;
                }
            }
            else
            {
                mPacketResponse.AddNewResponse(bytes);
                mReceivedPacketsCounter++;
                System.Console.WriteLine(mReceivedPacketsCounter + ": mDataLength = " + mDataLength + ", mNumberOfPackets = " + mNumberOfPackets);
                if (mNumberOfPackets == mReceivedPacketsCounter)
                {
                    // The counter and header flag are reset, so the next notification starts a new
                    // response.
                    mReceivedPacketsCounter = 0;
                    mPacketResponse.InterpretByteStream();
                    double[] imbededData = mPacketResponse.InterpretedPacketResponse;
                    GotSensorReading(imbededData, mPacketResponse);
                    mHeaderPacketDone = false;
                }
            }
        }

        private void GotSensorReading(double[] data, NSPacketResponse packet)
        {
            double[] tableWavelength;
            double[] tableRefl;
            Int32 dataArrayLen;

            /* splitting data in two arrays.
            * tableWavelength - Wavelength[i]
            * tableRefl - Refflectance|Absorbance[i]
            * max index i = dataArrayLen
            */
            dataArrayLen = data.Length / 2;
            // The first half of the data holds wavelengths and the second half holds values. For 6
            // values, data[0..2] are wavelengths and data[3..5] are values. An odd trailing
            // element is dropped by the integer division.
            tableWavelength = new double[dataArrayLen];
            tableRefl = new double[dataArrayLen];
            for (int i = 0; i < dataArrayLen; i++)
            {
                tableWavelength[i] = data[i];
                tableRefl[i] = data[dataArrayLen + i];
            }

            // With fewer than two values, no reading is built, no event is raised and the cleanup
            // does not run.
            if(tableWavelength.Length != 0 && tableRefl.Length != 0)
            {
                SpectraReading reading = new SpectraReading(tableRefl, tableWavelength, true);
                reading.ResponsePacket = packet;
                SpectrumContstants.gAllSpectra.Add(reading);
                DataRecievedEvent?.Invoke(reading);
                // Unsubscribes from TX notifications, stops updates and clears itself, so each
                // request delivers one reading.
                DataRecievedCleanupEvent();
            }
        }
    }
}
