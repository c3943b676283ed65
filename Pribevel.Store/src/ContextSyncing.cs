/*
 * Mirrors a user context tree (workspaces, datasets, imagery types, image types, attribute
 * definitions and attribute types) into the local SQLite store, and can prune local entries the
 * context no longer names. SyncFromContextAsync walks the tree from the top down. Each Sync method
 * finds the stored child of the parent it was given by a case-insensitive name match, inserts the
 * child with a fresh key when there is none, then recurses with the stored row so the children get
 * that row's key. Pruning runs only after every workspace has been synced, so it sees the rows
 * just written. Every read and delete passes the same user id and filter flag, fixed at
 * construction.
 */
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Shared.IO.Utils;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.DB.Models;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Pribevel.Shared.IO;

namespace Pribevel.Store
{
    internal class ContextSyncing
    {
        private readonly Pribevel.Store.DB.SQLiteStoreDatabase db;
        /// <summary>
        /// Passed to every read, delete and save, so rows are written under this user.
        /// </summary>
        private readonly Guid ActiveUserId;
        /// <summary>
        /// Forwarded with the user id to every read and delete; saves take only the user id.
        /// </summary>
        private readonly bool FilterByActiveUser;

        public ContextSyncing(
            Pribevel.Store.DB.SQLiteStoreDatabase db, 
            Guid activeUserId, 
            bool filterByActiveUser)
        {
            this.db = db;
            this.ActiveUserId = activeUserId;
            this.FilterByActiveUser = filterByActiveUser;
        }

        /// <summary>
        /// Upserts each workspace of the context in order, then prunes only for
        /// RemoveUnusedCategories. Any other behaviour value leaves existing local rows in place
        /// even if the context no longer names them.
        /// </summary>
        internal async Task SyncFromContextAsync(UserContext context, SetUserContextCategoryBehavior behaviour)
        {
            foreach (var srcWorkspace in context.Workspaces)
            {
                await this.SyncWorkspace(srcWorkspace);
            }

            if (behaviour == SetUserContextCategoryBehavior.RemoveUnusedCategories)
            {
                await this.RemoveUnusedCategoriesAsync(context);
            }
        }

