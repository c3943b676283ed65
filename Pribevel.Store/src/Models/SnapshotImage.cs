/*
 * Presents a stored image as an IMultibandImage whose bytes are fetched on demand from the
 * StoreManager by the image Id. The constructor fixes the Id, file names, MIME type, sensor type
 * and metadata, and private setters keep them as they were set. The thumbnail stream falls back to
 * the full image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Imaging;

namespace Pribevel.Store.Models
{
    internal class SnapshotImage : IMultibandImage
    {
        private readonly StoreManager _storeManager;

        /// <summary>
        /// The initializer is always overwritten by the constructor's sensorType argument, which
        /// also defaults to "RGB".
        /// </summary>
        public string SensorType { get; } = "RGB";

        internal SnapshotImage(
            StoreManager storeManager,
            Guid id,
            string fileName,
            string thumbnailFileName,
            string mimeType,
            string sensorType = "RGB",
            Dictionary<string, Dictionary<string, object>> metaData = null)
        {
            Id = id;
            Filename = fileName;
            ThumbnailFilename = thumbnailFileName;
            MimeType = mimeType;
            SensorType = sensorType;
            _storeManager = storeManager;
            // Inner dictionaries are reused through the as-cast, not copied, so caller changes to
            // them show through; null metadata gives an empty map.
            MetaData = metaData?.ToDictionary(pair => pair.Key, pair => pair.Value as IReadOnlyDictionary<string, object>)
                       ?? new Dictionary<string, IReadOnlyDictionary<string, object>>();
        }

        public Guid Id { get; private set; }

        public string Filename { get; private set; }

        public string ThumbnailFilename { get; private set; }

        public string MimeType { get; private set; }


        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> MetaData { get; private set; }

        public async Task<System.IO.Stream> GetFullStreamAsync()
        {
            return await _storeManager.GetImageFullDataAsync(Id);
        }

        public async Task<System.IO.Stream> GetThumbnailStreamAsync()
        {
            // The thumbnail is tried first and the full image is fetched only when that returns
            // null, so the result is null only when both are null.
            return (
                       await _storeManager.GetImageThumbnailDataAsync(Id) ??
                       await _storeManager.GetImageFullDataAsync(Id)
                       // if thumbnail returns nothing, attempt to return full image
                   );
        }
    }
}
