using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Imaging;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// A camera whose picture comes from another app of the device (gallery or system camera) as a
    /// file. A capture raises CaptureStarted, then one result: the image, or no image when the user
    /// cancelled.
    /// </summary>
    abstract class DeviceCamera : MobileCamera
    {
        protected DeviceCamera() : base(null)
        {
        }

        /// <summary>
        /// Returns the file of the new picture, or null when the user cancelled.
        /// </summary>
        protected abstract Task<string> TakeFileAsync();

        public override Task<CameraStatus> GetStatus()
        {
            return Task.FromResult(CameraStatus.CONNECTED);
        }

        public override async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
        {
            if (sensors == null)
            {
                sensors = new List<ICameraSensor>(Sensors);
            }
            var captureSensors = Sensors.Where(x => sensors.Any(y => y.Name == x.Name)).ToList();
            if (captureSensors.Any())
            {
                LogCameraSensorEvent(CameraSensorEventName.CaptureStarted, captureSensors, CameraSensorStatus.BUSY);
                var sensor = captureSensors.First();
                try
                {
                    var file = await TakeFileAsync();
                    if (file == null)
                    {
                        LogCameraSensorEvent(CameraSensorEventName.CaptureCancelled, captureSensors, CameraSensorStatus.Waiting);
                        RaiseCameraCaptureResult(new CameraTriggerResult(null, this, sensor, false));
                        return;
                    }

                    IMultibandImage image = string.Equals(Path.GetExtension(file), ".png", StringComparison.OrdinalIgnoreCase)
                        ? (IMultibandImage)new PNGImageFile(file, "RGB", null)
                        : new JPEGImageFile(file, "RGB", null);

                    RaiseCameraCaptureResult(new CameraTriggerResult(new[] { image }, this, sensor, true));

                    LogCameraSensorEvent(CameraSensorEventName.CaptureCompleted, captureSensors, CameraSensorStatus.SUCCESS);
                }
                catch
                {
                    LogCameraSensorEvent(CameraSensorEventName.CaptureError, captureSensors, CameraSensorStatus.CAPTURE_ERROR);
                    RaiseCameraCaptureResult(new CameraTriggerResult(null, this, sensor, false));
                }
            }
        }
    }
}
