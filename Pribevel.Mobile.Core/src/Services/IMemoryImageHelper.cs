/*
 * Converts stored LocalImageModel records and multiband images into in-memory JPEG or PNG images.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Pribevel.Store.Models;
using Pribevel.Imaging;

namespace Pribevel.Mobile.Core.Services
{
    public interface IMemoryImageHelper
    {
        Task<JPEGMemoryImage> JPEGFromModelAsync(LocalImageModel model);

        Task<PNGMemoryImage> PNGFromModelAsync(LocalImageModel model);

        Task<PNGMemoryImage> PNGFromMultibandImageAsync(IMultibandImage multibandImage);

        /// <summary>
        /// Returns an IMultibandImage from an image; the model and nested metadata dictionary are
        /// optional.
        /// </summary>
        Task<IMultibandImage> ToFileImageAsync(IMultibandImage image, LocalImageModel model = null, Dictionary<string, Dictionary<string, object>> metadata = null);
    }
}
