/*
 * An xunit test that puts a simulated NeoSpectra scanner in Bluetooth range and lets a
 * SpectraDeviceManager, registered with a CameraManager, connect it. It then runs a one-operation
 * CapturePipeline that asks for a spectral "Spectrum" image. Each event the test waits on
 * (connection, pipeline results) is turned into a TaskCompletionSource task and awaited with a
 * timeout, so a missing event fails the test rather than hanging it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Pribevel.Cameras;
using Pribevel.Cameras.Capture;
using Pribevel.Cameras.NeoSpectra;
using Pribevel.Imaging;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Xunit;

namespace Pribevel.Tests.Cameras
{
    /// <summary>
    /// Tests in the "Bluetooth" collection run one at a time, because each adds devices to the one
    /// static adapter behind CrossBluetoothLE.Current.
    /// </summary>
    [Collection("Bluetooth")]
    public class CapturePipelineTests
    {
        [Fact]
        public async Task RegisteredDeviceManagerConnectsACameraThatThePipelineCapturesWith()
        {
            TelemetryLogger.Instance = new DoNothingTelemetry();
            var device = new NeoSpectraDevice("NS-Pipeline");
            ((Adapter)CrossBluetoothLE.Current.Adapter).DevicesInRange.Add(device);
            string folder = Directory.CreateTempSubdirectory().FullName;

            var cameraManager = new CameraManager();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that raises OnCameraConnected; TrySetResult ignores any later connection
            // event instead of throwing.
            var connected = new TaskCompletionSource<ICamera>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is attached before the device manager is registered and given the name,
            // so a connection raised during those calls is still seen.
            cameraManager.OnCameraConnected += camera => connected.TrySetResult(camera);
            var deviceManager = new SpectraDeviceManager();
            cameraManager.RegisterDeviceManager(deviceManager);
            await deviceManager.ChangeDeviceNameAsync(device.Name);
            // If no camera connects within 10 seconds, WaitAsync throws TimeoutException. A
            // connected camera that is not an ISpectraCamera fails the cast.
            var spectraCamera = (ISpectraCamera)await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
            spectraCamera.SaveDirectory = folder;
            Assert.Same(spectraCamera, cameraManager[device.Name]);
            // The operation target below names only the sensor source Spectral and no camera; this
            // pairs that source with this camera's first sensor.
            cameraManager.RegisterDefaultSensorType(SensorSources.Spectral, spectraCamera.Name, spectraCamera.Sensors.First().Name);

            var operation = new CaptureTriggerOperation();
            operation.OutputTargets.Add(new CaptureOperationTarget { TargetSensorSource = SensorSources.Spectral, ImageTypeName = "Spectrum" });
            var pipeline = new CapturePipeline();
            pipeline.Operations.Add(operation);
            var finished = new TaskCompletionSource<CaptureOperationResults>(TaskCreationOptions.RunContinuationsAsynchronously);
            pipeline.OnCaptureOperationResults += (op, results) => finished.TrySetResult(results);
            // The depths 10 to 12 given here are checked again on the result (StartDepth 10).
            pipeline.Initialise(new NamedImageryTarget { StartDepth = 10, EndDepth = 12 }, cameraManager, new CaptureActionManager(), new CapturePipelineSettings(folder, folder));

            await pipeline.StartCaptureOperationAsync(operation);
            CaptureOperationResults captured = await finished.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Empty(captured.FailureEvents);
            // Assert.Single fails unless exactly one image result came back, and returns it for
            // the checks below.
            CaptureImageResult result = Assert.Single(captured.Results);
            Assert.True(result.SensorResult.Success);
            Assert.True(result.SensorResult.HasImages);
            Assert.Equal("image/envi", Assert.Single(result.SensorResult.Images).MimeType);
            Assert.Equal("Spectrum", result.ImageryTarget.ImageTypeTargetName);
            Assert.Equal(10, result.ImageryTarget.StartDepth);
        }
    }
}
