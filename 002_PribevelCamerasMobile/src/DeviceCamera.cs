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
    abstract class DeviceCamera : ICamera
    {
        CameraSettings _settings = new CameraSettings();

        readonly List<MobileCameraSensor> _sensors = new List<MobileCameraSensor>();
        public IReadOnlyCollection<ICameraSensor> Sensors { get { return _sensors.AsReadOnly(); } }

        public abstract string Name { get; }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        protected DeviceCamera()
        {
            _sensors.Add(new MobileCameraSensor(this));
        }

        /// <summary>
        /// Returns the file of the new picture, or null when the user cancelled.
        /// </summary>
        protected abstract Task<string> TakeFileAsync();

        public Task<CameraStatus> GetStatus()
        {
            return Task.FromResult(CameraStatus.CONNECTED);
        }

        public async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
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
                        OnCameraCaptureResult?.Invoke(new CameraTriggerResult(null, this, sensor, false));
                        return;
                    }

                    IMultibandImage image = string.Equals(Path.GetExtension(file), ".png", StringComparison.OrdinalIgnoreCase)
                        ? (IMultibandImage)new PNGImageFile(file, "RGB", null)
                        : new JPEGImageFile(file, "RGB", null);

                    OnCameraCaptureResult?.Invoke(new CameraTriggerResult(new[] { image }, this, sensor, true));

                    LogCameraSensorEvent(CameraSensorEventName.CaptureCompleted, captureSensors, CameraSensorStatus.SUCCESS);
                }
                catch
                {
                    LogCameraSensorEvent(CameraSensorEventName.CaptureError, captureSensors, CameraSensorStatus.CAPTURE_ERROR);
                    OnCameraCaptureResult?.Invoke(new CameraTriggerResult(null, this, sensor, false));
                }
            }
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
