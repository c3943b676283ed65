/*
 * Contract for one camera with named sensors. Capture and streaming calls return plain tasks,
 * while results and state arrive through events: sensor events, capture results, stream results
 * and stream state. Sensor lists default to null; CaptureSinglePhoto instead returns an image
 * directly. Settings can be read whole and updated for chosen sensors, and the camera has
 * initialise, cleanup and release calls.
 */
using Pribevel.Cameras.Capture;
using Pribevel.Imaging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Cameras;

public interface ICamera {

    string Name { get; }
    IReadOnlyCollection<ICameraSensor> Sensors { get; }

    event CameraSensorEventHandler OnCameraSensorEvent;
    event ImageCaptureHandler OnCameraCaptureResult;
    event CameraStreamingResultHandler OnCameraStreamResult;
    event CameraStreamingEventHandler OnCameraStreamEvent;

    Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default);
    Task StartStreamAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default);
    Task StopStreamAsync(List<ICameraSensor> sensors = null);
    Task<IMultibandImage> CaptureSinglePhoto();
    bool IsStreamable();
    Task<CameraStatus> GetStatus();
    CameraSettings GetSettings();
    Task UpdateSettingsAsync(CameraSettings settings, List<ICameraSensor> sensors = null);
    Task InitializeAsync();
    Task CleanupAsync();
    Task ReleaseAsync();
}
