/*
 * Manages collections within datasets: reads by dataset, id or name, creation, renames and status
 * changes, resetting a whole collection to Pending, and removal. Writes that produce a collection
 * end in Saved, which caches the name in Lookups and raises CollectionSaved; reads and cloud
 * imports that find an existing collection raise nothing. Name clashes are handled per path:
 * creation gets null back from the database, get-or-create and cloud import reuse the collection
 * found by name, and an update is refused here before saving.
 */
using Pribevel.Shared.IO.Classes;
using Pribevel.Store.DB.Entities;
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
    /// Collections. Every save raises CollectionSaved with the stored collection.
    /// </summary>
    internal partial class StoreManager
    {
        public async Task<IEnumerable<LocalCollectionModel>> GetAllLocalCollectionsAsync()
        {
            return (await _database.GetAllCollectionsAsync(ActiveUserId, FilterByActiveUser)).Select(x => x.ToModel()).ToList();
        }

        public async Task<IEnumerable<LocalCollectionModel>> GetLocalCollectionsAsync(Guid datasetId)
        {
            return (await _database.GetCollectionsAsync(ActiveUserId, FilterByActiveUser, datasetId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalCollectionModel> GetLocalCollectionByIdAsync(Guid id)
        {
            return (await _database.GetItemAsync<LocalCollection>(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        public async Task<LocalCollectionModel> GetLocalCollectionByNameAsync(Guid datasetId, string collectionName)
        {
            return (await _database.GetCollectionByNameAsync(ActiveUserId, FilterByActiveUser, datasetId, collectionName)).ToModel();
        }

        /// <summary>
        /// Adds each cloud collection the dataset does not hold yet, marked Mirrored; collections
        /// already held are returned as they are.
        /// </summary>
        public async Task<IEnumerable<LocalCollectionModel>> CreateLocalCollectionsFromCloudAsync(Guid datasetId, List<Collection> cloudCollections)
        {
            var result = new List<LocalCollectionModel>();
            foreach (var cloudCollection in cloudCollections)
            {
                // The name lookup runs first; only when it gives null is a collection created,
                // with no attributes or labels and status Mirrored. If that creation also returns
                // null, a null entry is added to the result.
                result.Add(await GetLocalCollectionByNameAsync(datasetId, cloudCollection.Name)
                           ?? await CreateCollectionAsync(datasetId, cloudCollection.Name, null, null, UploadingStatus.Mirrored));
            }

            return result;
        }

        public async Task<LocalCollectionModel> GetOrCreateLocalCollectionAsync(Guid datasetId, string collectionName)
        {
            // Checked here first, so an existing collection is returned without raising
            // CollectionSaved; only a database get-or-create goes through Saved.
            var collection = await GetLocalCollectionByNameAsync(datasetId, collectionName);
            if (collection != null)
            {
                return collection;
            }

            return Saved((await _database.GetOrCreateCollectionAsync(ActiveUserId, FilterByActiveUser, datasetId, collectionName)).ToModel());
        }

        /// <summary>
        /// Returns null when the dataset already holds a collection with this name.
        /// </summary>
        public async Task<LocalCollectionModel> CreateCollectionAsync(Guid datasetId, string name, LocalAttributes attributes, LocalLabels labels,
                                                                 UploadingStatus status = UploadingStatus.Pending)
        {
            // The upload status is converted before the call; a null from the database is returned
            // as null without caching or raising anything.
            var collection = await _database.CreateCollectionAsync(ActiveUserId, FilterByActiveUser, datasetId, name, attributes, labels, status.ToImageUploadStatus());
            return collection == null ? null : Saved(collection.ToModel());
        }

        /// <summary>
        /// Returns null, saving nothing, when another collection of the dataset already has this name.
        /// </summary>
        public async Task<LocalCollectionModel> UpdateLocalCollectionAsync(LocalCollectionModel collection)
        {
            // A same-named collection blocks the save only when it is a different one: collection
            // A named "North" saved again as "North" finds itself and proceeds, while collection B
            // renamed to "North" gets null.
            var sameName = await GetLocalCollectionByNameAsync(collection.DatasetId, collection.Name);
            if (sameName != null && sameName.Id != collection.Id)
            {
                return null;
            }

            await _database.SaveOrUpdateItemAsync(ActiveUserId, collection.ToEntity());
            // Read back by id after saving, so the event and return value carry the stored row.
            return Saved(await GetLocalCollectionByIdAsync(collection.Id));
        }

        public async Task<LocalCollectionModel> UpdateCollectionStatusAsync(Guid id, UploadingStatus status, UploadingError error)
        {
            // Loads the entity itself so only status and error are changed; an unknown id returns
            // null without saving.
            var collection = await _database.GetItemAsync<LocalCollection>(ActiveUserId, FilterByActiveUser, id);
            if (collection == null)
            {
                return null;
            }

            // Both fields hold the name of the converted database enum value, not the
            // UploadingStatus or UploadingError name.
            collection.UploadStatus = status.ToImageUploadStatus().ToString();
            collection.UploadError = error.ToImageUploadError().ToString();
            await _database.SaveOrUpdateItemAsync(ActiveUserId, collection, true);
            return Saved(collection.ToModel());
        }

        /// <summary>
        /// Puts the collection, its imagery and their images back to Pending with no error, so the
        /// next upload sends them all again.
        /// </summary>
        public async Task RemarkEntireCollectionAsPending(Guid id)
        {
            // Imagery and images are reset through bulk database calls that do not pass through
            // any Saved helper; only the collection's own update below raises an event.
            await _database.MarkAllImageryAsPendingAsync(ActiveUserId, FilterByActiveUser, id);
            await _database.MarkAllImagesAsPendingAsync(ActiveUserId, FilterByActiveUser, id);
            await UpdateCollectionStatusAsync(id, UploadingStatus.Pending, UploadingError.None);
        }

        /// <summary>
        /// Removes the collection and its imagery rows; images are removed through
        /// RemoveLocalImagesByCollectionAsync.
        /// </summary>
        public async Task RemoveLocalCollectionByIdAsync(Guid id)
        {
            // Imagery rows go first, then the collection row; neither removal raises an event.
            await _database.DeleteImageryByCollection(ActiveUserId, FilterByActiveUser, id);
            await _database.DeleteItem<LocalCollection>(ActiveUserId, FilterByActiveUser, id);
        }

        private LocalCollectionModel Saved(LocalCollectionModel collection)
        {
            // Null passes through untouched; otherwise Lookups is updated before CollectionSaved
            // fires.
            if (collection != null)
            {
                Lookups.Set(collection.Id, collection.Name);
                CollectionSaved?.Invoke(this, collection);
            }

            return collection;
        }
    }
}
