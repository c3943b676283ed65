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
    public class EmbededCamera : ICamera
    {
        CameraSettings _settings;

        readonly List<MobileCameraSensor> _sensors = new List<MobileCameraSensor>();
        public IReadOnlyCollection<ICameraSensor> Sensors { get { return _sensors.AsReadOnly(); } }

        public string Name { get { return CommonCameras.MobileEmbeded; } }

        /// <summary>
        /// Set by the camera page while it is shown; null when no page can take the photo.
        /// </summary>
        public Func<Task> TakePhoto { get; set; }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        public EmbededCamera(CameraSettings settings)
        {
            _sensors.Add(new MobileCameraSensor(this));
            _settings = settings ?? new CameraSettings();
        }

        public Task<CameraStatus> GetStatus()
        {
            return Task.FromResult(TakePhoto != null ? CameraStatus.CONNECTED : CameraStatus.NotConnected);
        }

        public async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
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
            OnCameraCaptureResult?.Invoke(new CameraTriggerResult(new[] { image }, this, sensor, true));
            LogCameraSensorEvent(CameraSensorEventName.CaptureCompleted, Sensors, CameraSensorStatus.SUCCESS);
        }

        public Task StartStreamAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
        {
            // Streaming is not supported.
            LogCameraSensorEvent(CameraSensorEventName.CaptureError, sensors, CameraSensorStatus.STREAMING);
            return Task.CompletedTask;
        }

        public Task StopStreamAsync(List<ICameraSensor> sensors = null)
        {
            return Task.CompletedTask;
        }

        public Task<IMultibandImage> CaptureSinglePhoto()
        {
            throw new NotImplementedException();
        }

        public bool IsStreamable()
        {
            return false;
        }

        public CameraSettings GetSettings()
        {
            return _settings;
        }

        public Task UpdateSettingsAsync(CameraSettings settings, List<ICameraSensor> sensors = null)
        {
            // A capture without settings keeps the current ones.
            if (settings != null)
            {
                _settings = settings;
            }
            return Task.CompletedTask;
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public Task CleanupAsync()
        {
            return Task.CompletedTask;
        }

        public Task ReleaseAsync()
        {
            return Task.CompletedTask;
        }

        void LogCameraSensorEvent(CameraSensorEventName eventName, IEnumerable<ICameraSensor> sensors, CameraSensorStatus status)
        {
            OnCameraSensorEvent?.Invoke(new CameraSensorEvent(eventName, this, sensors, status));
        }
    }
}
