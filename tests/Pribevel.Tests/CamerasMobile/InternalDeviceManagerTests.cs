using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Telemetry;
using Xunit;

namespace Pribevel.Tests.CamerasMobile
{
    /// <summary>
    /// The device (ActivityHost's folders) is one per process: tests that use it run one at a time.
    /// </summary>
    [Collection("Android device")]
    public class InternalDeviceManagerTests
    {
        [Fact]
        public async Task CaptureThroughTheSystemCameraYieldsTheDevicesNextImage()
        {
            TelemetryLogger.Instance = new DoNothingTelemetry();
            var root = Path.Combine(Path.GetTempPath(), "pribevel-tests", Path.GetRandomFileName());
            var images = Directory.CreateDirectory(Path.Combine(root, "images")).FullName;
            File.WriteAllBytes(Path.Combine(images, "a.jpg"), new byte[] { 0xFF, 0xD8, 1, 0xFF, 0xD9 });
            File.WriteAllBytes(Path.Combine(images, "b.jpg"), new byte[] { 0xFF, 0xD8, 2, 0xFF, 0xD9 });
            ActivityHost.ImagesFolder = images;
            ActivityHost.StorageFolder = Path.Combine(root, "device");

            var manager = new CameraManager();
            manager.RegisterDeviceManager(new InternalDeviceManager());
            var camera = manager["AndroidInternal"];
            var results = new TaskCompletionSource<List<CameraTriggerResult>>();
            manager.OnCameraTriggerResult += r => results.TrySetResult(r);

            await manager.PrepareCaptureAsync(new CameraArray
            {
                Triggers = new List<ICameraTrigger> { new CameraTrigger { Camera = camera, TargetSensors = camera.Sensors.ToList() } }
            });
            await manager.StartCaptureAsync();

            var result = (await results.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).Single();
            Assert.True(result.Success);
            Assert.True(result.HasImages);
            Assert.Equal(File.ReadAllBytes(Path.Combine(images, "a.jpg")), File.ReadAllBytes(result.Images[0].Filename));
            Assert.StartsWith(Path.Combine(root, "device"), result.Images[0].Filename);
        }
    }
}
