// Stand-in for ExifLib's ExifLib.ExifReader.ReadJpeg: the GPS position of a JPEG stream, read
// through this assembly's EXIF parser.

using ExifLibrary;
using System.IO;

namespace ExifLib
{
    public enum ExifGpsLatitudeRef
    {
        Unknown,
        North,
        South
    }

    public enum ExifGpsLongitudeRef
    {
        Unknown,
        East,
        West
    }

    /// <summary>
    /// Latitude and longitude are degrees, minutes and seconds; null when the image has none.
    /// </summary>
    public class JpegInfo
    {
        public double[] GpsLatitude { get; set; }

        public ExifGpsLatitudeRef GpsLatitudeRef { get; set; }

        public double[] GpsLongitude { get; set; }

        public ExifGpsLongitudeRef GpsLongitudeRef { get; set; }
    }

    public static class ExifReader
    {
        /// <summary>
        /// Reads from the stream's current position; throws NotValidJPEGFileException for data that
        /// is not a JPEG.
        /// </summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var properties = ImageFile.FromStream(stream).Properties;

            string latitudeRef = properties.Get(ExifTag.GPSLatitudeRef)?.Value as string;
            string longitudeRef = properties.Get(ExifTag.GPSLongitudeRef)?.Value as string;

            return new JpegInfo
            {
                GpsLatitude = properties.Get(ExifTag.GPSLatitude)?.Value as double[],
                GpsLatitudeRef = latitudeRef == "N" ? ExifGpsLatitudeRef.North : latitudeRef == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.Unknown,
                GpsLongitude = properties.Get(ExifTag.GPSLongitude)?.Value as double[],
                GpsLongitudeRef = longitudeRef == "E" ? ExifGpsLongitudeRef.East : longitudeRef == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.Unknown
            };
        }
    }
}