        /// <summary>
        /// Prunes in two phases. The walk below only collects keys into the five lists, through the
        /// local functions at the end of this method; the rows are deleted afterwards. A row is
        /// queued only if no image in allImages points at it, so a category that drops out of the
        /// context but still has images survives, and its children are still visited and judged on
        /// their own. allImages is loaded once, so every check sees the image set as it was at the
        /// start.
        /// </summary>
        private async Task RemoveUnusedCategoriesAsync (UserContext context)
        {
            var imageTypesToDelete = new List<Guid>();
            var imageryTypesToDelete = new List<Guid>();
            var collectionsToDelete = new List<Guid>();
            var datasetsToDelete = new List<Guid>();
            var workspacesToDelete = new List<Guid>();

            // Fetch all the images
            var allImages = await this.db.GetAllImagesAsync(this.ActiveUserId, this.FilterByActiveUser);

            // Remove Workspaces this item is no longer preset in the context
            var localWorkspaces = await this.db.GetWorkspacesAsync(this.ActiveUserId, this.FilterByActiveUser);
            // Lazy query, enumerated by the loop below. Names compare case-insensitively, so a
            // local workspace named "Alpha" is kept when the context has "ALPHA".
            var workspacesToRemove = localWorkspaces.Where(x => !context.Workspaces.Any(y => string.Equals(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase)));
            foreach (var workspace in workspacesToRemove)
            {
                await RemoveWorkspaceAsync(workspace);
            }

            // Remove Collections no longer used by any image
            var localCollections = await this.db.GetAllCollectionsAsync(this.ActiveUserId, this.FilterByActiveUser);
            // Every collection in scope is checked here, whether or not its dataset is still in
            // the context. Collections reached again through RemoveDatasetAsync can therefore be
            // queued twice.
            foreach (var collection in localCollections)
            {
                RemoveCollection(collection);
            }

            // Workspaces exist compare the child nodes
            foreach (var contextWorkspace in context.Workspaces)
            {
                // Relies on the sync having written every context workspace before pruning; the id
                // of the matched row scopes the dataset query below.
                var localWorkspace = localWorkspaces.FirstOrDefault(x => string.Equals(x.Name, contextWorkspace.Name, StringComparison.InvariantCultureIgnoreCase));

                // Remove Datasets this item is no longer preset in the context
                var localDatasets = await this.db.GetDatasetsAsync(this.ActiveUserId, this.FilterByActiveUser, localWorkspace.Id.ToGuid());
                // Same name test one level down. Stored datasets of this workspace that are absent
                // from the context workspace go through RemoveDatasetAsync, which also walks their
                // collections and imagery types.
                var datasetsToRemove = localDatasets.Where(x => !contextWorkspace.Datasets.Any(y => string.Equals(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase)));
                foreach (var dataset in datasetsToRemove)
                {
                    await RemoveDatasetAsync(dataset);
                }

                // Datasets exist compare the child nodes
                foreach (var contextDataset in contextWorkspace.Datasets)
                {
                    var localDataset = localDatasets.FirstOrDefault(x => string.Equals(x.Name, contextDataset.Name, StringComparison.InvariantCultureIgnoreCase));

                    // Remove ImageryTypes this item is no longer preset in the context
                    var localImageryTypes = await this.db.GetImageryTypesAsync(this.ActiveUserId, this.FilterByActiveUser, localDataset.Id.ToGuid());
                    var imageryTypesToRemove = localImageryTypes.Where(x => !contextDataset.ImageryTypes.Any(y => string.Equals(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase)));
                    foreach (var imageryTypeToRemove in imageryTypesToRemove)
                    {
                        await RemoveImageryTypeAsync(imageryTypeToRemove);
                    }

                    // ImageryTypes exist compare their child nodes
                    foreach (var contextImageryType in contextDataset.ImageryTypes)
                    {
                        var localImageryType = localImageryTypes.FirstOrDefault(x => string.Equals(x.Name, contextImageryType.Name, StringComparison.InvariantCultureIgnoreCase));

                        // Remove ImageTypes this item is no longer preset in the context
                        var localImageTypes = await this.db.GetImageTypesAsync(this.ActiveUserId, this.FilterByActiveUser, localImageryType.Id.ToGuid());
                        // Image types that leave the context are judged one by one; nothing below
                        // them is walked.
                        var imageTypesToRemove = localImageTypes.Where(x => !contextImageryType.ImageTypes.Any(y => string.Equals(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase)));
                        foreach (var imageTypeToRemove in imageTypesToRemove)
                        {
                            RemoveImageType(imageTypeToRemove);
                        }
                    }
                }
            }

            // remove all the expired Ids
            foreach (var key in imageTypesToDelete)
            {
                // Deletes run from the deepest level up: image types, imagery types, collections,
                // datasets, then workspaces, so each queued child is removed before its queued
                // parent. The lists are not de-duplicated, so a key queued twice is passed to
                // DeleteItem twice.
                await this.db.DeleteItem<LocalImageType>(this.ActiveUserId, this.FilterByActiveUser, key);
            }
            foreach (var key in imageryTypesToDelete)
            {
                await this.db.DeleteItem<LocalImageryType>(this.ActiveUserId, this.FilterByActiveUser, key);
            }

            foreach (var key in collectionsToDelete)
            {
                await this.db.DeleteItem<LocalCollection>(this.ActiveUserId, this.FilterByActiveUser, key);
            }

            foreach (var key in datasetsToDelete)
            {
                await this.db.DeleteItem<LocalDataset>(this.ActiveUserId, this.FilterByActiveUser, key);
            }

            foreach (var key in workspacesToDelete)
            {
                await this.db.DeleteItem<LocalWorkspace>(this.ActiveUserId, this.FilterByActiveUser, key);
            }

            // These local functions share allImages and the five key lists with the enclosing
            // method; they only read from the store and queue keys, and never delete. This one
            // queues the workspace when no image has its WorkspaceId, then walks its datasets
            // whatever that result was.
            Task RemoveWorkspaceAsync (LocalWorkspace workspace)
            {
                if(!allImages.Any(x=>x.WorkspaceId == workspace.Id.ToGuid()))
                {
                    workspacesToDelete.Add(workspace.Id.ToGuid());
                }

                // Returns the child walk's task without awaiting it here; the caller's await
                // covers it.
                return RemoveWorkspaceDatasetsAsync();

                // 1) Find the child Datasets that belong to this Workspace
                // 2) Remove each of those Datasets
                async Task RemoveWorkspaceDatasetsAsync()
                {
                    var datasetIdsForWorkspace = await this.db.GetDatasetsAsync(this.ActiveUserId, this.FilterByActiveUser, workspace.Id.ToGuid());
                    foreach(var dataset in datasetIdsForWorkspace)
                    {
                        await RemoveDatasetAsync(dataset);
                    }
                }
            }

            // Queues the dataset when no image has its DatasetId. Its collections are walked
            // before its imagery types, both read fresh from the store by the dataset's id.
            async Task RemoveDatasetAsync (LocalDataset dataset)
            {
                if (!allImages.Any(x => x.DatasetId == dataset.Id.ToGuid()))
                {
                    datasetsToDelete.Add(dataset.Id.ToGuid());
                }

                await RemoveDatasetCollectionsAsync();
                await RemoveDatasetImageryTypesAsync();

                // 1) Find the child Collections that belong to this Dataset
                // 2) Remove each of those Collections
                async Task RemoveDatasetCollectionsAsync()
                {
                    var collections = await this.db.GetCollectionsAsync(this.ActiveUserId, this.FilterByActiveUser, dataset.Id.ToGuid());
                    foreach(var collection in collections)
                    {
                        RemoveCollection(collection);
                    }
                }

                // 1) Find the child ImageryTypes that belong to this Dataset
                // 2) Remove each of those ImageryTypes
                async Task RemoveDatasetImageryTypesAsync()
                {
                    var imageryTypes = await this.db.GetImageryTypesAsync(this.ActiveUserId, this.FilterByActiveUser, dataset.Id.ToGuid());

                    foreach (var imageryType in imageryTypes)
                    {
                        await RemoveImageryTypeAsync(imageryType);
                    }
                }
            }

            // Synchronous because it only tests the preloaded images. For example, a collection
            // whose key matches no image's CollectionId is queued.
            void RemoveCollection (LocalCollection collection)
            {
                if (!allImages.Any(x => x.CollectionId == collection.Id.ToGuid()))
                {
                    collectionsToDelete.Add(collection.Id.ToGuid());
                }
            }

            // Called both from the context comparison and from RemoveDatasetAsync, so one imagery
            // type can be visited, and queued, twice in a run. Its image types are walked even
            // when the imagery type itself is kept.
            async Task RemoveImageryTypeAsync(LocalImageryType imageryType)
            { 
                // Remove the ImageryType when no image uses it
                if (!allImages.Any(x => x.ImageryTypeId == imageryType.Id.ToGuid()))
                {
                    imageryTypesToDelete.Add(imageryType.Id.ToGuid());
                }

                // 1) Find the child ImageTypes that belong to this ImageryType
                // 2) Remove each of those ImageTypes
                var imageTypes = await this.db.GetImageTypesAsync(this.ActiveUserId, this.FilterByActiveUser, imageryType.Id.ToGuid());

                foreach (var imageType in imageTypes)
                {
                    RemoveImageType(imageType);
                }
            }

            // Leaf of the walk: queues the image type's key when no image has that ImageTypeId;
            // nothing below it is visited.
            void RemoveImageType (LocalImageType imageType)
            {
                // Remove the ImageType when no image uses it
                if (!allImages.Any(x => x.ImageTypeId == imageType.Id.ToGuid()))
                {
                    imageTypesToDelete.Add(imageType.Id.ToGuid());
                }
            }
        }

