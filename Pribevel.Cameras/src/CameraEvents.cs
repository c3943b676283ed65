/*
 * Delegate signatures for camera and camera-manager events: connection, sensor events, single
 * capture and stream results, and streaming state changes.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras;

public delegate void CameraConnectedHandler(ICamera camera);

public delegate void CameraDisconnectedHandler(ICamera camera);

public delegate void CameraManagerSensorEventHandler(CameraSensorEvent cameraSensorEvent);

public delegate void CameraSensorEventHandler(CameraSensorEvent cameraSensorEvent);

public delegate void ImageCaptureHandler(CameraTriggerResult imageCaptureResult);

public delegate void CameraStreamingEventHandler(CameraStreamingEvent cameraStreamingEvent);

public delegate void CameraStreamingResultHandler(CameraTriggerResult cameraStreamResult);

/// <summary>
/// Carries a whole trigger's results as one list, unlike ImageCaptureHandler's single result.
/// </summary>
public delegate void CameraTriggerResultHandler(List<CameraTriggerResult> imageCaptureResults);
