/*
 * Base for the phone cameras. Each instance owns one sensor, made in the constructor, and keeps
 * its settings until a non-null update replaces them. Subclasses implement GetStatus and
 * StartCaptureAsync and report through the protected RaiseCameraCaptureResult and
 * LogCameraSensorEvent helpers, which forward to the public events. The stop-streaming,
 * initialise, cleanup and release calls only return a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Imaging;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// What the phone's cameras share: one RGB sensor, settings kept as given, no streaming, nothing to
    /// initialise or release. Subclasses take the photo.
    /// </summary>
    public abstract class MobileCamera : ICamera
    {
        CameraSettings _settings;

        readonly List<MobileCameraSensor> _sensors = new List<MobileCameraSensor>();
        /// <summary>
        /// A read-only wrapper over the live list, so callers see the one sensor but cannot add or
        /// remove sensors.
        /// </summary>
        public IReadOnlyCollection<ICameraSensor> Sensors { get { return _sensors.AsReadOnly(); } }

        public abstract string Name { get; }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        protected MobileCamera(CameraSettings settings)
        {
            // The sensor builds its name from this camera's Name on each access, so an abstract
            // Name is safe to use here; for the gallery the name is "AndroidGallery-RGB".
            _sensors.Add(new MobileCameraSensor(this));
            // A null argument, which DeviceCamera always passes, becomes a default CameraSettings,
            // and updates only assign non-null values, so GetSettings never returns null.
            _settings = settings ?? new CameraSettings();
        }

        public abstract Task<CameraStatus> GetStatus();

        public abstract Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken));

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

        /// <summary>
        /// Both helpers do nothing when no handler is subscribed, so a capture can run without any
        /// listener.
        /// </summary>
        protected void RaiseCameraCaptureResult(CameraTriggerResult result)
        {
            OnCameraCaptureResult?.Invoke(result);
        }

        protected void LogCameraSensorEvent(CameraSensorEventName eventName, IEnumerable<ICameraSensor> sensors, CameraSensorStatus status)
        {
            OnCameraSensorEvent?.Invoke(new CameraSensorEvent(eventName, this, sensors, status));
        }
    }
}