        /// <summary>
        /// Matches the source workspace to a stored one by case-insensitive name. A new row gets a
        /// fresh key from Guid.NewGuid().ToKey(). An existing row is saved only when Readonly
        /// differs, so an unchanged workspace causes no write.
        /// </summary>
        private async Task SyncWorkspace(IWorkspace srcWorkspace)
        {
            // Reloaded on every call, so a workspace inserted for an earlier entry of the same
            // context is found rather than duplicated. Two context workspaces whose names differ
            // only in case therefore share one row.
            var workspaces = await this.db.GetWorkspacesAsync(this.ActiveUserId, this.FilterByActiveUser);
            LocalWorkspace destWorkspace = workspaces.FirstOrDefault(w => string.Equals(w.Name, srcWorkspace.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destWorkspace == null)
            {
                destWorkspace = new LocalWorkspace()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = srcWorkspace.Name,
                    Readonly = srcWorkspace.Readonly
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destWorkspace);
            }
            else
            {
                if (destWorkspace.Readonly != srcWorkspace.Readonly)
                {
                    destWorkspace.Readonly = srcWorkspace.Readonly;
                    await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destWorkspace);
                }
            }

            // destWorkspace is the stored row, so new datasets take its key as WorkspaceId.
            foreach (var srcDataset in srcWorkspace.Datasets)
            {
                await this.SyncDataset(destWorkspace, srcDataset);
            }
        }

