/*
 * Wraps a DirectCameraFragment as an ICamera that takes still photos without a prompt and exposes
 * one RGB sensor. StartCaptureAsync filters the requested sensors and raises a BUSY sensor event.
 * CaptureAsync then asks the fragment for a picture and waits for its PhotoTaken event through a
 * one-shot ResultHandler, retrying after each timeout. The JPEG file is published through
 * OnCameraCaptureResult, followed by a SUCCESS or CAPTURE_ERROR sensor event. Streaming,
 * initialisation, cleanup and release complete at once without doing anything, and settings are
 * only held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Imaging;
using Android.Media;
using Plugin.CurrentActivity;
using Pribevel.Utils;
using Camera2Basic;
using Android.OS;
using System.Threading;
using Android.Media.Session;

namespace Pribevel.Mobile.Droid.Cameras
{
    /// <summary>
    /// Internal device camera (without prompt dialog)
    /// </summary>
    class InternalCameraNoPrompt : ICamera
    {
        /// <summary>
        /// Replaced only when UpdateSettingsAsync receives an InternalCameraNoPromptSettings;
        /// settings of any other type are silently ignored.
        /// </summary>
        private InternalCameraNoPromptSettings _settings;
        readonly DirectCameraFragment _liveCamera;


        public string Name { get { return "AndroidInternalNoPrompt"; } }

        readonly List<InternalCameraNoPromptSensor> _sensors = new List<InternalCameraNoPromptSensor>();
        public IReadOnlyCollection<ICameraSensor> Sensors { get { return _sensors.AsReadOnly(); } }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        /// <summary>
        /// Remaining timeout attempts, shared by the recursive CaptureAsync calls; null means no
        /// capture is retrying, so the next capture starts a fresh count.
        /// </summary>
        int? _TimeoutRetry;

        public InternalCameraNoPrompt(DirectCameraFragment cameraFragment)
        {
            _sensors.Add(new InternalCameraNoPromptSensor(this));
            _liveCamera = cameraFragment;
            // Falls back to default settings when the fragment has none, so GetSettings never
            // returns null.
            _settings = _liveCamera.CameraSettings ?? new InternalCameraNoPromptSettings();
        }

        public Task<CameraStatus> GetStatus()
        {
            return Task.FromResult(CameraStatus.CONNECTED);
        }


        private void PlayShutterSound()
        {
            var player = new MediaActionSound();
            player.Play(MediaActionSoundType.ShutterClick);
        }

        public async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
        {
            if (sensors == null)
            {
                sensors = new List<ICameraSensor>(Sensors);
            }
            // Sensors are matched by Name rather than by reference, so a sensor object from
            // elsewhere with the same name still selects this camera's sensor; if nothing matches,
            // no event is raised and nothing is captured.
            var captureSensors = Sensors.Where(x => sensors.Any(y => y.Name == x.Name));
            if (captureSensors.Any())
            {
                LogCameraSensorEvent(CameraSensorEventName.CaptureStarted, captureSensors, CameraSensorStatus.BUSY);
                try
                {
                    // Only the first matching sensor is named in the result; with the single
                    // sensor this is always the RGB one.
                    var sensor = captureSensors.First();


                    IMultibandImage image = await CaptureAsync();

                    OnCameraCaptureResult?.Invoke(new CameraTriggerResult(new[] { image }, this, sensor, true));

                    LogCameraSensorEvent(CameraSensorEventName.CaptureCompleted, captureSensors, CameraSensorStatus.SUCCESS);
                }
                catch
                {
                    LogCameraSensorEvent(CameraSensorEventName.CaptureError, captureSensors, CameraSensorStatus.CAPTURE_ERROR);
                }
            }
        }

        private async Task<IMultibandImage> CaptureAsync()
        {
            // The first call starts at 3 and each retry subtracts 1, so attempts run with 3, 2, 1
            // and 0; a camera that never answers throws after four 5000 ms waits, about 20
            // seconds.
            _TimeoutRetry = !_TimeoutRetry.HasValue ? 3 : (_TimeoutRetry - 1);


            // The handler subscribes to PhotoTaken before TakePicture is called, so a result
            // raised during or right after the call is not missed.
            ResultHandler handler = new ResultHandler(_liveCamera);

            _liveCamera.TakePicture();

            int waitPhotoTime = 5000;
            // Races the photo against a 5 s delay; when the photo wins, the delay task is left to
            // run out on its own.
            if ((await Task.WhenAny(handler.Task, Task.Delay(waitPhotoTime))) == handler.Task)
            {
                // Winner was tcs task
                _TimeoutRetry = null;

                // If the fragment reported an exception, OnResult faulted this task, so reading
                // Result throws an AggregateException here, which StartCaptureAsync turns into a
                // CAPTURE_ERROR event.
                var result = handler.Task.Result;
                if (result.Ex != null)
                {
                    throw result.Ex;
                }

                PlayShutterSound();
                return new JPEGImageFile(result.Filename, "RGB", null);
            }
            else
            {
                if (_TimeoutRetry <= 0)
                {
                    _TimeoutRetry = null;
                    throw new TimeoutException();
                }
                // Retries with a new TakePicture and a fresh handler; the countdown carries over
                // because it lives in a field.
                return await CaptureAsync();
            }
        }

        /// <summary>
        /// One-shot bridge from the fragment's PhotoTaken event to a task: it subscribes on
        /// construction and unsubscribes on the first result it receives.
        /// </summary>
        private class ResultHandler
        {
            public Task<DirectCameraFragment.PhotoResult> Task
            {
                get
                {
                    return _tcs.Task;
                }
            }

            readonly TaskCompletionSource<DirectCameraFragment.PhotoResult> _tcs = new TaskCompletionSource<DirectCameraFragment.PhotoResult>();
            private readonly DirectCameraFragment _liveCamera;

            public ResultHandler(DirectCameraFragment liveCamera)
            {
                _liveCamera = liveCamera;
                _liveCamera.PhotoTaken += OnResult;
            }

            public void OnResult(DirectCameraFragment.PhotoResult result)
            {
                // Unsubscribing first keeps later photos from completing this finished source,
                // where a second Set call would throw.
                _liveCamera.PhotoTaken -= OnResult;
                if (result.Ex != null)
                {
                    _tcs.SetException(result.Ex);
                }
                else
                {
                    _tcs.SetResult(result);
                }
            }
        }

        public Task StartStreamAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default(CancellationToken))
        {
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

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public Task CleanupAsync()
        {
            return Task.CompletedTask;
        }

        void LogCameraSensorEvent(CameraSensorEventName eventName, IEnumerable<ICameraSensor> sensors, CameraSensorStatus status)
        {
            OnCameraSensorEvent?.Invoke(new CameraSensorEvent(eventName, this, sensors, status));
        }

        public bool IsStreamable()
        {
            return false;
        }

        public Task UpdateSettingsAsync(CameraSettings settings, List<ICameraSensor> sensors = null)
        {
            var androidSettings = settings as InternalCameraNoPromptSettings;
            if (androidSettings != null)
            {
                _settings = androidSettings;
            }

            return Task.CompletedTask;
        }

        public CameraSettings GetSettings()
        {
            return _settings;
        }

        public Task ReleaseAsync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Single RGB sensor; its name is built from the camera name as "AndroidInternalNoPrompt-RGB",
    /// and StartCaptureAsync matches on it.
    /// </summary>
    class InternalCameraNoPromptSensor : ICameraSensor
    {
        public ICamera Camera { get; private set; }

        public string Name { get { return Camera.Name + "-" + SensorType; } }

        public string SensorType { get { return "RGB"; } }

        public InternalCameraNoPromptSensor(InternalCameraNoPrompt camera)
        {
            Camera = camera;
        }
    }
}
