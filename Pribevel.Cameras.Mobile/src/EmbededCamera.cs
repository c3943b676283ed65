using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Imaging;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// The camera shown inside the app (the camera page's CameraView). A capture asks the page to take
    /// the photo through TakePhoto; the page hands the saved image back through CaptureRecieved.
    /// </summary>
    public class EmbededCamera : MobileCamera
    {
        public override string Name { get { return CommonCameras.MobileEmbeded; } }

        /// <summary>
        /// Set by the camera page while it is shown; null when no page can take the photo.
        /// </summary>
        public Func<Task> TakePhoto { get; set; }

        public EmbededCamera(CameraSettings settings) : base(settings)
        {
        }

        public override Task<CameraStatus> GetStatus()
        {
            return Task.FromResult(TakePhoto != null ? CameraStatus.CONNECTED : CameraStatus.NotConnected);
        }

        public override async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
        {
            if (sensors == null)
            {
                sensors = new List<ICameraSensor>(Sensors);
            }
            var captureSensors = Sensors.Where(x => sensors.Any(y => y.Name == x.Name)).ToList();
            if (!captureSensors.Any())
            {
                return;
            }

            var takePhoto = TakePhoto;
            if (takePhoto == null)
            {
                // No camera page is shown to take the photo.
                LogCameraSensorEvent(CameraSensorEventName.CaptureFailed, captureSensors, CameraSensorStatus.NotConnected);
                return;
            }

            LogCameraSensorEvent(CameraSensorEventName.CaptureStarted, captureSensors, CameraSensorStatus.BUSY);
            try
            {
                await takePhoto();
            }
            catch
            {
                LogCameraSensorEvent(CameraSensorEventName.CaptureError, captureSensors, CameraSensorStatus.CAPTURE_ERROR);
            }
        }

        /// <summary>
        /// The image the page took and saved for the running capture.
        /// </summary>
        public void CaptureRecieved(IMultibandImage image)
        {
            var sensor = Sensors.First();
            RaiseCameraCaptureResult(new CameraTriggerResult(new[] { image }, this, sensor, true));
            LogCameraSensorEvent(CameraSensorEventName.CaptureCompleted, Sensors, CameraSensorStatus.SUCCESS);
        }
    }
}
