/*
 * Image position as latitude, longitude and altitude, with a magnetic heading that may be absent
 * (null).
 */
namespace Pribevel.Store.Metadata
{
    public class ImageGPSLocationMetadata
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double? HeadingMagneticNorth { get; set; }
    }
}
