/*
 * Connects a simulated NeoSpectra scanner with 5 points by name through a SpectraDeviceManager,
 * checks the camera reports Ready, and triggers one capture. It then compares the newest entry of
 * the static SpectrumContstants.gAllSpectra list with what the device sent: wavelengths,
 * reflectance per wavelength, and the saved file's bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Pribevel.Cameras;
using Pribevel.Cameras.NeoSpectra;
using Xunit;

namespace Pribevel.Tests.Cameras
{
    [Collection("Bluetooth")]
    public class NeoSpectraTests
    {
        [Fact]
        public async Task DeviceManagerFindsTheScannerAndACaptureGivesTheSpectrumItSent()
        {
            var device = new NeoSpectraDevice("NS-Reading") { Points = 5 };
            ((Adapter)CrossBluetoothLE.Current.Adapter).DevicesInRange.Add(device);
            var deviceManager = new SpectraDeviceManager();

            await deviceManager.ChangeDeviceNameAsync(device.Name);

            Assert.Equal(CameraStatus.Ready, await deviceManager.Camera.GetStatus());
            deviceManager.Camera.SaveDirectory = Directory.CreateTempSubdirectory().FullName;
            var captured = new TaskCompletionSource<CameraTriggerResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            deviceManager.Camera.OnCameraCaptureResult += result => captured.TrySetResult(result);
            await deviceManager.Camera.StartCaptureAsync();
            CameraTriggerResult result = await captured.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.True(result.HasImages);
            // gAllSpectra is a static list, so the test takes its last entry as the spectrum from
            // this capture.
            SpectraReading reading = SpectrumContstants.gAllSpectra.Last();
            // The 5 points give wavelengths 1350 to 2550 in steps of 300; rounding to 9 places
            // keeps floating-point noise from breaking exact equality.
            Assert.Equal(new double[] { 1350, 1650, 1950, 2250, 2550 }, reading.XReading.Select(x => Math.Round(x, 9)));
            // Each Y value must equal device.Reflectance applied to the matching wavelength.
            Assert.Equal(device.Wavelengths().Select(device.Reflectance), reading.YReading);
            Assert.Equal(reading.GetBinary(), File.ReadAllBytes(result.Images[0].Filename));
        }
    }
}
