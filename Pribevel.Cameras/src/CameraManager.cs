/*
 * Tracks the cameras reported by registered device managers, resolves configured default sensors
 * against them, and runs a two-step capture whose results are gathered into one batch. Connect and
 * disconnect callbacks from the device managers update the connected list, subscribe to or drop
 * each camera's events, and re-resolve the defaults. PrepareCaptureAsync must run first: it stores
 * the capture array, resets the pending sensor and result lists and pushes settings to the
 * cameras. StartCaptureAsync then queues the target sensors and starts the cameras. Each capture
 * result removes one pending sensor, and once none remain, OnCameraTriggerResult delivers the
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Pribevel.Imaging;
using Pribevel.Telemetry;

namespace Pribevel.Cameras
{
    public class CameraManager : ICameraManager
    {
        /// <summary>
        /// Capture state shared by PrepareCaptureAsync, StartCaptureAsync and
        /// Camera_OnCameraCaptureResult: the array being captured, the sensors still awaited, and
        /// the results gathered so far.
        /// </summary>
        private ICameraArray _NextCaptureArray;
        private List<ICameraSensor> _NextCaptureSensors;
        private List<CameraTriggerResult> _NextCaptureResult;

        public event CameraConnectedHandler OnCameraConnected;
        public event CameraDisconnectedHandler OnCameraDisconnected;
        public event CameraTriggerResultHandler OnCameraTriggerResult;
        public event CameraManagerSensorEventHandler OnCameraSensorEvent;

        /// <summary>
        /// Resolved default per source; a source whose definition is cleared or unmatched maps to
        /// null, and keys come only from _DefaultSensorDefinitions.
        /// </summary>
        private readonly Dictionary<SensorSources, ICameraSensor> _DefaultSensors = new Dictionary<SensorSources, ICameraSensor>();
        private readonly Dictionary<SensorSources, DefaultSensorDefinition> _DefaultSensorDefinitions = new Dictionary<SensorSources, DefaultSensorDefinition>();

        /// <summary>
        /// A count of one makes this act as a lock over the pending lists, and it has no thread
        /// affinity.
        /// </summary>
        private readonly Semaphore _Semaphore = new Semaphore(1, 1);

        public CameraManager()
        {
        }

        public IReadOnlyDictionary<SensorSources, ICameraSensor> GetDefaultSensors()
        {
            // The wrapper is a live read-only view, so later re-resolution shows through to
            // callers that keep it.
            return new ReadOnlyDictionary<SensorSources, ICameraSensor>(_DefaultSensors);
        }

        public IReadOnlyDictionary<SensorSources, DefaultSensorDefinition> GetDefaultSensorDefinitions()
        {
            return new ReadOnlyDictionary<SensorSources, DefaultSensorDefinition>(_DefaultSensorDefinitions);
        }

        public void RegisterDefaultSensorType(SensorSources sensorSource, string cameraName = null, string sensorName = null)
        {
            // Both names must be non-blank to define a default; otherwise the source keeps a null
            // definition, which the resolution below turns into a null default.
            if (!string.IsNullOrWhiteSpace(cameraName) && !string.IsNullOrWhiteSpace(sensorName))
            {
                _DefaultSensorDefinitions[sensorSource] = new DefaultSensorDefinition
                {
                    SensorSource = sensorSource,
                    CameraName = cameraName,
                    SensorName = sensorName
                };
            }
            else
            {
                _DefaultSensorDefinitions[sensorSource] = null;
            }

            ValidateDefaultAgainstAttachedSensors();
        }

        /// <summary>
        /// For each definition, takes the sensor type expected for its source and picks the first
        /// connected sensor whose type, camera name and sensor name all match, ignoring case. For
        /// example, a definition of "cam1"/"RGB" matches a camera "CAM1" that has a sensor "rgb" of
        /// that type. The default stays null until a matching camera connects.
        /// </summary>
        private void ValidateDefaultAgainstAttachedSensors()
        {
            IReadOnlyCollection<ICamera> cameras = ConnectedCameras();

            foreach (var kvp in _DefaultSensorDefinitions)
            {
                if (null != kvp.Value)
                {
                    string sensorType = SupportedSensorTypes.GetDefaultSourceSensorType(kvp.Value.SensorSource);
                    var matchedSensor = cameras.SelectMany(camera => camera.Sensors, (camera, sensor) => new { camera, sensor })
                                .Where(c => string.Equals(c.sensor.SensorType, sensorType, StringComparison.InvariantCultureIgnoreCase)
                                            && string.Equals(c.camera.Name, kvp.Value.CameraName, StringComparison.InvariantCultureIgnoreCase)
                                            && string.Equals(c.sensor.Name, kvp.Value.SensorName, StringComparison.InvariantCultureIgnoreCase))
                                .Select(c => c.sensor).FirstOrDefault();
                    if (null != matchedSensor)
                    {
                        _DefaultSensors[kvp.Key] = matchedSensor;
                    }
                    else
                    {
                        _DefaultSensors[kvp.Key] = null;
                    }
                }
                else
                {
                    _DefaultSensors[kvp.Key] = null;
                }
            }
        }

        /// <summary>
        /// Handlers are attached before Initialise runs, so connection events raised during
        /// initialisation already reach this manager.
        /// </summary>
        public void RegisterDeviceManager(IDeviceManager deviceManager)
        {
            deviceManager.OnCameraConnected += CameraConnected;
            deviceManager.OnCameraDisconnected += CameraDisconnected;
            deviceManagers.Add(deviceManager);
            deviceManager.Initialise();
        }

        private readonly List<IDeviceManager> deviceManagers = new List<IDeviceManager>();

        public IReadOnlyCollection<IDeviceManager> DeviceManagers()
        {
            return deviceManagers.AsReadOnly();
        }

        private readonly List<ICamera> connectedCameras = new List<ICamera>();

        /// <summary>
        /// Every report is logged, but a camera is added, subscribed and announced only if no
        /// listed camera has exactly the same name; a repeat report is otherwise ignored.
        /// </summary>
        internal void CameraConnected(ICamera camera)
        {
            LogEvent("Camera.Connected", camera);

            if (connectedCameras.Where(c => c.Name == camera.Name).FirstOrDefault() == null)
            {
                connectedCameras.Add(camera);
                camera.OnCameraSensorEvent += Camera_OnCameraSensorEvent;
                camera.OnCameraCaptureResult += Camera_OnCameraCaptureResult;
                OnCameraConnected?.Invoke(camera);
                ValidateDefaultAgainstAttachedSensors();
            }
        }

        internal void CameraDisconnected(ICamera camera)
        {
            LogEvent("Camera.Disconnected", camera);

            // Removal goes by name, so it is the stored instance that is unsubscribed and
            // announced.
            ICamera removed = connectedCameras.Where(c => c.Name == camera.Name).FirstOrDefault();
            if (removed != null)
            {
                connectedCameras.Remove(removed);
                removed.OnCameraSensorEvent -= Camera_OnCameraSensorEvent;
                removed.OnCameraCaptureResult -= Camera_OnCameraCaptureResult;
                OnCameraDisconnected?.Invoke(removed);
                ValidateDefaultAgainstAttachedSensors();
            }
        }

        public IReadOnlyCollection<ICamera> ConnectedCameras()
        {
            return connectedCameras.AsReadOnly();
        }

        /// <summary>
        /// With no array given, builds one trigger per connected camera that targets all of that
        /// camera's sensors, and leaves Settings null.
        /// </summary>
        public async Task PrepareCaptureAsync(ICameraArray captureArray = null, CancellationToken ct = default)
        {
            if(captureArray == null)
            {
                captureArray = new CameraArray { Triggers = new List<ICameraTrigger>() };

                foreach (var c in connectedCameras)
                {
                    CameraTrigger trigger = new CameraTrigger
                    {
                        Camera = c,
                        TargetSensors = c.Sensors.ToList(),
                    };
                    captureArray.Triggers.Add(trigger);
                }
            }

            // An empty trigger list raises a single CaptureFailed/NoSensors event whose one sensor
            // entry has a null name and type, and returns before the shared capture state is
            // replaced.
            if(captureArray.Triggers.Count == 0)
            {
                OnCameraSensorEvent?.Invoke(new CameraSensorEvent(CameraSensorEventName.CaptureFailed, null, null, null, CameraSensorStatus.NoSensors));
                return;
            }

            _NextCaptureArray = captureArray;
            _NextCaptureSensors = new List<ICameraSensor>();
            _NextCaptureResult = new List<CameraTriggerResult>();

            foreach (var trigger in captureArray.Triggers)
            {
                // Cameras are matched by name, ignoring case. Settings are pushed before the check
                // for missing sensors. A trigger whose camera is gone, or whose targets lack a
                // match by name and type, is reported here but kept in the array.
                ICamera camera = connectedCameras.FirstOrDefault(c => string.Equals(c.Name, trigger.Camera.Name, StringComparison.InvariantCultureIgnoreCase));
                if(camera != null)
                {
                    await camera.UpdateSettingsAsync(trigger.Settings, trigger.TargetSensors);

                    IEnumerable<ICameraSensor> missingSensors = trigger.TargetSensors.Where(x => !camera.Sensors.Any(y => string.Equals(y.Name, x.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(y.SensorType, x.SensorType, StringComparison.InvariantCultureIgnoreCase)));
                    if (missingSensors.Any())
                    {
                        OnCameraSensorEvent?.Invoke(new CameraSensorEvent(CameraSensorEventName.CaptureFailed, trigger.Camera, missingSensors, CameraSensorStatus.NotConnected));
                    }
                }
                else
                {
                    OnCameraSensorEvent?.Invoke(new CameraSensorEvent(CameraSensorEventName.CaptureFailed, trigger.Camera, trigger.TargetSensors, CameraSensorStatus.NotConnected));
                }

            }
        }

        /// <summary>
        /// Reads the state that PrepareCaptureAsync set, so that method must have run and got past
        /// its empty check first. A trigger starts only if its camera is still connected and every
        /// target still matches; any other trigger is skipped without an event.
        /// </summary>
        public async Task StartCaptureAsync(CancellationToken ct = default)
        {
            List<KeyValuePair<ICamera, ICameraTrigger>> toStart = new List<KeyValuePair<ICamera, ICameraTrigger>>();
            foreach (var trigger in _NextCaptureArray.Triggers)
            {
                ICamera camera = connectedCameras.FirstOrDefault(c => string.Equals(c.Name, trigger.Camera.Name, StringComparison.InvariantCultureIgnoreCase));
                if (camera != null)
                {
                    if (!trigger.TargetSensors.Where(x => !camera.Sensors.Any(y => string.Equals(y.Name, x.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(y.SensorType, x.SensorType, StringComparison.InvariantCultureIgnoreCase))).Any())
                    {
                        toStart.Add(new KeyValuePair<ICamera, ICameraTrigger>(camera, trigger));
                    }
                }
            }

            // All targets are queued before any camera starts, so an early result cannot empty the
            // pending list and close the batch too soon. For example, triggers with two sensors
            // and one sensor queue three entries, and the batch is delivered with the third
            // matching result.
            _Semaphore.WaitOne();
            try
            {
                foreach (var item in toStart)
                {
                    _NextCaptureSensors.AddRange(item.Value.TargetSensors);
                }
            }
            finally
            {
                _Semaphore.Release();
            }

            // Cameras start one after another, and each start is awaited before the next.
            foreach (var item in toStart)
            {
                await item.Key.StartCaptureAsync(item.Value.TargetSensors, ct);
            }
        }

        /// <summary>
        /// Exact name match; null when no connected camera has that name.
        /// </summary>
        public ICamera this[string name] => connectedCameras.Where(c => c.Name == name).FirstOrDefault();

        private void Camera_OnCameraSensorEvent(CameraSensorEvent cameraSensorEvent)
        {
            OnCameraSensorEvent?.Invoke(cameraSensorEvent);
        }

        /// <summary>
        /// Runs under the semaphore. Each result is appended. A result that carries a sensor
        /// removes the first pending sensor with the same exact name, one entry per result; a
        /// result without a sensor removes nothing.
        /// </summary>
        private void Camera_OnCameraCaptureResult(CameraTriggerResult imageCaptureResult)
        {
            try
            {
                _Semaphore.WaitOne();

                if (_NextCaptureResult == null)
                {
                    _NextCaptureResult = new List<CameraTriggerResult>();
                }

                _NextCaptureResult.Add(imageCaptureResult);

                if (imageCaptureResult.Sensor != null)
                {
                    ICameraSensor sensor = _NextCaptureSensors?.FirstOrDefault(x => x.Name == imageCaptureResult.Sensor.Name);
                    if (sensor != null)
                    {
                        _NextCaptureSensors?.Remove(sensor);
                    }
                }

                // When nothing is pending, including a null or unfilled list, a copy of the
                // results is delivered and the list is dropped so the next result starts a new
                // batch. A result that arrives before StartCaptureAsync is therefore delivered on
                // its own. Handlers run while the semaphore is still held.
                if((_NextCaptureSensors?.Count ?? 0) == 0)
                {
                    OnCameraTriggerResult?.Invoke(_NextCaptureResult.ToList());
                    _NextCaptureResult = null;
                }

            }
            finally
            {
                _Semaphore.Release();
            }
        }

        /// <summary>
        /// Runs CleanupAsync on all connected cameras at once and completes when every one has
        /// finished; with no cameras the returned task is already complete.
        /// </summary>
        public Task CleanupCaptureAsync()
        {
            List<Task> tasks = new List<Task>();
            foreach (var trigger in connectedCameras)
            {
                tasks.Add(trigger.CleanupAsync());
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Same pattern as CleanupCaptureAsync, but calls ReleaseAsync on each camera.
        /// </summary>
        public Task ReleaseCleanupCaptureAsync()
        {
            List<Task> tasks = new List<Task>();
            foreach (var trigger in connectedCameras)
            {
                tasks.Add(trigger.ReleaseAsync());
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Records only the camera's name; nothing is logged when TelemetryLogger.Instance is null.
        /// </summary>
        private void LogEvent(string name, ICamera camera)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            properties.Add("Camera.DisplayName", camera.Name);

            TelemetryLogger.Instance?.LogEvent(name, properties);
        }
    }
}
