/*
 * Contract for editing EXIF metadata in image files by path using ExifLibrary: orientation, GPS
 * position and image direction, and clearing orientation and pixel dimensions. It also reads and
 * saves whole ExifProperty arrays. The GPS values are nullable.
 */
namespace Pribevel.Mobile.Core.Services
{
    #region Using Directives

    using System.Threading.Tasks;
    using ExifLibrary;
    using Pribevel.Mobile.Core.Profiles;

    #endregion
    public interface IExifService
    {
        void SetOrientation(string filePath, CameraOrientation orientation);
        void ClearOrientationAndPixelDimension(string filePath);
        void SetGPSLocation(string filePath, double? latitiude, double? longitude, double? altitude);
        void SetGPSImageDirection(string filePath, double degreesFromMagneticNorth);
        /// <summary>
        /// Besides its bool result, the method can write flip and degrees back to the caller
        /// through the ref parameters.
        /// </summary>
        bool CheckIfUndoExifTransformRequired(string filepath, CameraOrientation orientation, ref bool flip, ref int degrees);

        ExifProperty[] Read(string filePath);
        Task SaveAsync(string filePath, ExifProperty[] properties);
    }
}
