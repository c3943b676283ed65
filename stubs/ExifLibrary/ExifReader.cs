// Stand-in for ExifLib's ExifLib.ExifReader.ReadJpeg: the GPS position of a JPEG stream, read
// by the served MetadataExtractor.

using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;
using System.IO;
using System.Linq;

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
        /// Reads from the stream's current position; throws JpegProcessingException for data that
        /// is not a JPEG.
        /// </summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var gps = JpegMetadataReader.ReadMetadata(stream).OfType<GpsDirectory>().FirstOrDefault();

            string latitudeRef = gps?.GetString(GpsDirectory.TagLatitudeRef);
            string longitudeRef = gps?.GetString(GpsDirectory.TagLongitudeRef);

            return new JpegInfo
            {
                GpsLatitude = gps?.GetRationalArray(GpsDirectory.TagLatitude)?.Select(x => x.ToDouble()).ToArray(),
                GpsLatitudeRef = latitudeRef == "N" ? ExifGpsLatitudeRef.North : latitudeRef == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.Unknown,
                GpsLongitude = gps?.GetRationalArray(GpsDirectory.TagLongitude)?.Select(x => x.ToDouble()).ToArray(),
                GpsLongitudeRef = longitudeRef == "E" ? ExifGpsLongitudeRef.East : longitudeRef == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.Unknown
            };
        }
    }
}
