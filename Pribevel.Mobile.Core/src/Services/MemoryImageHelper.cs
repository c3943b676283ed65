/*
 * Converts multiband images to in-memory JPEG or PNG buffers and to files in the device's pictures
 * directory. The model-based methods fetch the image for a stored model from the currently loaded
 * store and copy its full stream into a byte array. ToFileImageAsync writes an image to disk under
 * the model's filename or a generated one, refreshes the model's thumbnail, and wraps the file in
 * an image-file object chosen by MIME type. A static counter shared by all instances keeps
 * generated names apart within the same second.
 */
using Pribevel.Imaging;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public class MemoryImageHelper : IMemoryImageHelper
    {
        /// <summary>
        /// Shared by every instance and changed only through Interlocked.Increment, so concurrent
        /// saves get different numbers.
        /// </summary>
        static int _ImageCount;
        IStoreProvider _storeProvider;
        IEnvironmentHelper _environmentHelper;
        INativeSupport _nativeSupport;
        IAppConfiguration _appConfiguration;

        public MemoryImageHelper(IStoreProvider storeProvider, IEnvironmentHelper environmentHelper, INativeSupport nativeSupport, IAppConfiguration appConfiguration)
        {
            _storeProvider = storeProvider;
            _environmentHelper = environmentHelper;
            _nativeSupport = nativeSupport;
            _appConfiguration = appConfiguration;
        }

        /// <summary>
        /// Returns null when no store is loaded or the store finds no image for the model.
        /// Otherwise the whole stream is copied into a new array and wrapped as JPEG.
        /// </summary>
        public async Task<JPEGMemoryImage> JPEGFromModelAsync(LocalImageModel model)
        {
            if ( _storeProvider.Store != null)
            {
                var image = await _storeProvider.Store.GetMultibandImageAsync(model);
                if ( image != null)
                {
                    using (var stream = await image.GetFullStreamAsync())
                    {
                        using (var ms = new MemoryStream())
                        {
                            // Rewinds first so the copy starts at byte zero even if the stream was
                            // read before.
                            stream.Seek(0, SeekOrigin.Begin);
                            await stream.CopyToAsync(ms);
                            return new JPEGMemoryImage(new ArraySegment<byte>(ms.ToArray()), 0, 0, null);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same path as JPEGFromModelAsync, but wraps the bytes as PNG.
        /// </summary>
        public async Task<PNGMemoryImage> PNGFromModelAsync(LocalImageModel model)
        {
            if ( _storeProvider.Store != null )
            {
                var image = await _storeProvider.Store.GetMultibandImageAsync(model);

                if ( image != null )
                {
                    using ( var stream = await image.GetFullStreamAsync() )
                    {
                        using ( var ms = new MemoryStream() )
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            await stream.CopyToAsync(ms);
                            return new PNGMemoryImage(new ArraySegment<byte>(ms.ToArray()), 0, 0, null);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the model-based methods, this one has no store or null check, so multibandImage
        /// must be non-null.
        /// </summary>
        public async Task<PNGMemoryImage> PNGFromMultibandImageAsync(IMultibandImage multibandImage)
        {
            using ( var stream = await multibandImage.GetFullStreamAsync() )
            {
                using ( var ms = new MemoryStream() )
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    await stream.CopyToAsync(ms);
                    return new PNGMemoryImage(new ArraySegment<byte>(ms.ToArray()), 0, 0, null);
                }
            }
        }

        /// <summary>
        /// Writes the image under model.Filename when given, otherwise under a generated name. It
        /// returns a file-backed image of the matching type, or null when the file is missing
        /// afterwards or the MIME type is none of the five handled below.
        /// </summary>
        public async Task<IMultibandImage> ToFileImageAsync(IMultibandImage image, LocalImageModel model = null, Dictionary<string, Dictionary<string, object>> metadata = null)
        {
            var cachedirectory = _environmentHelper.DirectoryPictures;

            string imagePath = model?.Filename;
            if ( imagePath == null )
            {
                imagePath = GetNextFileNameForImage(cachedirectory, image.MimeType);
            }

            // With relative paths on, a stored relative name is joined to the directory by plain
            // concatenation. For example, "/pics/" and "a.png" give "/pics/a.png".
            if (_appConfiguration.UseRelativeFilePaths && !imagePath.StartsWith(cachedirectory))
            {
                imagePath = cachedirectory + imagePath;
            }

            //// Save the image in chunks to disk
            await SaveImage(image, imagePath);
            // Takes the model rather than imagePath, so a save without a model makes no thumbnail.
            await UpdateThumbnail(model);

            if ( File.Exists(imagePath) )
            {
                switch ( image.MimeType )
                {
                    case "image/png":
                        return new PNGImageFile(imagePath, metadata: metadata);
                    case "image/jpeg":
                        return new JPEGImageFile(imagePath, metadata: metadata);
                    case "image/envi":
                        return new ENVIImageFile(imagePath, metadata: metadata);
                    case "image/cr2":
                        return new CR2ImageFile(imagePath, metadata: metadata);
                    case "image/tiff":
                        return new TIFFImageFile(imagePath, metadata: metadata);
                }
            }

            return null;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file at the path, so saving a model again
        /// overwrites its image.
        /// </summary>
        async Task SaveImage(IMultibandImage image, string filePath)
        {
            using ( var fs = new FileStream(filePath, FileMode.Create) )
            {
                using ( var stream = await image.GetFullStreamAsync() )
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    await stream.CopyToAsync(fs);
                }
            }
        }

        /// <summary>
        /// Recreates the thumbnail only when both the image file and an existing thumbnail file are
        /// present. File.Exists returns false for a null path, which also covers a null model.
        /// </summary>
        async Task UpdateThumbnail(LocalImageModel model)
        {
            if ( File.Exists(model?.Filename) )
            {
                if ( File.Exists(model?.ThumbnailFilename) )
                {
                    await _nativeSupport.CreateThumbnailFile(Path.GetDirectoryName(model.ThumbnailFilename), model.Filename);
                }
            }
        }

        /// <summary>
        /// Uses local time to the second plus a four-digit counter. For example, counter 7 at
        /// 14:05:09 with image/png gives image-yyyyMMdd-140509-0007.png in imageDirectory, with the
        /// date filled in.
        /// </summary>
        static string GetNextFileNameForImage(string imageDirectory, string mimetype)
        {
            var count = Interlocked.Increment(ref _ImageCount);
            string timestamp = System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
            string path = Path.Combine(imageDirectory, $"image-{timestamp}-{count:0000}");

            // Determine Resource Type - Currently only png and jpeg images are supported.
            path += mimetype switch
            {
                "image/png" => ".png",
                "image/jpeg" => ".jpeg",
                _ => ".jpeg",
            };

            return path;
        }

        /// <summary>
        /// Asks the user only when the current status is not Granted, and returns whatever status
        /// comes back.
        /// </summary>
        async Task<PermissionStatus> CheckStoragePermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if ( status != PermissionStatus.Granted )
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            }

            return status;
        }
    }
}
