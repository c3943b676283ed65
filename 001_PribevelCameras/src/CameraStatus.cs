namespace Pribevel.Cameras;

/// <summary>
/// NotConnected is the first member and so the default value.
/// </summary>
public enum CameraStatus {
    NotConnected,
    Ready,
    Busy
}
