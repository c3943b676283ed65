using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Tests.App;
using Xunit;

namespace Pribevel.Tests.CamerasMobile
{
    /// <summary>
    /// The device (ActivityHost's folders) is one per process: it is the started app's device.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class InternalDeviceManagerTests
    {
        private readonly AppDriver _app;

        public InternalDeviceManagerTests(AppDriver app)
        {
            _app = app;
        }

        [Fact]
        public async Task CaptureThroughTheSystemCameraYieldsTheDevicesNextImage()
        {
            // Setting the folder again starts it at its first image.
            ActivityHost.ImagesFolder = ActivityHost.ImagesFolder;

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
            Assert.Equal(File.ReadAllBytes(_app.DeviceImages[0]), File.ReadAllBytes(result.Images[0].Filename));
            Assert.StartsWith(ActivityHost.StorageFolder, result.Images[0].Filename);
        }
    }
}
