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
        ImageWidth = 0x0100,
        ImageLength = 0x0101,
        Make = 0x010F,
        Model = 0x0110,
        Orientation = 0x0112,
        XResolution = 0x011A,
        YResolution = 0x011B,
        ResolutionUnit = 0x0128,
        Software = 0x0131,
        DateTime = 0x0132,

        ExposureTime = 0x1_0000 + 0x829A,
        FNumber = 0x1_0000 + 0x829D,
        ISOSpeedRatings = 0x1_0000 + 0x8827,
        DateTimeOriginal = 0x1_0000 + 0x9003,
        DateTimeDigitized = 0x1_0000 + 0x9004,
        FocalLength = 0x1_0000 + 0x920A,
        PixelXDimension = 0x1_0000 + 0xA002,
        PixelYDimension = 0x1_0000 + 0xA003,

        GPSVersionID = 0x2_0000 + 0x00,
        GPSLatitudeRef = 0x2_0000 + 0x01,
        GPSLatitude = 0x2_0000 + 0x02,
        GPSLongitudeRef = 0x2_0000 + 0x03,
        GPSLongitude = 0x2_0000 + 0x04,
        GPSAltitudeRef = 0x2_0000 + 0x05,
        GPSAltitude = 0x2_0000 + 0x06,
        GPSTimeStamp = 0x2_0000 + 0x07,
        GPSImgDirectionRef = 0x2_0000 + 0x10,
        GPSImgDirection = 0x2_0000 + 0x11,
        GPSDateStamp = 0x2_0000 + 0x1D
    }
}
