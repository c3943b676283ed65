/*
 * Camera choices a CameraView holds through its CameraOptions bindable property.
 */
namespace Pribevel.Cameras.Mobile.Views
{
    public enum CameraOptions
    {
        Default,
        Back,
        Front,
        External
    }
}
