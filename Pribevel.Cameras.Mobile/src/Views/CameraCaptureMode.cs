/*
 * Capture modes a CameraView holds through its CaptureMode bindable property.
 */
namespace Pribevel.Cameras.Mobile.Views
{
    public enum CameraCaptureMode
    {
        Default,
        Photo,
        Video
    }
}
