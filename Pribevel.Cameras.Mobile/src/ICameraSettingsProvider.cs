using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// Platform hook for the static settings of the embedded camera (aspect, angles of view, lens).
    /// </summary>
    public interface ICameraSettingsProvider
    {
        CameraSettings GetEmbededCameraSettings();
    }
}
