/*
 * Plain holder of camera values with no logic; every member is nullable or a string, so any one of
 * them can be left unset. Position, altitude and image direction are numbers and ISO is an
 * integer, while exposure settings such as ExposureTime, FNumber and FocalLength are kept as text.
 */
using System;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// Camera data read from an image file; sent as the "cameraexif" attribute group.
    /// </summary>
    public class ImageMetadata
    {
        public DateTimeOffset? DateTaken { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? ImageDirection { get; set; }

        public string ImageDirectionRef { get; set; }

        public string Model { get; set; }

        public string ExposureProgram { get; set; }

        public string ExposureTime { get; set; }

        public string FNumber { get; set; }

        public int? ISO { get; set; }

        public string FocalLength { get; set; }

        public string WhiteBalance { get; set; }

        public string Lens { get; set; }

        public string DOF { get; set; }

        public string LightValue { get; set; }
    }
}
