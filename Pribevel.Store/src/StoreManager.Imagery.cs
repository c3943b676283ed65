/*
 * Reads, writes and removes imagery records. Updates and status changes end in Saved, which raises
 * ImagerySaved for a non-null result and, unlike the collection helper, does not touch Lookups;
 * the reads and GetOrCreateImageryAsync raise nothing. UpdateLocalImageryAsync refuses a target
 * clash before saving, while UpdateOrCreateImageryAsync finds an existing row by id or target and
 * merges into it instead. Removal works downward: images with their files, then features, then the
 * imagery row.
 */
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Exceptions;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    /// <summary>
    /// Imagery: the place (collection, imagery type, name, depths, coordinates) that images are
    /// taken of. Every save raises ImagerySaved with the stored imagery.
    /// </summary>
    internal partial class StoreManager
    {
        public async Task<IEnumerable<LocalImageryModel>> GetAllLocalImageriesAsync()
        {
            return (await _database.GetAllImageriesAsync(ActiveUserId, FilterByActiveUser)).Select(x => x.ToModel()).ToList();
        }

        public async Task<IEnumerable<LocalImageryModel>> GetLocalImageriesByTargetAsync(ImageryTarget target)
        {
            return (await _database.GetImageriesByTargetAsync(ActiveUserId, FilterByActiveUser, target)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalImageryModel> GetLocalImageryByIdAsync(Guid id)
        {
            return (await _database.GetImageryByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        /// <summary>
        /// Null for a point imagery with no name.
        /// </summary>
        public async Task<LocalImageryModel> GetOrCreateImageryAsync(ImageryTarget target, UploadingStatus uploadStatus = UploadingStatus.Pending)
        {
            // No event is raised here even when a new imagery is made; CreateLocalImageAsync
            // raises ImagerySaved itself after its own database call.
            return (await _database.GetOrCreateImageryAsync(ActiveUserId, FilterByActiveUser, target, uploadStatus.ToImageUploadStatus())).ToModel();
        }

        /// <summary>
        /// The imagery is found by its id, else by its target; a found one is merged with the given
        /// one by the merge strategy, else the given one is added.
        /// </summary>
        public async Task<LocalImageryModel> UpdateOrCreateImageryAsync(LocalImageryModel imagery,
                                                                   MergeStrategies mergeStrategy = MergeStrategies.OverwriteTarget)
        {
            var source = imagery.ToEntity();

            // An empty id means the row is unknown, so the first imagery at the target built from
            // the model is taken; otherwise the row is fetched by id. When neither finds a row,
            // source is saved as a new one.
            var target = imagery.Id.IsEmpty()
                ? (await _database.GetImageriesByTargetAsync(ActiveUserId, FilterByActiveUser, imagery.BuildImageryTarget())).FirstOrDefault()
                : await _database.GetImageryByIdAsync(ActiveUserId, FilterByActiveUser, imagery.Id);

            if (target != null)
            {
                // The strategy writes into the stored entity, which then replaces source so the
                // existing row is what gets saved; the default here is OverwriteTarget.
                ImageryMergeStrategyFactory.GetStrategy(mergeStrategy).Merge(source, target);
                source = target;
            }

            await _database.SaveOrUpdateItemAsync(ActiveUserId, source);
            return Saved(source.ToModel());
        }

        /// <summary>
        /// Throws a StoreException when the imagery would take the place of another imagery.
        /// </summary>
        public async Task<LocalImageryModel> UpdateLocalImageryAsync(LocalImageryModel imagery)
        {
            // The database is asked with both the imagery id and its target; on false nothing is
            // saved and no event fires.
            if (!await CanUpdateLocalImageryWithTargetAsync(imagery.Id, imagery.BuildImageryTarget()))
            {
                throw new StoreException("Another imagery already exists at this target.");
            }

            await _database.SaveOrUpdateItemAsync(ActiveUserId, imagery.ToEntity());
            // Read back by id after saving, so ImagerySaved carries the stored row.
            return Saved(await GetLocalImageryByIdAsync(imagery.Id));
        }

        public async Task<LocalImageryModel> UpdateImageryStatusAsync(Guid id, UploadingStatus status, UploadingError error)
        {
            // An unknown id returns null without saving or raising anything.
            var imagery = await _database.GetImageryByIdAsync(ActiveUserId, FilterByActiveUser, id);
            if (imagery == null)
            {
                return null;
            }

            // Stored as the names of the converted database enum values.
            imagery.UploadStatus = status.ToImageUploadStatus().ToString();
            imagery.UploadError = error.ToImageUploadError().ToString();
            await _database.SaveOrUpdateItemAsync(ActiveUserId, imagery, true);
            return Saved(imagery.ToModel());
        }

        public Task<bool> CanUpdateLocalImageryWithTargetAsync(Guid imageryId, ImageryTarget target)
        {
            return _database.CanUpdateLocalImageryWithTargetAsync(ActiveUserId, FilterByActiveUser, imageryId, target);
        }

        /// <summary>
        /// Removes the imagery with its images (rows and files) and its features.
        /// </summary>
        public async Task RemoveLocalImageryByIdAsync(Guid id)
        {
            // Images go first through RemoveLocalImagesByIdsAsync, which deletes rows and files
            // and raises ImagesDeleted; an imagery with no images passes an empty list, which
            // returns early and raises nothing.
            var images = await _database.GetImagesByImageryIdAsync(ActiveUserId, FilterByActiveUser, id);
            await RemoveLocalImagesByIdsAsync(images.Select(x => x.ImageId).ToList());

            var features = await _database.GetFeaturesByImageryIdAsync(ActiveUserId, FilterByActiveUser, id);
            // Feature ids are keys on the entity and are converted to Guids for the bulk delete;
            // features raise no event.
            await _database.DeleteItems<LocalFeature>(ActiveUserId, FilterByActiveUser, features.Select(x => x.Id.ToGuid()).ToList());

            // The imagery row goes last, and no event reports its removal.
            await _database.DeleteItem<LocalImagery>(ActiveUserId, FilterByActiveUser, id);
        }

        private LocalImageryModel Saved(LocalImageryModel imagery)
        {
            // Null passes through with no event.
            if (imagery != null)
            {
                ImagerySaved?.Invoke(this, imagery);
            }

            return imagery;
        }
    }
}
