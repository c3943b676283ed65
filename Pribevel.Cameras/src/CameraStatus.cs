namespace Pribevel.Cameras;

/// <summary>
/// NotConnected is the first member and so the default value.
/// </summary>
public enum CameraStatus {
    NotConnected,
    Ready,
    Busy,
    /// <summary>
    /// The names the NeoSpectra and Android cameras report: connected is ready to capture.
    /// </summary>
    CONNECTED = Ready,
    NOT_CONNECTED = NotConnected
}
