namespace Pribevel.Mobile.Core.Services
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using ExifLibrary;
    using Pribevel.Mobile.Core.Profiles;

    #endregion
    /// <summary>
    /// Reads and writes the EXIF data of JPEG files in place.
    /// </summary>
    public class ExifService : IExifService
    {
        /// <summary>
        /// EXIF orientation values: 1 is upright, 6 turned 90 degrees clockwise.
        /// </summary>
        private const ushort OrientationNormal = 1;
        private const ushort OrientationRotated90 = 6;

        public void SetOrientation(string filePath, CameraOrientation orientation)
        {
            var file = ImageFile.FromFile(filePath);
            file.Properties.Set(ExifTag.Orientation, orientation == CameraOrientation.Portrait ? OrientationRotated90 : OrientationNormal);
            file.Save(filePath);
        }

        public void ClearOrientationAndPixelDimension(string filePath)
        {
            var file = ImageFile.FromFile(filePath);
            file.Properties.Remove(ExifTag.Orientation);
            file.Properties.Remove(ExifTag.PixelXDimension);
            file.Properties.Remove(ExifTag.PixelYDimension);
            file.Save(filePath);
        }

        /// <summary>
        /// Latitude and longitude are written as degrees, minutes and seconds with their
        /// hemisphere; the altitude as metres with 0 above and 1 below sea level. A null value is
        /// left out.
        /// </summary>
        public void SetGPSLocation(string filePath, double? latitiude, double? longitude, double? altitude)
        {
            var file = ImageFile.FromFile(filePath);
            if (latitiude.HasValue)
            {
                SetDegrees(file, ExifTag.GPSLatitude, latitiude.Value);
                file.Properties.Set(ExifTag.GPSLatitudeRef, latitiude.Value < 0 ? "S" : "N");
            }
            if (longitude.HasValue)
            {
                SetDegrees(file, ExifTag.GPSLongitude, longitude.Value);
                file.Properties.Set(ExifTag.GPSLongitudeRef, longitude.Value < 0 ? "W" : "E");
            }
            if (altitude.HasValue)
            {
                file.Properties.Set(ExifTag.GPSAltitude, Math.Abs(altitude.Value));
                file.Properties.Set(ExifTag.GPSAltitudeRef, (byte)(altitude.Value < 0 ? 1 : 0));
            }
            file.Save(filePath);
        }

        public void SetGPSImageDirection(string filePath, double degreesFromMagneticNorth)
        {
            var file = ImageFile.FromFile(filePath);
            file.Properties.Set(ExifTag.GPSImgDirection, degreesFromMagneticNorth);
            file.Properties.Set(ExifTag.GPSImgDirectionRef, "M");
            file.Save(filePath);
        }

        /// <summary>
        /// Turns the EXIF orientation into the clockwise turn and mirror that bring the pixels
        /// upright; false when the file has no orientation or is already upright.
        /// </summary>
        public bool CheckIfUndoExifTransformRequired(string filepath, CameraOrientation orientation, ref bool flip, ref int degrees)
        {
            var property = ImageFile.FromFile(filepath).Properties.FirstOrDefault(p => p.Tag == ExifTag.Orientation);
            if (property == null)
            {
                return false;
            }

            switch (Convert.ToInt32(property.Value))
            {
                case 2: flip = true; degrees = 0; return true;
                case 3: flip = false; degrees = 180; return true;
                case 4: flip = true; degrees = 180; return true;
                case 5: flip = true; degrees = 270; return true;
                case 6: flip = false; degrees = 90; return true;
                case 7: flip = true; degrees = 90; return true;
                case 8: flip = false; degrees = 270; return true;
                default: return false;
            }
        }

        public ExifProperty[] Read(string filePath)
        {
            return ImageFile.FromFile(filePath).Properties.ToArray();
        }

        /// <summary>
        /// Adds the given properties to the file where it lacks that tag, so tags already in the
        /// file are kept.
        /// </summary>
        public Task SaveAsync(string filePath, ExifProperty[] properties)
        {
            var file = ImageFile.FromFile(filePath);
            foreach (var property in properties)
            {
                if (file.Properties.FirstOrDefault(p => p.Tag == property.Tag) is null)
                {
                    file.Properties.Add(property);
                }
            }
            file.Save(filePath);
            return Task.CompletedTask;
        }

        private static void SetDegrees(ImageFile file, ExifTag tag, double value)
        {
            value = Math.Abs(value);
            var degrees = Math.Floor(value);
            var minutes = Math.Floor((value - degrees) * 60);
            var seconds = (value - degrees - minutes / 60) * 3600;
            file.Properties.Set(tag, new[] { degrees, minutes, seconds });
        }
    }
}
