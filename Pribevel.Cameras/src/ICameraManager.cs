/*
 * Coordinates cameras supplied by registered device managers. Separate calls prepare a capture
 * from a camera array, start it, and clean it up or release it, while connection, sensor and
 * trigger-result events are raised at manager level. Default sensors are registered per sensor
 * source, optionally narrowed by camera and sensor name, and read back as sensors or as
 * definitions.
 */
using Pribevel.Imaging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Cameras;

public interface ICameraManager {

    void RegisterDeviceManager(IDeviceManager deviceManager);
    IReadOnlyCollection<IDeviceManager> DeviceManagers();
    IReadOnlyCollection<ICamera> ConnectedCameras();
    Task PrepareCaptureAsync(ICameraArray captureArray, CancellationToken ct = default);
    Task CleanupCaptureAsync();
    Task ReleaseCleanupCaptureAsync();
    Task StartCaptureAsync(CancellationToken ct = default);
    ICamera this[string name] { get; }
    event CameraConnectedHandler OnCameraConnected;
    event CameraDisconnectedHandler OnCameraDisconnected;
    event CameraManagerSensorEventHandler OnCameraSensorEvent;
    event CameraTriggerResultHandler OnCameraTriggerResult;

    void RegisterDefaultSensorType(SensorSources sensorSource, string cameraName = null, string sensorName = null);
    IReadOnlyDictionary<SensorSources, ICameraSensor> GetDefaultSensors();

    IReadOnlyDictionary<SensorSources, DefaultSensorDefinition> GetDefaultSensorDefinitions();
}
