/*
 * Flash settings the renderer maps onto auto-exposure and flash per still.
 */
namespace Pribevel.Cameras.Mobile.Views
{
    public enum CameraFlashMode
    {
        Off,
        On,
        Auto,
        Torch
    }
}
