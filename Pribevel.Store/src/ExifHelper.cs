/*
 * Reads GPS coordinates from image metadata as signed decimal degrees, either from a stream
 * through ExifLib's JPEG reader or from a file path through MetadataExtractor. Both overloads do
 * the parsing on the thread pool, log any exception to telemetry instead of throwing, and return
 * null unless both latitude and longitude were found.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    internal class ExifHelper
    {
        /// <summary>
        /// Each EXIF coordinate comes as degrees, minutes and seconds; an array shorter than three
        /// leaves that axis null.
        /// </summary>
        internal static Task<ExifCoords> GetLatLongAsync(Stream stream)
        { 
            return Task.Run(() =>
            {
                double? latitude = null;
                double? longitude = null;
                try
                {
                    var exif = ExifLib.ExifReader.ReadJpeg(stream);

                    var lon = exif.GpsLongitude;
                    var lat = exif.GpsLatitude;

                    if (lon != null && lon.Length >= 3)
                    {
                        // Degrees, minutes, seconds to decimal: 51, 30, 36 gives 51 + 0.5 + 0.01 =
                        // 51.51.
                        longitude = lon[0] + (lon[1] / 60) + (lon[2] / 3600);
                        // West longitudes and south latitudes are negated, so 51.51 south becomes
                        // -51.51.
                        if (exif.GpsLongitudeRef == ExifLib.ExifGpsLongitudeRef.West)
                        {
                            longitude = longitude * -1;
                        }
                    }

                    if (lat != null && lat.Length >= 3)
                    {
                        latitude = lat[0] + (lat[1] / 60) + (lat[2] / 3600);
                        if (exif.GpsLatitudeRef == ExifLib.ExifGpsLatitudeRef.South)
                        {
                            latitude = latitude * -1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TelemetryLogger.Instance?.LogException(ex);
                }

                if (latitude != null && longitude != null)
                { 
                    return new ExifCoords()
                    { 
                        Latitude = latitude.Value,
                        Longitude = longitude.Value,
                    };
                }

                // ExifCoords is a class, so this is null. Callers get null rather than a 0,0 point
                // when either value is missing or reading failed.
                return default(ExifCoords);
            });
        }

        /// <summary>
        /// MetadataExtractor returns the location already in decimal degrees, so no conversion is
        /// done here.
        /// </summary>
        internal static Task<ExifCoords> GetLatLongAsync(string filename)
        {
            return Task.Run(() =>
            {
                double? latitude = null;
                double? longitude = null;
                try
                {
                    var directories = ImageMetadataReader.ReadMetadata(filename);
                    var gpsDirectory = directories.OfType<GpsDirectory>().FirstOrDefault();
                    var location = gpsDirectory?.GetGeoLocation();
                    
                    // No GPS directory, no location, or a location of exactly 0,0 all count as
                    // absent, so a real 0,0 fix comes back as null.
                    if (!(location?.IsZero ?? true))
                    {
                        latitude = location?.Latitude;
                        longitude = location?.Longitude;
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TelemetryLogger.Instance?.LogException(ex);
                }
                if (latitude != null && longitude != null)
                {
                    return new ExifCoords()
                    { 
                        Latitude = latitude.Value,
                        Longitude = longitude.Value,
                    };
                }

                return default(ExifCoords);
            });
        }

        public class ExifCoords
        { 
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }
    }
}