        /// <summary>
        /// Insert-only: an existing dataset with the same name is reused as it is, and nothing from
        /// the source is copied onto it.
        /// </summary>
        private async Task SyncDataset(
            LocalWorkspace destWorkspace, 
            IDataset srcDataset)
        {
            // Reads are scoped to the parent's id, so equal dataset names under different
            // workspaces are separate rows.
            var datasets = await this.db.GetDatasetsAsync(this.ActiveUserId, this.FilterByActiveUser, destWorkspace.Id.ToGuid());
            LocalDataset destDataset = datasets.FirstOrDefault(d => string.Equals(d.Name, srcDataset.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destDataset == null)
            {
                destDataset = new LocalDataset()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = srcDataset.Name,
                    WorkspaceId = destWorkspace.Id
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destDataset);
            }

            foreach (var srcImageryType in srcDataset.ImageryTypes)
            {
                await this.SyncImageryType(destDataset, srcImageryType);
            }
        }

        /// <summary>
        /// Upserts the imagery type under the dataset, then syncs its image types and attribute
        /// definitions against the stored row.
        /// </summary>
        private async Task SyncImageryType(
            LocalDataset destDataset,
            IImageryType srcImageryType)
        {
            var imageryTypes = await this.db.GetImageryTypesAsync(this.ActiveUserId, this.FilterByActiveUser, destDataset.Id.ToGuid());
            LocalImageryType destImageryType = imageryTypes.FirstOrDefault(it => string.Equals(it.Name, srcImageryType.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destImageryType == null)
            {
                // Enum values are stored as their lowercased names, the same form the update
                // branch writes.
                destImageryType = new LocalImageryType()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = srcImageryType.Name,
                    ContentType = srcImageryType.ContentType.ToString().ToLowerInvariant(),
                    GeometryType = srcImageryType.GeometryType.ToString().ToLowerInvariant(),
                    DatasetId = destDataset.Id
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destImageryType);
            }
            else
            {
                var updateNeeded = false;
                var contentType = srcImageryType.ContentType.ToString().ToLowerInvariant();
                var geometryType = srcImageryType.GeometryType.ToString().ToLowerInvariant();
                // Compared case-insensitively, so a stored value that differs from the source only
                // by letter case is not rewritten. One save covers both fields when either
                // changed.
                if (!string.Equals(destImageryType.ContentType, contentType, StringComparison.InvariantCultureIgnoreCase))
                {
                    destImageryType.ContentType = contentType;
                    updateNeeded = true;
                }

                if (!string.Equals(destImageryType.GeometryType, geometryType, StringComparison.InvariantCultureIgnoreCase))
                {
                    destImageryType.GeometryType = geometryType;
                    updateNeeded = true;
                }

                if (updateNeeded)
                {
                    await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destImageryType);
                }
            }

