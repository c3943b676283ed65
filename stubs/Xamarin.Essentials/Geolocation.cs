// Stand-in for Xamarin.Essentials.Geolocation: the GPS fix is PRIBEVEL_GPS="latitude,longitude[,altitude]",
// else a fixed default (51.4779, -0.0015, 46 m).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks Lowest, Low and High, which Xamarin.Essentials defines.
    /// </summary>
    public enum GeolocationAccuracy
    {
        Default = 0,
        Medium = 3,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        /// <summary>
        /// The request is ignored in this stub, whereas Xamarin.Essentials uses its accuracy and
        /// timeout.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Fix());

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());

        static Location Fix()
        {
            var values = DeviceSettings.Numbers("PRIBEVEL_GPS", 51.4779, -0.0015, 46);
            return new Location(values[0], values[1], values.Length > 2 ? values[2] : 0);
        }
    }
}
