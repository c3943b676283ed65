/*
 * Orientation value for the bitmap and EXIF services; Default is the zero value.
 */
namespace Pribevel.Mobile.Core.Profiles
{
    public enum CameraOrientation
    {
        Default,
        Landscape,
        Portrait
    }
}
