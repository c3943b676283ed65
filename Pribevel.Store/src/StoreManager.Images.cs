/*
 * Handles image records and their files: queries, creation from an IMultibandImage, merges, status
 * changes, removal with file deletion, read streams over stored files, and features and feature
 * types. Paths go through ToStoredPath before writing and through WithFullPaths or ToFullPath
 * after reading, so models and streams work with full paths. Image writes end in Saved, raising
 * ImageSaved; removals raise ImageDeleted for one id or ImagesDeleted for a list, only after rows
 * and files are gone. Features are saved and removed without any event, and feature types are read
 * without the active-user arguments.
 */
using Pribevel.Imaging;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Exceptions;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    /// <summary>
    /// Images, their files and thumbnails, and the features drawn on imagery. Image models carry
    /// full file paths. Every save raises ImageSaved with the stored image.
    /// </summary>
    internal partial class StoreManager
    {
        #region Queries

        public async Task<IEnumerable<LocalImageModel>> GetAllImagesAsync(ImageQueryModel query)
        {
            // The query is run by the database; each mapped model is given full paths before the
            // list is returned.
            return (await _database.GetImagesAsync(ActiveUserId, FilterByActiveUser, query)).Select(x => WithFullPaths(x.ToModel())).ToList();
        }

        public async Task<IEnumerable<LocalImageModel>> GetAllLocalImagesAsync()
        {
            return (await _database.GetAllImagesAsync(ActiveUserId, FilterByActiveUser)).Select(x => WithFullPaths(x.ToModel())).ToList();
        }

        public async Task<IEnumerable<LocalImageModel>> GetLocalImagesByTargetAsync(ImageryTarget target)
        {
            return (await _database.GetImagesByTargetAsync(ActiveUserId, FilterByActiveUser, target)).Select(x => WithFullPaths(x.ToModel())).ToList();
        }

        public async Task<IEnumerable<LocalImageModel>> GetImageChildrenAsync(Guid id)
        {
            // The database call takes a set of ids; a one-element array is passed for this image.
            return (await _database.GetImageChildrenAsync(ActiveUserId, FilterByActiveUser, new[] { id })).Select(x => WithFullPaths(x.ToModel())).ToList();
        }

        public async Task<LocalImageModel> GetLocalImageByIdAsync(Guid id)
        {
            return WithFullPaths((await _database.GetImageByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel());
        }

        public async Task<LocalImageModel> GetImageAsync(ImageQueryModel query)
        {
            // Runs the whole query and keeps its first result, or null when nothing matches; which
            // one is first depends on the order the database returns.
            return (await GetAllImagesAsync(query)).FirstOrDefault();
        }

        #endregion

        #region Create and update

        public async Task<bool> CanCreateLocalImageAsync(INamedImageryTarget targ)
        {
            // The other target form is turned into an ImageryTarget by ConvertToImageryTarget,
            // then the id-based check runs.
            return await CanCreateLocalImageAsync(await this.ConvertToImageryTarget(targ));
        }

        public Task<bool> CanCreateLocalImageAsync(ImageryTarget targ)
        {
            return _database.CanCreateLocalImageAsync(ActiveUserId, FilterByActiveUser, targ);
        }

        public Task<bool> CanCreateLocalImageAsync(Guid imageryId, Guid imageTypeId)
        {
            return _database.CanCreateLocalImageAsync(ActiveUserId, FilterByActiveUser, imageryId, imageTypeId);
        }

        /// <summary>
        /// Wraps the old arguments into CreateImageParameters, leaves ParentId unset, and takes the
        /// metadata from the image itself.
        /// </summary>
        [Obsolete("Use CreateLocalImageAsync(CreateImageParametersModel param)")]
        public Task<LocalImageModel> CreateLocalImageAsync(IMultibandImage image, ImageryTarget target,
                                                           bool checkImageType = true,
                                                           UploadingStatus uploadStatus = UploadingStatus.Pending)
        {
            return CreateLocalImageAsync(new CreateImageParameters
            {
                Image = image,
                Target = target,
                CheckImageType = checkImageType,
                UploadStatus = uploadStatus,
                MetaData = new LocalImageMetaData(image.MetaData)
            });
        }

        /// <summary>
        /// Records the image at the imagery of the target, creating the imagery if needed. The
        /// image file stays where it is; a thumbnail is made beside it in "_thumbs" unless the
        /// image names one. A target with no coordinates takes the GPS position of the image's
        /// EXIF (X longitude, Y latitude). Throws a StoreException when CheckImageType is set and
        /// the imagery already has an image of this type; returns null when no imagery can be made
        /// (a point imagery with no name).
        /// </summary>
        public async Task<LocalImageModel> CreateLocalImageAsync(CreateImageParameters param)
        {
            var image = param.Image;
            // X and Y may be filled in below; that happens on the value returned by Clone, not on
            // param.Target.
            var target = param.Target.Clone();

            // Checked before any imagery is made, so a rejected image leaves no new rows; with
            // CheckImageType false, a second image of the same type goes on to the database.
            if (param.CheckImageType && !await CanCreateLocalImageAsync(target))
            {
                throw new StoreException("An image of this type already exists for this imagery.");
            }

            // Only when both coordinates are missing; a target with one of them keeps it as given.
            // With no GPS data, both stay null.
            if (target.X == null && target.Y == null)
            {
                var coords = await ReadLatLongAsync(image);
                target.X = coords?.Longitude;
                target.Y = coords?.Latitude;
            }

            // The coordinates are settled first because they travel with the target into this
            // lookup.
            var imagery = await _database.GetOrCreateImageryAsync(ActiveUserId, FilterByActiveUser, target, param.UploadStatus.ToImageUploadStatus());
            if (imagery == null)
            {
                return null;
            }

            // A new Guid in key form becomes the id; the capture time is the moment of storing,
            // not read from the image. Without explicit metadata, the image's own metadata is
            // serialised.
            var entity = new LocalImage
            {
                Id = Guid.NewGuid().ToKey(),
                ImageryId = imagery.Id,
                ImageTypeId = target.ImageTypeTargetId.ToKey(),
                CaptureTimestampUtc = DateTimeOffset.UtcNow,
                UploadStatus = param.UploadStatus.ToImageUploadStatus().ToString(),
                UploadError = ImageUploadingError.None.ToString(),
                ParentId = param.ParentId.ToKey(),
                MetaDataValues = JsonHelper.TrySerialize(param.MetaData ?? new LocalImageMetaData(image.MetaData))
            };
            // Copies what the image provides, including its file name; ThumbnailFilename is set
            // just after, so that assignment wins over anything copied.
            entity.UpdateFromMultibandImage(image);
            // A thumbnail the image already names is kept; otherwise one is made from the image's
            // own path, and a failure leaves null.
            entity.ThumbnailFilename = image.ThumbnailFilename ?? await CreateThumbnailAsync(image);
            // Paths are turned into stored form only now, after CreateThumbnailAsync has used the
            // image's original path.
            entity.Filename = ToStoredPath(entity.Filename);
            entity.ThumbnailFilename = ToStoredPath(entity.ThumbnailFilename);

            await _database.SaveOrUpdateItemAsync(ActiveUserId, entity);

            // ImagerySaved fires for the imagery even when it already existed, and before
            // ImageSaved, so each new image also announces its imagery.
            ImagerySaved?.Invoke(this, imagery.ToModel());
            // Read back by id so the result and ImageSaved carry full paths.
            return Saved(await GetLocalImageByIdAsync(entity.Id.ToGuid()));
        }

        public Task<bool> CanUpdateLocalImageAsync(LocalImageModel localImage)
        {
            return _database.CanUpdateLocalImageAsync(ActiveUserId, FilterByActiveUser, localImage.ImageId, localImage.Imagery.Id, localImage.ImageTypeId);
        }

        /// <summary>
        /// Merges the image into the stored one by the merge strategy, or adds it when it is not
        /// stored. Throws a StoreException when another image of its type is on its imagery.
        /// </summary>
        public async Task<LocalImageModel> UpdateLocalImageAsync(LocalImageModel localImage,
                                                           MergeStrategies mergeStrategy = MergeStrategies.OverwriteTarget)
        {
            // The check runs before any merge, so a rejected image changes nothing.
            if (!await CanUpdateLocalImageAsync(localImage))
            {
                throw new StoreException("An image of this type already exists for this imagery.");
            }

            var source = localImage.ToEntity();
            // Model paths are full; they are put into stored form before merging, so whatever the
            // strategy copies is already converted.
            source.Filename = ToStoredPath(source.Filename);
            source.ThumbnailFilename = ToStoredPath(source.ThumbnailFilename);

            // Found by ImageId; when absent, source itself is saved as a new row.
            var target = await _database.GetItemAsync<LocalImage>(ActiveUserId, FilterByActiveUser, localImage.ImageId);
            if (target != null)
            {
                // The strategy writes into the stored row, which then replaces source; the default
                // is OverwriteTarget.
                ImageMergeStrategyFactory.GetStrategy(mergeStrategy).Merge(source, target);
                source = target;
            }

            await _database.SaveOrUpdateItemAsync(ActiveUserId, source);
            // Read back by id so the return value and event carry full paths.
            return Saved(await GetLocalImageByIdAsync(source.Id.ToGuid()));
        }

        public async Task<LocalImageModel> UpdateImageStatusAsync(Guid id, UploadingStatus status, UploadingError error)
        {
            // Loads the entity itself so only status and error change; an unknown id returns null.
            var image = await _database.GetItemAsync<LocalImage>(ActiveUserId, FilterByActiveUser, id);
            if (image == null)
            {
                return null;
            }

            image.UploadStatus = status.ToImageUploadStatus().ToString();
            image.UploadError = error.ToImageUploadError().ToString();
            await _database.SaveOrUpdateItemAsync(ActiveUserId, image, true);
            // Unlike the imagery and collection status updates, the result is re-read so it
            // carries full paths.
            return Saved(await GetLocalImageByIdAsync(id));
        }

        private LocalImageModel Saved(LocalImageModel image)
        {
            // Null passes through with no event.
            if (image != null)
            {
                ImageSaved?.Invoke(this, image);
            }

            return image;
        }

        /// <summary>
        /// Files are read by path with MetadataExtractor; an image held in memory is read from its
        /// stream as a JPEG. Spectral images carry no EXIF.
        /// </summary>
        private async Task<ExifHelper.ExifCoords> ReadLatLongAsync(IMultibandImage image)
        {
            // "image/envi" returns null at once, which leaves X and Y null in
            // CreateLocalImageAsync.
            if (image.MimeType == "image/envi")
            {
                return null;
            }

            // A file present at Filename is read by path; the image's stream is opened only when
            // no such file exists.
            if (File.Exists(image.Filename))
            {
                return await ExifHelper.GetLatLongAsync(image.Filename);
            }

            // The stream is disposed once read; a null stream gives null coordinates rather than
            // an error.
            using (var stream = await image.GetFullStreamAsync())
            {
                return stream == null ? null : await ExifHelper.GetLatLongAsync(stream);
            }
        }

        /// <summary>
        /// Null for a spectral image, an image with no file, or when the platform makes none.
        /// </summary>
        private async Task<string> CreateThumbnailAsync(IMultibandImage image)
        {
            // Any of three conditions returns null before a thumbnail is tried: no NativeSupport,
            // an "image/envi" type, or no file at Filename.
            if (NativeSupport == null || image.MimeType == "image/envi" || !File.Exists(image.Filename))
            {
                return null;
            }

            try
            {
                // The image's folder comes from its full path;
                // MirrorImageThumbnailDirectoryProvider turns it into the directory the thumbnail
                // file is written to, and the returned name is what CreateLocalImageAsync stores.
                var imageDirectory = new StringDirectoryProvider(Path.GetDirectoryName(Path.GetFullPath(image.Filename)));
                return await NativeSupport.CreateThumbnailFile(new MirrorImageThumbnailDirectoryProvider(imageDirectory).Directory, image.Filename);
            }
            catch (Exception ex)
            {
                // A failure is logged when a telemetry logger exists, and the image is then stored
                // without a thumbnail instead of failing the whole create.
                TelemetryLogger.Instance?.LogException(ex);
                return null;
            }
        }

        #endregion

        #region Removal

        public Task RemoveLocalImageByIdAsync(Guid id)
        {
            // ImageDeleted gets the single id, and only after the row and files are gone.
            return RemoveLocalImagesAsync(new[] { id }, () => ImageDeleted?.Invoke(this, id));
        }

        public Task RemoveLocalImagesByIdsAsync(IEnumerable<Guid> ids)
        {
            // Materialised once, so the same array drives the deletion and is handed to
            // ImagesDeleted.
            var idList = ids.ToArray();
            return RemoveLocalImagesAsync(idList, () => ImagesDeleted?.Invoke(this, idList));
        }

        public async Task RemoveLocalImagesByCollectionAsync(Guid collectionId)
        {
            // Finds the collection's images and removes them like any id list; a collection with
            // no images raises no event.
            var images = await _database.GetImagesByCollectionIdAsync(ActiveUserId, FilterByActiveUser, collectionId);
            await RemoveLocalImagesByIdsAsync(images.Select(x => x.ImageId).ToList());
        }

        /// <summary>
        /// Deletes the rows, then the image and thumbnail files through the platform. An empty id
        /// list does nothing.
        /// </summary>
        private async Task RemoveLocalImagesAsync(Guid[] ids, Action raiseDeleted)
        {
            // An empty list returns before any query, so neither ImageDeleted nor ImagesDeleted is
            // raised.
            if (ids.Length == 0)
            {
                return;
            }

            // Models with full paths are read before the rows are deleted, because the file paths
            // are needed afterwards.
            var images = (await _database.GetImagesByIdsAsync(ActiveUserId, FilterByActiveUser, ids)).Select(x => WithFullPaths(x.ToModel())).ToList();
            await _database.DeleteItems<LocalImage>(ActiveUserId, FilterByActiveUser, ids);

            foreach (var image in images)
            {
                // Files are removed one image at a time, after all rows are gone.
                DeleteImageFiles(image);
            }

            // The deleted event is raised last, after rows and files.
            raiseDeleted();
        }

        #endregion

        #region Image data

        public Task<IMultibandImage> GetMultibandImageAsync(LocalImageModel localImage)
        {
            // Null gives a completed task holding null; nothing here awaits, so the work is done
            // synchronously.
            if (localImage == null)
            {
                return Task.FromResult<IMultibandImage>(null);
            }

            // The SnapshotImage gets this manager and the image id, full paths for the file and
            // thumbnail, and the metadata values passed through ToOnlyDictionaries, or null when
            // there are none.
            return Task.FromResult<IMultibandImage>(new SnapshotImage(this,
                                                                      localImage.ImageId,
                                                                      ToFullPath(localImage.Filename),
                                                                      ToFullPath(localImage.ThumbnailFilename),
                                                                      localImage.MimeType,
                                                                      localImage.SensorType,
                                                                      localImage.MetaDataValues?.ToOnlyDictionaries()));
        }

        /// <summary>
        /// A read stream over the image file, or null when the image or its file is missing.
        /// </summary>
        internal async Task<Stream> GetImageFullDataAsync(Guid imageId)
        {
            // The image is looked up afresh by id; an unknown image gives a null path, which
            // OpenRead turns into null.
            return OpenRead((await GetLocalImageByIdAsync(imageId))?.Filename);
        }

        /// <summary>
        /// A read stream over the thumbnail file, or null when there is none.
        /// </summary>
        internal async Task<Stream> GetImageThumbnailDataAsync(Guid imageId)
        {
            return OpenRead((await GetLocalImageByIdAsync(imageId))?.ThumbnailFilename);
        }

        private static Stream OpenRead(string path)
        {
            // File.Exists is false for null or empty paths, so those give null too; FileShare.Read
            // lets other readers open the file at the same time. The caller owns and must dispose
            // the stream.
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) : null;
        }

        #endregion

        #region Features

        public async Task<IEnumerable<LocalFeatureModel>> GetAllLocalFeaturesAsync()
        {
            // Features are read, saved and removed without any event.
            return (await _database.GetAllAsync<LocalFeature>(ActiveUserId, FilterByActiveUser)).Select(x => x.ToModel()).ToList();
        }

        public async Task<IEnumerable<LocalFeatureModel>> GetLocalFeaturesByImageryAsync(Guid imageryId)
        {
            return (await _database.GetFeaturesByImageryIdAsync(ActiveUserId, FilterByActiveUser, imageryId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalFeatureModel> GetLocalFeatureByIdAsync(Guid id)
        {
            return (await _database.GetFeatureByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        public async Task<LocalFeatureModel> SaveOrUpdateLocalFeature(LocalFeatureModel localFeature)
        {
            // The entity's id is copied back onto the caller's model after saving, so an id set
            // during the save reaches it; the caller's model itself is returned, not a fresh read.
            var feature = localFeature.ToEntity();
            await _database.SaveOrUpdateItemAsync(ActiveUserId, feature);
            localFeature.Id = feature.Id.ToGuid();
            return localFeature;
        }

        public Task RemoveLocalFeatureByIdAsync(Guid id)
        {
            // Only the feature row is removed.
            return _database.DeleteItem<LocalFeature>(ActiveUserId, FilterByActiveUser, id);
        }

        public async Task<IEnumerable<LocalFeatureTypeModel>> GetAllLocalFeatureTypesAsync()
        {
            // Feature types are read without ActiveUserId or FilterByActiveUser, unlike the other
            // queries in this file; saving one still passes ActiveUserId.
            return (await _database.GetAllFeatureTypesAsync()).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalFeatureTypeModel> GetLocalFeatureTypeByIdAsync(Guid id)
        {
            return (await _database.GetFeatureTypeByIdAsync(id)).ToModel();
        }

        public async Task<LocalFeatureTypeModel> SaveOrUpdateLocalFeatureTypeAsync(LocalFeatureTypeModel item)
        {
            return (await _database.SaveOrUpdateFeatureTypeAsync(ActiveUserId, item.ToEntity())).ToModel();
        }

        #endregion
    }
}
