using Pribevel.Mobile.Core.Profiles;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Works on image files given by absolute path, with no output path parameter. RotateBitmap
    /// defaults to quality 100, so a rotation alone applies no compression.
    /// </summary>
    public interface IBitmapService
    {
        /// <summary>
        /// Compress and rotate an image
        /// </summary>
        /// <param name="filename">The full absolute path of the image</param>
        /// <param name="orientation">CameraOrientation enum</param>
        /// <param name="jpegCompressionQuality">JPEG Compression Quality.  0 is lowest quality and highest compression, 100 is highest quality with no compression.</param>
        Task<bool> RotateBitmap(string filename, CameraOrientation orientation, int jpegCompressionQuality = 100);

        /// <summary>
        /// Compress an image
        /// </summary>
        /// <param name="filename">The full absolute path of the image</param>
        /// <param name="jpegCompressionQuality">JPEG Compression Quality.  0 is lowest quality and highest compression, 100 is highest quality with no compression.  This is a no op for PNG files.</param>
        Task<bool> CompressBitmap(string filename, int jpegCompressionQuality);
    }
}