            // The returned row is not used here; the call matters for the insert it may perform.
            foreach (var srcImageType in srcImageryType.ImageTypes)
            {
                var imageType = await this.SyncImageType(destImageryType, srcImageType);
            }

            // Loaded once for the whole loop and not refreshed. If the source lists two
            // definitions whose names match case-insensitively and no stored one exists, each is
            // inserted as its own row.
            var localAttributeDefinitions = await this.db.GetAttributeDefinitionsAsync(this.ActiveUserId, this.FilterByActiveUser, destImageryType.Id.ToGuid());
            foreach (var srcAttributeDefinition in srcImageryType.AttributeDefinitions)
            {
                var attributeDefinition = await this.SyncAttributeDefinition(destImageryType, srcAttributeDefinition, localAttributeDefinitions);
            }
        }

        /// <summary>
        /// Insert-only counterpart for image types: an existing match is returned unchanged, and a
        /// new one gets a fresh key and this imagery type's id.
        /// </summary>
        private async Task<LocalImageType> SyncImageType(LocalImageryType destImageryType, IImageType srcImageType)
        {
            var imageTypes = await this.db.GetImageTypesAsync(this.ActiveUserId, this.FilterByActiveUser, destImageryType.Id.ToGuid());
            LocalImageType destImageType = imageTypes.FirstOrDefault(it => string.Equals(it.Name, srcImageType.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destImageType == null)
            {
                destImageType = new LocalImageType()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = srcImageType.Name,
                    ImageryTypeId = destImageryType.Id
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destImageType);
            }

            return destImageType;
        }

        /// <summary>
        /// Looks the definition up in the list the caller preloaded rather than in the store. A new
        /// definition is saved before its attribute types, so they can carry its key.
        /// </summary>
        private async Task<LocalAttributeDefinition> SyncAttributeDefinition(LocalImageryType destImageryType, Shared.IO.Classes.AttributeDefinition srcAttributeDefinition, IEnumerable<LocalAttributeDefinition> localDefinitions)
        {
            LocalAttributeDefinition destAttributeDefinition = localDefinitions.FirstOrDefault(it => string.Equals(it.Name, srcAttributeDefinition.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destAttributeDefinition == null)
            {
                destAttributeDefinition = new LocalAttributeDefinition()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = srcAttributeDefinition.Name,
                    ImageryTypeId = destImageryType.Id
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destAttributeDefinition);
            }

            foreach (var srcAttributeType in srcAttributeDefinition.AttributeTypes)
            {
                // Fetched again for each attribute type, unlike the definitions list, so a type
                // inserted earlier in this loop is matched by a later duplicate name.
                var localTypes = await this.db.GetAttributeTypesAsync(this.ActiveUserId, this.FilterByActiveUser, destAttributeDefinition.Id.ToGuid());
                var attributeType = await this.SyncAttributeType(destAttributeDefinition, srcAttributeType, localTypes);
            }

            return destAttributeDefinition;
        }

        /// <summary>
        /// Insert-only: an existing attribute type keeps its stored DataType even if the source's
        /// differs. New ones store DataType through ToString without lowercasing, unlike the
        /// imagery type enums.
        /// </summary>
        private async Task<LocalAttributeType> SyncAttributeType(LocalAttributeDefinition destAttributeDefinition, AttributeType srcAttributeType, IEnumerable<LocalAttributeType> localAttributeTypes)
        {
            LocalAttributeType destAttributeType = localAttributeTypes.FirstOrDefault(it => string.Equals(it.Name, srcAttributeType.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destAttributeType == null)
            {
                destAttributeType = new LocalAttributeType()
                {
                    Id = Guid.NewGuid().ToKey(),
                    AttributeDefinitionId = destAttributeDefinition.Id,
                    Name = srcAttributeType.Name,
                    DataType = srcAttributeType.DataType.ToString()
                };

                await this.db.SaveOrUpdateItemAsync(this.ActiveUserId, destAttributeType);
            }

            return destAttributeType;
        }
    }
}
