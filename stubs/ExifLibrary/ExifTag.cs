// Stand-in for ExifLibNet's ExifLibrary.ExifTag and IFD: the tags the app reads and writes.

namespace ExifLibrary
{
    /// <summary>
    /// The image file directory a tag belongs to.
    /// </summary>
    public enum IFD
    {
        Zeroth = 0,
        EXIF = 1,
        GPS = 2
    }

    /// <summary>
    /// A tag is its directory times 0x10000 plus its TIFF tag number, so a tag not named here
    /// still round-trips as (ExifTag)(ifd * 0x10000 + number).
    /// </summary>
    public enum ExifTag
    {
        Orientation = 0x0112,

        PixelXDimension = 0x1_0000 + 0xA002,
        PixelYDimension = 0x1_0000 + 0xA003,

        GPSLatitudeRef = 0x2_0000 + 0x01,
        GPSLatitude = 0x2_0000 + 0x02,
        GPSLongitudeRef = 0x2_0000 + 0x03,
        GPSLongitude = 0x2_0000 + 0x04,
        GPSAltitudeRef = 0x2_0000 + 0x05,
        GPSAltitude = 0x2_0000 + 0x06,
        GPSImgDirectionRef = 0x2_0000 + 0x10,
        GPSImgDirection = 0x2_0000 + 0x11
    }
}
