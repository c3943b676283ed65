/*
 * Wraps one sqlite-net async connection to a local store file and offers typed reads, writes and
 * deletes for workspaces, datasets, imagery and image types, collections, imageries, images,
 * features, attribute definitions and survey stations. The constructor runs the registered
 * migrations before it opens the connection, so queries run against a file the migrations have
 * already processed. Most methods take a user id and a filterByActiveUser flag. When the flag is
 * true, rows are limited to that user; when false, the user id is ignored and rows of all users
 * match. Simple lookups use sqlite-net LINQ expressions, while joined or optional-filter queries
 * are assembled with QueryBuilder and run as raw SQL. Every get-or-create and save path ends in
 * SaveOrUpdateItemAsync, which stamps the user id and assigns a missing key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Classes.Extensions;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.DB.Migrations;
using Pribevel.Store.DB.Models;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using SQLite;

namespace Pribevel.Store.DB
{
    /// <summary>
    /// All members other than the constructor and ResetPool are internal, so they are reached from
    /// other classes in the same assembly. Every one of them goes through the single connection
    /// held in database.
    /// </summary>
    internal class SQLiteStoreDatabase
    {
        /// <summary>
        /// Opened once in the constructor and shared by every LINQ query, transaction and raw SQL
        /// statement below; CloseAsync releases it.
        /// </summary>
        private readonly SQLiteAsyncConnection database;

        /// <summary>
        /// dbPath names both the file the migration manager works on and the file the connection
        /// then opens; "Migrations" is passed to DbMigrationManager alongside it.
        /// </summary>
        public SQLiteStoreDatabase(string dbPath)
        {
            try
            {
                // The four migrations are registered and then ApplyMigrations is called once per
                // construction, so creating this object is also what brings an older store file up
                // to date.
                DbMigrationManager migrationManager = new DbMigrationManager(dbPath, "Migrations");

                migrationManager.AddMigration(new InitialMigration());
                migrationManager.AddMigration(new Migration02ImageFields());
                migrationManager.AddMigration(new Migration03SurveyStations());
                migrationManager.AddMigration(new Migration04FeatureTypes());
                migrationManager.ApplyMigrations();

                // FileInfo.Directory is the parent folder of dbPath; it is created when absent so
                // the connection can open or create the file inside it.
                FileInfo file = new FileInfo(dbPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime
                // columns are written as tick counts; dates already stored in one form would not
                // read back the same under the other setting.
                database = new SQLiteAsyncConnection(dbPath, true);
            }
            catch (Exception exception)
            {
                // A failure in migration, folder creation or opening is logged only when a
                // telemetry logger instance exists. The bare throw then rethrows the same
                // exception with its stack trace, so the caller never receives a half-built
                // instance.
                TelemetryLogger.Instance?.LogException(exception);
                throw;
            }
        }

        #region INITIALIZATION

        /// <summary>
        /// Returns every row of T, or only rows whose UserId equals the key form of userId when
        /// filterByActiveUser is true. The predicate is an expression that sqlite-net turns into
        /// SQL, so filtering happens in the database and not in memory.
        /// </summary>
        internal Task<List<T>> GetAllAsync<T>(Guid userId, bool filterByActiveUser) where T : class, IIdentifyable, IModel, new()
        {
            // The user id is converted once, outside the lambda, so the expression compares the
            // UserId column against a captured string value.
            string userIdAsString = userId.ToKey();

            return database.Table<T>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Looks up one row by the key form of id. Returns null when no row has that Id, or when
        /// the row belongs to another user while filtering is on.
        /// </summary>
        internal Task<T> GetItemAsync<T>(Guid userId, bool filterByActiveUser, Guid id) where T : class, IIdentifyable, IModel, new()
        {
            string userIdAsString = userId.ToKey();
            string idAsString = id.ToKey();

            return database.Table<T>()
                .Where(i => (i.Id == idAsString)
                            && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The filter is an expression, so SQLite-net turns it into SQL. Only the first match is
        /// returned, even though the name is plural.
        /// </summary>
        internal Task<T> GetItemsAsync<T>(Guid userId, bool filterByActiveUser, Expression<Func<T, bool>> filter) where T : class, IIdentifyable, IModel, new()
        {
            string userIdAsString = userId.ToKey();

            // The two Where calls are combined with AND, so both the caller's filter and the user
            // filter have to hold for a row to come back.
            return database.Table<T>()
                .Where(filter)
                .Where(i => !filterByActiveUser || i.UserId == userIdAsString)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Writes item by trying an update first and falling back to an insert, and returns the
        /// affected row count. The item is changed in place: UserId is always overwritten with
        /// userId and a blank Id is replaced with a new key, so callers can read both back after
        /// the await.
        /// </summary>
        internal async Task<int> SaveOrUpdateItemAsync<T>(Guid userId, T item, bool updateOnly = false) where T : class, IIdentifyable, IModel, new()
        {
            try
            {
                item.UserId = userId.ToKey();
                // Whitespace-only ids count as missing too. Example: a new entity with a null Id
                // gets a fresh Guid key, the update finds no row and returns 0, and the insert
                // then returns 1.
                if (string.IsNullOrWhiteSpace(item.Id))
                {
                    item.Id = Guid.NewGuid().ToKey();
                }

                // UpdateAsync matches on the mapped primary key; a result of 0 means no stored row
                // had that key yet.
                int result = await database.UpdateAsync(item);
                // With updateOnly true a missing row is not inserted, and the method returns 0 so
                // callers can tell that nothing was written.
                if (result == 0 && !updateOnly)
                {
                    result = await database.InsertAsync(item);
                }

                return result;
            }
            catch (Exception exception)
            {
                // Logged like the constructor's failures, then rethrown unchanged, so an update or
                // insert error still reaches the caller.
                TelemetryLogger.Instance?.LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// Deletes at most one row: the first that matches the id and the user filter. A missing
        /// row is not an error. The lookup and the delete share one transaction, so an exception
        /// leaves neither step applied.
        /// </summary>
        internal Task DeleteItem<T>(Guid userId, bool filterByActiveUser, Guid id) where T : class, IIdentifyable, IModel, new()
        {
            string userIdAsString = userId.ToKey();
            string idAsString = id.ToKey();

            // trans is the synchronous connection for the transaction, which is why the body uses
            // FirstOrDefault and Delete rather than their async forms.
            return database.RunInTransactionAsync(trans =>
            {
                T item = trans.Table<T>()
                    .Where(i => (i.Id == idAsString)
                                && (!filterByActiveUser || i.UserId == userIdAsString))
                    .FirstOrDefault();

                if (item != null)
                {
                    trans.Delete(item);
                }
            });
        }

        /// <summary>
        /// ids is enumerated inside the transaction, so a lazily built sequence is evaluated there.
        /// Each id is looked up and deleted in turn; unknown or repeated ids are skipped because
        /// their lookup returns null. An exception on any id rolls back the deletions already made
        /// in this call.
        /// </summary>
        internal Task DeleteItems<T>(Guid userId, bool filterByActiveUser, IEnumerable<Guid> ids) where T : class, IIdentifyable, IModel, new()
        {
            string userIdAsString = userId.ToKey();

            return database.RunInTransactionAsync(trans =>
            {
                foreach (Guid id in ids)
                {
                    string idAsString = id.ToKey();
                    T item = trans.Table<T>()
                        .Where(i => (i.Id == idAsString)
                                    && (!filterByActiveUser || i.UserId == userIdAsString))
                        .FirstOrDefault();

                    if (item != null)
                    {
                        trans.Delete(item);
                    }
                }
            });
        }

        /// <summary>
        /// With filterByActiveUser false this empties the whole table of T for every user. The
        /// matching rows are loaded into a list first and then deleted one by one inside the
        /// transaction.
        /// </summary>
        internal Task DeleteAllAsync<T>(Guid userId, bool filterByActiveUser) where T : class, IIdentifyable, IModel, new()
        {
            string userIdAsString = userId.ToKey();

            return database.RunInTransactionAsync(trans =>
            {
                List<T> items = trans.Table<T>()
                    .Where(i => (!filterByActiveUser || i.UserId == userIdAsString))
                    .ToList();

                foreach (T item in items)
                {
                    trans.Delete(item);
                }
            });
        }

        /// <summary>
        /// Same filter shape as GetAllAsync, typed to LocalWorkspace.
        /// </summary>
        internal async Task<List<LocalWorkspace>> GetWorkspacesAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToKey();

            return await database.Table<LocalWorkspace>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when the id is unknown or, with filtering on, owned by another user.
        /// </summary>
        internal async Task<LocalWorkspace> GetWorkspaceByIdAsync(Guid userId, bool filterByActiveUser, Guid id)
        {
            string userIdAsString = userId.ToKey();
            string idAsString = id.ToKey();

            return await database.Table<LocalWorkspace>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString)
                            && i.Id == idAsString)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Finds a workspace by exact name, within the user's rows when filtering is on, and
        /// creates one when none exists. With filtering off, a workspace of the same name owned by
        /// another user is returned as it is.
        /// </summary>
        internal async Task<LocalWorkspace> GetOrCreateWorkspaceAsync(Guid userId, bool filterByActiveUser, string name)
        {
            string userIdAsString = userId.ToKey();

            LocalWorkspace workspace = await database.Table<LocalWorkspace>()
                .Where(x => (!filterByActiveUser || x.UserId == userIdAsString)
                            && x.Name == name)
                .FirstOrDefaultAsync();

            if (workspace == null)
            {
                // A new workspace gets its key here and starts writable. UserId is filled in by
                // SaveOrUpdateItemAsync, so the object returned already has it set.
                workspace = new LocalWorkspace
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    Readonly = false
                };

                await SaveOrUpdateItemAsync(userId, workspace);
            }

            return workspace;
        }

        /// <summary>
        /// All datasets, or only the user's when filtering is on.
        /// </summary>
        internal async Task<List<LocalDataset>> GetAllDatasetsAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToKey();

            return await database.Table<LocalDataset>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Datasets are tied to a workspace through WorkspaceId, and rows match only when that
        /// column holds exactly the string workspaceId.ToKey produces; the local projectIdAsString
        /// holds that workspace key.
        /// </summary>
        internal async Task<List<LocalDataset>> GetDatasetsAsync(Guid userId, bool filterByActiveUser, Guid workspaceId)
        {
            string userIdAsString = userId.ToKey();
            string projectIdAsString = workspaceId.ToKey();

            return await database.Table<LocalDataset>()
                .Where(i => i.WorkspaceId == projectIdAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// The dataset id is turned into text with Guid.ToString while the user id uses ToKey; a
        /// row matches only when its stored Id equals that ToString text exactly.
        /// </summary>
        internal async Task<LocalDataset> GetDatasetByIdAsync(Guid userId, bool filterByActiveUser, Guid datasetId)
        {
            string userIdAsString = userId.ToKey();
            string datasetIdAsString = datasetId.ToString();

            return await database.Table<LocalDataset>()
                .Where(i => (i.Id == datasetIdAsString)
                            && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// A dataset is identified by name within one workspace, so the same name under another
        /// workspace is a separate row. A miss creates one with a new key under workspaceId.
        /// </summary>
        internal async Task<LocalDataset> GetOrCreateDatasetAsync(Guid userId, bool filterByActiveUser, Guid workspaceId, string name)
        {
            string userIdAsString = userId.ToKey();
            string workspaceIdAsString = workspaceId.ToKey();

            LocalDataset dataSet = await database.Table<LocalDataset>()
                .Where(x => (!filterByActiveUser || x.UserId == userIdAsString)
                            && x.WorkspaceId == workspaceIdAsString
                            && x.Name == name)
                .FirstOrDefaultAsync();

            if (dataSet == null)
            {
                dataSet = new LocalDataset
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    WorkspaceId = workspaceIdAsString
                };

                await SaveOrUpdateItemAsync(userId, dataSet);
            }

            return dataSet;
        }

        /// <summary>
        /// Imagery type reads format ids with Guid.ToString, and rows match only where the stored
        /// text equals that form.
        /// </summary>
        internal async Task<List<LocalImageryType>> GetAllImageryTypesAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToString();
            return await database.Table<LocalImageryType>()
                .Where(i => !filterByActiveUser || i.UserId == userIdAsString)
                .ToListAsync();
        }

        /// <summary>
        /// Imagery types of one dataset, matched on DatasetId.
        /// </summary>
        internal async Task<List<LocalImageryType>> GetImageryTypesAsync(Guid userId, bool filterByActiveUser, Guid datasetId)
        {
            string userIdAsString = userId.ToString();
            string datasetIdAsString = datasetId.ToString();

            return await database.Table<LocalImageryType>()
                .Where(i => i.DatasetId == datasetIdAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when the id is unknown or hidden by the user filter; IsPointGeometryAsync
        /// relies on that null.
        /// </summary>
        internal async Task<LocalImageryType> GetImageryTypeByIdAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId)
        {
            string userIdAsString = userId.ToString();
            string imageryTypeIdAsString = imageryTypeId.ToString();

            return await database.Table<LocalImageryType>()
                .Where(i => (i.Id == imageryTypeIdAsString) && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Looks up by dataset and name only. geometryType and contentType are used only when a new
        /// row is made, so an existing type with a different geometry or content is returned
        /// unchanged. Both enums are stored as their member names.
        /// </summary>
        internal async Task<LocalImageryType> GetOrCreateImageryTypeAsync(Guid userId, bool filterByActiveUser, Guid dataSetId, string name, ImageryType.GeometryTypes geometryType, ImageryType.ContentTypes contentType)
        {
            string geometryTypeAsString = geometryType.ToString();
            string contentTypeAsString = contentType.ToString();

            string userIdAsString = userId.ToKey();
            string dataSetIdAsString = dataSetId.ToKey();

            LocalImageryType imageryType = await database.Table<LocalImageryType>()
                .Where(x => (!filterByActiveUser || x.UserId == userIdAsString)
                            && x.DatasetId == dataSetIdAsString
                            && x.Name == name)
                .FirstOrDefaultAsync();

            if (imageryType == null)
            {
                imageryType = new LocalImageryType
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    GeometryType = geometryTypeAsString,
                    ContentType = contentTypeAsString,
                    DatasetId = dataSetIdAsString
                };

                await SaveOrUpdateItemAsync(userId, imageryType);
            }

            return imageryType;
        }

        /// <summary>
        /// All image types, or only the user's when filtering is on.
        /// </summary>
        internal async Task<List<LocalImageType>> GetAllImageTypesAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToString();
            return await database.Table<LocalImageType>().Where(i => !filterByActiveUser || i.UserId == userIdAsString)
                .ToListAsync();
        }

        /// <summary>
        /// Image types belong to an imagery type through ImageryTypeId.
        /// </summary>
        internal async Task<List<LocalImageType>> GetImageTypesAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId)
        {
            string userIdAsString = userId.ToString();
            string imageryTypeIdAsString = imageryTypeId.ToString();

            return await database.Table<LocalImageType>()
                .Where(i => (i.ImageryTypeId == imageryTypeIdAsString) &&
                            (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        internal async Task<LocalImageType> GetImageTypeByIdAsync(Guid userId, bool filterByActiveUser, Guid imageTypeId)
        {
            string userIdAsString = userId.ToString();
            string imageTypeIdAsString = imageTypeId.ToString();

            return await database.Table<LocalImageType>()
                .Where(i => i.Id == imageTypeIdAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// An image type is identified by name within one imagery type; a miss creates one with a
        /// new key under that imagery type.
        /// </summary>
        internal async Task<LocalImageType> GetOrCreateImageTypeAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId, string name)
        {
            string userIdAsString = userId.ToString();
            string imageryTypeIdAsString = imageryTypeId.ToString();

            LocalImageType result = await database.Table<LocalImageType>()
                .Where(x => x.ImageryTypeId == imageryTypeIdAsString &&
                            x.Name == name && (!filterByActiveUser || x.UserId == userIdAsString))
                .FirstOrDefaultAsync();

            if (result == null)
            {
                result = new LocalImageType
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    ImageryTypeId = imageryTypeIdAsString
                };

                await SaveOrUpdateItemAsync(userId, result);
            }

            return result;
        }

        /// <summary>
        /// All collections, or only the user's when filtering is on.
        /// </summary>
        internal async Task<List<LocalCollection>> GetAllCollectionsAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToString();
            return await database.Table<LocalCollection>().Where(i => !filterByActiveUser || i.UserId == userIdAsString)
                .ToListAsync();
        }

        internal async Task<List<LocalCollection>> GetCollectionsAsync(Guid userId, bool filterByActiveUser, Guid datasetId)
        {
            string userIdAsString = userId.ToString();
            string datasetIdAsString = datasetId.ToString();

            return await database.Table<LocalCollection>()
                .Where(i => (i.DatasetId == datasetIdAsString) &&
                            (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Matches a collection by dataset and exact name. Both the dataset and user ids are
        /// compared in their Guid.ToString form.
        /// </summary>
        internal async Task<LocalCollection> GetCollectionByNameAsync(Guid userId, bool filterByActiveUser, Guid datasetId, string name)
        {
            string userIdAsString = userId.ToString();
            string datasetIdAsString = datasetId.ToString();

            return await database.Table<LocalCollection>()
                .Where(i => (i.DatasetId == datasetIdAsString) &&
                            (!filterByActiveUser || i.UserId == userIdAsString) &&
                            i.Name == name)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Reuses GetCollectionByNameAsync for the lookup, so its user and dataset rules apply. A
        /// new collection gets empty attribute and label JSON, status Pending and no error; its Id
        /// is assigned by SaveOrUpdateItemAsync because none is set here.
        /// </summary>
        internal async Task<LocalCollection> GetOrCreateCollectionAsync(Guid userId, bool filterByActiveUser, Guid datasetId, string name)
        {
            LocalCollection result = await GetCollectionByNameAsync(userId, filterByActiveUser, datasetId, name);

            if (result == null)
            {
                result = new LocalCollection
                {
                    DatasetId = datasetId.ToKey(),
                    Name = name,
                    AttributeValues = new LocalAttributeDefinition().ToJson(),
                    LabelValues = new LocalLabels().ToJson(),
                    UploadStatus = ImageUploadingStatus.Pending.ToString(),
                    UploadError = ImageUploadingError.None.ToString()
                };

                await SaveOrUpdateItemAsync(userId, result);
            }

            return result;
        }

        /// <summary>
        /// Unlike GetOrCreateCollectionAsync, an existing name yields null instead of the stored
        /// row, so callers read null as "already exists". Null attributes or labels are stored as
        /// the JSON of empty instances, and the status defaults to Pending.
        /// </summary>
        internal async Task<LocalCollection> CreateCollectionAsync(Guid userId, bool filterByActiveUser, Guid datasetId, string name, LocalAttributes attributes, LocalLabels labels, ImageUploadingStatus status = ImageUploadingStatus.Pending)
        {
            LocalCollection result = await GetCollectionByNameAsync(userId, filterByActiveUser, datasetId, name);

            if (result != null)
            {
                return null;
            }

            result = new LocalCollection
            {
                DatasetId = datasetId.ToKey(),
                Name = name,
                AttributeValues = (attributes ?? new LocalAttributes()).ToJson(),
                LabelValues = (labels ?? new LocalLabels()).ToJson(),
                UploadStatus = status.ToString(),
                UploadError = ImageUploadingError.None.ToString()
            };

            await SaveOrUpdateItemAsync(userId, result);

            return result;
        }

        /// <summary>
        /// All imageries, or only the user's when filtering is on.
        /// </summary>
        internal async Task<List<LocalImagery>> GetAllImageriesAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToString();
            return await database.Table<LocalImagery>().Where(i => !filterByActiveUser || i.UserId == userIdAsString)
                .ToListAsync();
        }

        /// <summary>
        /// Resolves the target into an ImageryQueryModel, passing this instance so Build can read
        /// other rows, then builds a SELECT over LocalImagery with one equality test per field the
        /// model asks to check. Ids that IsEmpty reports as empty are left out, so an empty
        /// collection id widens the match to every collection.
        /// </summary>
        internal async Task<List<LocalImagery>> GetImageriesByTargetAsync(Guid userId, bool filterByActiveUser, ImageryTarget targ)
        {
            ImageryQueryModel imageryParams = await ImageryQueryModel.Build(this, userId, filterByActiveUser, targ);

            QueryBuilder builder = new QueryBuilder();

            builder.Append("SELECT I.* FROM LocalImagery AS I");
            builder.AddAndEqualsQuery(() => !imageryParams.WorkspaceId.IsEmpty(), "I.WorkspaceId", imageryParams.WorkspaceId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.DatasetId.IsEmpty(), "I.DatasetId", imageryParams.DatasetId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.CollectionId.IsEmpty(), "I.CollectionId", imageryParams.CollectionId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.ImageryTypeId.IsEmpty(), "I.ImageryTypeId", imageryParams.ImageryTypeId.ToKey());
            // Name, depths and coordinates are tested only when the model's Check flags are set,
            // so a target that leaves a flag unset matches imageries with any value in that
            // column.
            builder.AddAndEqualsQuery(() => imageryParams.CheckImageryName, "I.ImageryName", imageryParams.ImageryName);
            builder.AddAndEqualsQuery(() => imageryParams.CheckStartDepth, "I.StartDepth", imageryParams.StartDepth);
            builder.AddAndEqualsQuery(() => imageryParams.CheckEndDepth, "I.EndDepth", imageryParams.EndDepth);
            builder.AddAndEqualsQuery(() => imageryParams.CheckX, "I.X", imageryParams.X);
            builder.AddAndEqualsQuery(() => imageryParams.CheckY, "I.Y", imageryParams.Y);
            builder.AddAndEqualsQuery(() => imageryParams.CheckZ, "I.Z", imageryParams.Z);
            builder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            // The values gathered by the builder are passed to QueryAsync as its argument list.
            // The columns selected by I.* are mapped back onto LocalImagery by name.
            return await database.QueryAsync<LocalImagery>(builder.GetQueryString(), builder.GetQueryParameters());
        }

        /// <summary>
        /// Decides whether imageryId may be moved to target without colliding with another imagery.
        /// An unchanged target is allowed, and a point-geometry target with a blank name is
        /// refused; otherwise any other imagery already at the target refuses it. Example: moving
        /// imagery A onto a target where B sits finds B's id, so false; a match on A's own id alone
        /// gives true. When imageryId is not found, matches are not checked and the result is true.
        /// </summary>
        internal async Task<bool> CanUpdateLocalImageryWithTargetAsync(Guid userId, bool filterByActiveUser, Guid imageryId, ImageryTarget target)
        {
            //Gets imagery to be updated
            LocalImagery originalImagery = await GetItemAsync<LocalImagery>(userId, filterByActiveUser, imageryId);
            //The original target of the Imagery being updated
            ImageryTarget originalTarget = originalImagery?.BuildImageryTarget(null);

            // originalTarget is null when the imagery was not found, which skips the
            // unchanged-target shortcut.
            if (originalTarget != null && !HasTargetChanged(originalTarget, target))
            {
                return true;
            }

            if (await IsPointWithNoNameAsync(userId, filterByActiveUser, target.ImageryTypeTargetId, target.ImageryName))
            {
                return false;
            }

            //Get Imageries in database that match new target ( but not id )
            List<LocalImagery> imageries = await GetImageriesByTargetAsync(userId, filterByActiveUser, target);

            //If database has no target imageries, you can update
            if (originalImagery != null && imageries.Any(t => !string.Equals(t.Id, originalImagery.Id, StringComparison.InvariantCultureIgnoreCase)))
            {
                // Ids are compared ignoring case, so the imagery's own row is recognised whatever
                // casing its stored key has.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when any of the eleven target fields differs. Only ImageryName is compared
        /// ignoring case, so "Core A" and "core a" count as equal; ids, depths and coordinates must
        /// match exactly. ImageTypeTargetId is part of the comparison even though
        /// GetImageriesByTargetAsync does not query it.
        /// </summary>
        private bool HasTargetChanged(ImageryTarget src, ImageryTarget dst)
        {
            return !(src.WorkspaceTargetId == dst.WorkspaceTargetId
                && src.DatasetTargetId == dst.DatasetTargetId
                && src.CollectionTargetId == dst.CollectionTargetId
                && src.ImageryTypeTargetId == dst.ImageryTypeTargetId
                && string.Equals(src.ImageryName, dst.ImageryName, StringComparison.InvariantCultureIgnoreCase)
                && src.StartDepth == dst.StartDepth
                && src.EndDepth == dst.EndDepth
                && src.X == dst.X
                && src.Y == dst.Y
                && src.Z == dst.Z
                && src.ImageTypeTargetId == dst.ImageTypeTargetId);
        }

        /// <summary>
        /// Returns null for a point-geometry target with no name. Otherwise it returns the first
        /// stored imagery matching the target, or a new one. The new row copies every target field,
        /// starts with empty attribute and label JSON and no imagery date, and takes uploadStatus.
        /// It gets its Id and UserId from SaveOrUpdateItemAsync.
        /// </summary>
        internal async Task<LocalImagery> GetOrCreateImageryAsync(Guid userId, bool filterByActiveUser, ImageryTarget targ,
            ImageUploadingStatus uploadStatus = ImageUploadingStatus.Pending)
        {
            if (await IsPointWithNoNameAsync(userId, filterByActiveUser, targ.ImageryTypeTargetId, targ.ImageryName))
            {
                return null;
            }

            List<LocalImagery> imageries = await GetImageriesByTargetAsync(userId, filterByActiveUser, targ);
            if (imageries.Any())
            {
                return imageries.First();
            }

            LocalImagery newImagery = new LocalImagery
            {
                WorkspaceId = targ.WorkspaceTargetId.ToString(),
                DatasetId = targ.DatasetTargetId.ToString(),
                CollectionId = targ.CollectionTargetId.ToString(),
                ImageryTypeId = targ.ImageryTypeTargetId.ToString(),
                ImageryName = targ.ImageryName,
                StartDepth = targ.StartDepth,
                EndDepth = targ.EndDepth,
                X = targ.X,
                Y = targ.Y,
                Z = targ.Z,
                AttributeValues = new LocalAttributes().ToJson(),
                LabelValues = new LocalLabels().ToJson(),
                ImageryDateUtc = null,
                UploadStatus = uploadStatus.ToString(),
                UploadError = ImageUploadingError.None.ToString()
            };

            // After this await newImagery carries its generated Id and the user key, so the
            // returned object can be used directly as a stored row.
            await SaveOrUpdateItemAsync(userId, newImagery);
            return newImagery;
        }


        /// <summary>
        /// Finds a stored imagery equal to the given one on all four ids, the name and the five
        /// depth and coordinate values. Every field is tested here, with none left optional as in
        /// GetImageriesByTargetAsync. All matches are loaded and the first is returned, or null
        /// when there are none.
        /// </summary>
        internal async Task<LocalImagery> GetImageryAsync(Guid userId, bool filterByActiveUser, LocalImagery imagery)
        {
            string workspaceId = imagery.WorkspaceId;
            string datasetId = imagery.DatasetId;
            string collectionId = imagery.CollectionId;
            string imageryTypeId = imagery.ImageryTypeId;
            string userIdAsString = userId.ToKey();

            List<LocalImagery> imageries = await database.Table<LocalImagery>()
                .Where(i => (i.WorkspaceId == workspaceId)
                            && (i.DatasetId == datasetId)
                            && (i.CollectionId == collectionId)
                            && (i.ImageryTypeId == imageryTypeId)
                            && (i.ImageryName == imagery.ImageryName)
                            && (imagery.StartDepth == i.StartDepth)
                            && (imagery.EndDepth == i.EndDepth)
                            && (imagery.X == i.X)
                            && (imagery.Y == i.Y)
                            && (imagery.Z == i.Z)
                            && (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();

            return imageries.FirstOrDefault();
        }

        /// <summary>
        /// Both ids are compared in their Guid.ToString form.
        /// </summary>
        internal async Task<LocalImagery> GetImageryByIdAsync(Guid userId, bool filterByActiveUser, Guid imageryId)
        {
            string userIdAsString = userId.ToString();
            string imageryIdAsString = imageryId.ToString();

            return await database.Table<LocalImagery>()
                .Where(i => i.Id == imageryIdAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// True only for a point-geometry imagery type paired with a null, empty or whitespace
        /// name. The database lookup runs first and the name check follows it. Example: a Point
        /// type with the name " " gives true; an unknown type id gives false whatever the name.
        /// </summary>
        internal async Task<bool> IsPointWithNoNameAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId, string imageryName)
        {
            return await IsPointGeometryAsync(userId, filterByActiveUser, imageryTypeId)
                   && string.IsNullOrWhiteSpace(imageryName);
        }

        /// <summary>
        /// Compares the stored GeometryType text with the name of the Point member, ignoring case.
        /// When the imagery type is not found, type?.GeometryType is null and string.Equals returns
        /// false, so a missing type counts as not a point.
        /// </summary>
        internal async Task<bool> IsPointGeometryAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId)
        {
            LocalImageryType type = await GetImageryTypeByIdAsync(userId, filterByActiveUser, imageryTypeId);
            return string.Equals(type?.GeometryType, ImageryType.GeometryTypes.Point.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Resets every imagery of one collection to Pending with no error and returns the number
        /// of rows changed. The status strings are written into the SQL text as enum member names,
        /// while the collection and user ids go through the builder's parameter list.
        /// </summary>
        internal async Task<int> MarkAllImageryAsPendingAsync(Guid userId, bool filterByActiveUser, Guid collectionId)
        {
            QueryBuilder queryBuilder = new QueryBuilder();

            queryBuilder.Append("UPDATE LocalImagery");
            queryBuilder.Append(" SET UploadStatus = '" + UploadingStatus.Pending.ToString() + "', UploadError = '" + UploadingError.None.ToString() + "'");
            // The predicate () => true makes the collection test unconditional, so only the user
            // test depends on filterByActiveUser.
            queryBuilder.AddAndEqualsQuery(() => true, "CollectionId", collectionId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "UserId", userId.ToKey());
            queryBuilder.Append(";");

            return await database.ExecuteAsync(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// Deletes the imagery rows of one collection, limited to the user when filtering is on.
        /// ExecuteScalarAsync runs the DELETE and its result is discarded, so the caller learns
        /// neither how many rows were removed nor whether any existed.
        /// </summary>
        internal async Task DeleteImageryByCollection(Guid userId, bool filterByActiveUser, Guid collectionId)
        {
            QueryBuilder queryBuilder = new QueryBuilder();

            queryBuilder.Append("DELETE FROM LocalImagery");
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => true, "CollectionId", collectionId.ToKey());

            await database.ExecuteScalarAsync<int>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        #endregion

        #region RECORD 5d

        /// <summary>
        /// Passes true to AddDbImageModelSelectParams and appends no FROM clause of its own, unlike
        /// GetImagesAsync, which passes false and then writes the FROM and joins itself. With
        /// filtering on, both the image row and its imagery row must belong to the user.
        /// </summary>
        internal async Task<List<DBImageModel>> GetAllImagesAsync(Guid userId, bool filterByActiveUser, StoreManager storeManager = null)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);

            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// Counts images joined to their imagery and returns true when at least one lies in the
        /// collection. The user filter applies to the image row only.
        /// </summary>
        internal async Task<bool> CollectionHasImages(Guid userId, bool filterByActiveUser, Guid collectionId)
        {
            QueryBuilder queryBuilder = new QueryBuilder();

            queryBuilder.Append("SELECT COUNT(I.Id)");
            queryBuilder.Append(" FROM LocalImage AS I JOIN LocalImagery AS IM ON I.ImageryId = IM.Id");
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => true, "IM.CollectionId", collectionId.ToKey());

            // The comparison with 0 turns the COUNT result into a yes or no answer.
            return await database.ExecuteScalarAsync<int>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters()) > 0;
        }

        /// <summary>
        /// Builds a filtered image query over a chain of inner joins: image to imagery to
        /// collection, image to image type to imagery type, and imagery to dataset to workspace.
        /// Because the joins are inner, an image whose related row is missing at any step is never
        /// returned. Each level can be filtered by id or by name; an empty query with filtering off
        /// returns every fully joined image.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImagesAsync(Guid userId, bool filterByActiveUser, ImageQueryModel query)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(false);

            queryBuilder.Append(" FROM LocalImage AS I");

            queryBuilder.Append(" INNER JOIN LocalImagery AS IM ON I.ImageryId = IM.Id");
            queryBuilder.Append(" INNER JOIN LocalCollection as CN on IM.CollectionId = CN.Id");
            queryBuilder.Append(" INNER JOIN LocalImageType as IT on I.ImageTypeId = IT.Id");
            queryBuilder.Append(" INNER JOIN LocalImageryType as IMT on IT.ImageryTypeId = IMT.Id");
            queryBuilder.Append(" INNER JOIN LocalDataset as DS on IM.DatasetId = DS.Id");
            queryBuilder.Append(" INNER JOIN LocalWorkspace as WS on DS.WorkspaceId = WS.Id");

            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            // The id takes priority over the name at each level: the name clause is added only
            // when the id is Guid.Empty. Example: WorkspaceId set and Workspace "Site 1" gives
            // only WS.Id; WorkspaceId empty and Workspace "Site 1" gives WS.Name; both empty or
            // whitespace adds nothing.
            queryBuilder.AddAndEqualsQuery(() => HasParam(query.WorkspaceId), "WS.Id", query.WorkspaceId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => !HasParam(query.WorkspaceId)
                                                 && HasParam(query.Workspace), "WS.Name", query.Workspace);

            queryBuilder.AddAndEqualsQuery(() => HasParam(query.DatasetId), "DS.Id", query.DatasetId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => !HasParam(query.DatasetId)
                                                 && HasParam(query.Dataset), "DS.Name", query.Dataset);

            queryBuilder.AddAndEqualsQuery(() => HasParam(query.CollectionId), "CN.Id", query.CollectionId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => !HasParam(query.CollectionId)
                                                 && HasParam(query.Collection), "CN.Name", query.Collection);

            queryBuilder.AddAndEqualsQuery(() => HasParam(query.ImageryId), "IM.Id", query.ImageryId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => !HasParam(query.ImageryId)
                                                 && HasParam(query.Imagery), "IM.ImageryName", query.Imagery);

            // Imagery types follow the same rule with lists. A non-empty id array gives an IN test
            // on IMT.Id and the names are ignored; only when there are no ids does a non-empty
            // name array give an IN test on IMT.Name.
            queryBuilder.AddAndInQuery(() => query.ImageryTypeIds != null && query.ImageryTypeIds.Length > 0,
                "IMT.Id", query.ImageryTypeIds?.Select(x => x.ToKey()));

            queryBuilder.AddAndInQuery(() => (query.ImageryTypeIds == null || query.ImageryTypeIds.Length == 0) &&
                                             (query.ImageryTypes != null && query.ImageryTypes.Length > 0),
                "IMT.Name", query.ImageryTypes);

            // Image types use the same id-before-name rule against the IT alias.
            queryBuilder.AddAndInQuery(() => query.ImageTypeIds != null && query.ImageTypeIds.Length > 0,
                "IT.Id", query.ImageTypeIds?.Select(x => x.ToKey()));

            queryBuilder.AddAndInQuery(() => (query.ImageTypeIds == null || query.ImageTypeIds.Length == 0) &&
                                             (query.ImageTypes != null && query.ImageTypes.Length > 0),
                "IT.Name", query.ImageTypes);

            // SQLite's default text comparison makes this match case-sensitive unless the column
            // declares another collation.
            queryBuilder.AddAndEqualsQuery(() => HasParam(query.MimeType), "I.MimeType", query.MimeType);

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// Whitespace-only strings count as absent, so such a value never adds a clause.
        /// </summary>
        private static bool HasParam(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Guid.Empty is the only Guid treated as absent.
        /// </summary>
        private static bool HasParam(Guid value)
        {
            return value != Guid.Empty;
        }

        /// <summary>
        /// Checks whether a new image of targ's image type may be added at the target. A nameless
        /// point target is refused. A target with no imagery yet is allowed, since nothing can
        /// clash there. Otherwise the first matching imagery is checked for an existing image of
        /// that type.
        /// </summary>
        internal async Task<bool> CanCreateLocalImageAsync(Guid userId, bool filterByActiveUser, ImageryTarget targ)
        {
            if (await IsPointWithNoNameAsync(userId, filterByActiveUser, targ.ImageryTypeTargetId, targ.ImageryName))
            {
                return false;
            }

            List<LocalImagery> imageries = await GetImageriesByTargetAsync(userId, filterByActiveUser, targ);
            if (!imageries.Any())
            {
                return true;
            }

            return await CanCreateLocalImageAsync(userId, filterByActiveUser, imageries.First().Id.ToGuid(), targ.ImageTypeTargetId);
        }

        /// <summary>
        /// True when the imagery has no image of the given type yet. Both ids go through
        /// GetImagesAsync, so its inner joins and id rules apply. With imageryId equal to
        /// Guid.Empty the imagery test is dropped, and an image of that type under any imagery
        /// makes the answer false.
        /// </summary>
        internal async Task<bool> CanCreateLocalImageAsync(Guid userId, bool filterByActiveUser, Guid imageryId, Guid imageTypeId)
        {
            List<DBImageModel> images = await GetImagesAsync(userId, filterByActiveUser, new ImageQueryModel
            {
                ImageryId = imageryId,
                ImageTypeIds = new[] { imageTypeId }
            });

            return !images.Any();
        }

        /// <summary>
        /// Like CanCreateLocalImageAsync, except the image being updated is ignored; only a
        /// different image that already holds this imagery and image type blocks the update.
        /// Example: if the only match is imageId itself the result is true; if another image
        /// matches, it is false.
        /// </summary>
        internal async Task<bool> CanUpdateLocalImageAsync(Guid userId, bool filterByActiveUser, Guid imageId, Guid imageryId, Guid imageTypeId)
        {
            List<DBImageModel> images = await GetImagesAsync(userId, filterByActiveUser, new ImageQueryModel
            {
                ImageryId = imageryId,
                ImageTypeIds = new[] { imageTypeId }
            });

            return !images.Any(i => i.ImageId != imageId);
        }

        /// <summary>
        /// The user test is applied to both the image and its imagery row. The ?. guards a null
        /// list before taking the first row, so the result is null when nothing matches.
        /// </summary>
        internal async Task<DBImageModel> GetImageByIdAsync(Guid userId, bool filterByActiveUser, Guid id)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);
            queryBuilder.AddAndEqualsQuery(() => true, "I.Id", id.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return (await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters()))?.FirstOrDefault();
        }

        /// <summary>
        /// All images of one imagery, under the same two-row user test.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImagesByImageryIdAsync(Guid userId, bool filterByActiveUser, Guid imageryId)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);
            queryBuilder.AddAndEqualsQuery(() => true, "I.ImageryId", imageryId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// When ids is empty its Any() guard is false and the id clause is skipped, so the query
        /// returns all images, limited only by the user filter.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImagesByIdsAsync(Guid userId, bool filterByActiveUser, IEnumerable<Guid> ids)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);
            queryBuilder.AddAndInQuery(() => ids.Any(), "I.Id", ids.Select((id) => id.ToKey()));
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// Selects images whose ParentId is one of ids. An empty ids sequence behaves as in
        /// GetImagesByIdsAsync and applies no ParentId test.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImageChildrenAsync(Guid userId, bool filterByActiveUser, IEnumerable<Guid> ids)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);
            queryBuilder.AddAndInQuery(() => ids.Any(), "I.ParentId", ids.Select((id) => id.ToKey()));
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// The collection is reached through the imagery row, so the test is on IM.CollectionId.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImagesByCollectionIdAsync(Guid userId, bool filterByActiveUser, Guid collectionId)
        {
            QueryBuilder queryBuilder = new QueryBuilder();
            queryBuilder.AddDbImageModelSelectParams(true);
            queryBuilder.AddAndEqualsQuery(() => true, "IM.CollectionId", collectionId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            queryBuilder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(queryBuilder.GetQueryString(), queryBuilder.GetQueryParameters());
        }

        /// <summary>
        /// Applies the same target resolution and imagery tests as GetImageriesByTargetAsync to the
        /// imagery alias IM, plus an image type test when targ carries one. SQLite column names are
        /// case-insensitive, so I.ImageTypeID reaches the ImageTypeId column.
        /// </summary>
        internal async Task<List<DBImageModel>> GetImagesByTargetAsync(Guid userId, bool filterByActiveUser, ImageryTarget targ)
        {
            ImageryQueryModel imageryParams = await ImageryQueryModel.Build(this, userId, filterByActiveUser, targ);

            QueryBuilder builder = new QueryBuilder();

            builder.AddDbImageModelSelectParams(true);
            builder.AddAndEqualsQuery(() => !imageryParams.WorkspaceId.IsEmpty(), "IM.WorkspaceId", imageryParams.WorkspaceId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.DatasetId.IsEmpty(), "IM.DatasetId", imageryParams.DatasetId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.CollectionId.IsEmpty(), "IM.CollectionId", imageryParams.CollectionId.ToKey());
            builder.AddAndEqualsQuery(() => !imageryParams.ImageryTypeId.IsEmpty(), "IM.ImageryTypeId", imageryParams.ImageryTypeId.ToKey());
            builder.AddAndEqualsQuery(() => imageryParams.CheckImageryName, "IM.ImageryName", imageryParams.ImageryName);
            builder.AddAndEqualsQuery(() => imageryParams.CheckStartDepth, "IM.StartDepth", imageryParams.StartDepth);
            builder.AddAndEqualsQuery(() => imageryParams.CheckEndDepth, "IM.EndDepth", imageryParams.EndDepth);
            builder.AddAndEqualsQuery(() => imageryParams.CheckX, "IM.X", imageryParams.X);
            builder.AddAndEqualsQuery(() => imageryParams.CheckY, "IM.Y", imageryParams.Y);
            builder.AddAndEqualsQuery(() => imageryParams.CheckZ, "IM.Z", imageryParams.Z);
            builder.AddAndEqualsQuery(() => !targ.ImageTypeTargetId.IsEmpty(), "I.ImageTypeID", targ.ImageTypeTargetId.ToKey());
            builder.AddAndEqualsQuery(() => filterByActiveUser, "IM.UserId", userId.ToKey());
            builder.AddAndEqualsQuery(() => filterByActiveUser, "I.UserId", userId.ToKey());

            return await database.QueryAsync<DBImageModel>(builder.GetQueryString(), builder.GetQueryParameters());
        }

        /// <summary>
        /// Resets to Pending every image whose imagery lies in the collection and returns the
        /// number of rows changed. The statement is assembled as plain text with the values written
        /// into it and runs without parameters. The collection id is written in Guid's default
        /// string form.
        /// </summary>
        internal async Task<int> MarkAllImagesAsPendingAsync(Guid userId, bool filterByActiveUser, Guid collectionId)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("UPDATE LocalImage");
            stringBuilder.Append(" SET UploadStatus = '" + UploadingStatus.Pending + "', UploadError = '" + UploadingError.None + "'");

            stringBuilder.Append(" WHERE Id in (");
            // The subquery reaches the collection through the imagery join, since the test is on
            // t2.CollectionId.
            stringBuilder.Append(" SELECT t1.Id from LocalImage t1 INNER JOIN LocalImagery t2");
            stringBuilder.Append(" ON t1.ImageryId = t2.Id");
            stringBuilder.Append(" WHERE t2.CollectionId = '" + collectionId + "'");

            if (filterByActiveUser)
            {
                stringBuilder.Append(" AND t2.UserId = '" + userId.ToKey() + "'");
            }

            stringBuilder.Append(" )");

            // This second user test applies to LocalImage itself, after the subquery has already
            // limited the imagery rows to the user.
            if (filterByActiveUser)
            {
                stringBuilder.Append(" AND UserId = '" + userId.ToKey() + "'");
            }

            stringBuilder.Append(";");

            string query = stringBuilder.ToString();

            // ExecuteAsync returns SQLite's count of changed rows, which becomes the method's
            // result.
            return await database.ExecuteAsync(query);
        }

        #endregion

        #region RECORD 6

        /// <summary>
        /// Both ids are compared in their Guid.ToString form; returns null when nothing matches.
        /// </summary>
        internal async Task<LocalFeature> GetFeatureByIdAsync(Guid userId, bool filterByActiveUser, Guid id)
        {
            string userIdAsString = userId.ToString();
            string isAsString = id.ToString();

            return await database.Table<LocalFeature>()
                .Where(i => i.Id == isAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Features of one imagery, matched on ImageryId.
        /// </summary>
        internal async Task<List<LocalFeature>> GetFeaturesByImageryIdAsync(Guid userId, bool filterByActiveUser, Guid imageryId)
        {
            string userIdAsString = userId.ToString();
            string imageryIdAsString = imageryId.ToString();

            return await database.Table<LocalFeature>()
                .Where(i => (i.ImageryId == imageryIdAsString) && (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Feature types are read with no user filter, so the rows of every user are returned.
        /// </summary>
        internal async Task<List<LocalFeatureType>> GetAllFeatureTypesAsync()
        {
            return await database.Table<LocalFeatureType>()
                .ToListAsync();
        }

        /// <summary>
        /// Matches the FeatureTypeId column rather than Id, using the key form of the argument.
        /// </summary>
        internal async Task<LocalFeatureType> GetFeatureTypeByIdAsync(Guid featureTypeId)
        {
            string featureTypeIdAsString = featureTypeId.ToKey();

            return await database.Table<LocalFeatureType>()
                .Where(i => i.FeatureTypeId == featureTypeIdAsString)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Feature types are matched by DefinitionName and FeatureName across all users. A match
        /// keeps its stored row and takes only Shape and Colour from the argument; otherwise the
        /// argument itself is saved. Either way SaveOrUpdateItemAsync then writes userId into
        /// UserId, so an existing row ends up owned by the caller.
        /// </summary>
        internal async Task<LocalFeatureType> SaveOrUpdateFeatureTypeAsync(Guid userId, LocalFeatureType featureType)
        {
            LocalFeatureType existing = await database.Table<LocalFeatureType>()
                .Where(s => s.DefinitionName == featureType.DefinitionName && s.FeatureName == featureType.FeatureName)
                .FirstOrDefaultAsync();

            if (existing == null)
            {
                existing = featureType;
            }
            else
            {
                existing.Shape = featureType.Shape;
                existing.Colour = featureType.Colour;
            }

            await SaveOrUpdateItemAsync(userId, existing);
            return existing;
        }



        #endregion

        #region RECORD 7

        /// <summary>
        /// Attribute definitions of one imagery type, compared in Guid.ToString form.
        /// </summary>
        internal async Task<List<LocalAttributeDefinition>> GetAttributeDefinitionsAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId)
        {
            string userIdAsString = userId.ToString();
            string imageryTypeIdAsString = imageryTypeId.ToString();

            return await database.Table<LocalAttributeDefinition>()

                .Where(x => x.ImageryTypeId == imageryTypeIdAsString &&
                            (!filterByActiveUser || x.UserId == userIdAsString)).ToListAsync();
        }

        /// <summary>
        /// An attribute definition is identified by name within one imagery type; a miss creates
        /// one with a new key.
        /// </summary>
        internal async Task<LocalAttributeDefinition> GetOrCreateAttributeDefinitionAsync(Guid userId, bool filterByActiveUser, Guid imageryTypeId, string name)
        {
            string userIdAsString = userId.ToKey();
            string imageryTypeIdAsString = imageryTypeId.ToKey();

            LocalAttributeDefinition entity = await database.Table<LocalAttributeDefinition>()
                .Where(x => (!filterByActiveUser || x.UserId == userIdAsString)
                            && x.ImageryTypeId == imageryTypeIdAsString
                            && x.Name == name)
                .FirstOrDefaultAsync();

            if (entity == null)
            {
                entity = new LocalAttributeDefinition()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    ImageryTypeId = imageryTypeIdAsString,
                };

                await SaveOrUpdateItemAsync(userId, entity);
            }

            return entity;
        }

        /// <summary>
        /// Attribute types of one definition, matched on AttributeDefinitionId.
        /// </summary>
        internal async Task<List<LocalAttributeType>> GetAttributeTypesAsync(Guid userId, bool filterByActiveUser, Guid attributeDefinitionId)
        {
            string userIdAsString = userId.ToString();
            string attributeDefinitionIdAsString = attributeDefinitionId.ToString();

            return await database.Table<LocalAttributeType>()
                .Where(x => x.AttributeDefinitionId == attributeDefinitionIdAsString &&
                            (!filterByActiveUser || x.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// The data type is part of the match, so the same name with a different ValueType creates
        /// a second row under the same definition rather than changing the first.
        /// </summary>
        internal async Task<LocalAttributeType> GetOrCreateAttributeTypeAsync(Guid userId, bool filterByActiveUser, Guid definitionId, string name, AttributeType.ValueType dataType)
        {
            string userIdAsString = userId.ToKey();
            string definitionIdAsString = definitionId.ToKey();
            string dataTypeAsString = dataType.ToString();

            LocalAttributeType entity = await database.Table<LocalAttributeType>()
                .Where(x => (!filterByActiveUser || x.UserId == userIdAsString)
                            && x.AttributeDefinitionId == definitionIdAsString
                            && x.Name == name
                            && x.DataType == dataTypeAsString)
                .FirstOrDefaultAsync();

            if (entity == null)
            {
                entity = new LocalAttributeType()
                {
                    Id = Guid.NewGuid().ToKey(),
                    Name = name,
                    DataType = dataTypeAsString,
                    AttributeDefinitionId = definitionIdAsString
                };

                await SaveOrUpdateItemAsync(userId, entity);
            }

            return entity;
        }

        #endregion

        #region RECORD 8
        /// <summary>
        /// All survey stations, or only the user's when filtering is on.
        /// </summary>
        internal async Task<List<LocalSurveyStation>> GetAllSurveyStationsAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToKey();

            return await database.Table<LocalSurveyStation>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// Stations of one workspace; projectIdAsString holds the workspace key.
        /// </summary>
        internal async Task<List<LocalSurveyStation>> GetSurveyStationsAsync(Guid userId, bool filterByActiveUser, Guid workspaceId)
        {
            string userIdAsString = userId.ToKey();
            string projectIdAsString = workspaceId.ToKey();

            return await database.Table<LocalSurveyStation>()
                .Where(i => i.WorkspaceId == projectIdAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .ToListAsync();
        }

        /// <summary>
        /// The argument named datasetId is compared with the station's Id in its Guid.ToString
        /// form.
        /// </summary>
        internal async Task<LocalSurveyStation> GetSurveyStationByIdAsync(Guid userId, bool filterByActiveUser, Guid datasetId)
        {
            string userIdAsString = userId.ToKey();
            string datasetIdAsString = datasetId.ToString();

            return await database.Table<LocalSurveyStation>()
                .Where(i => (i.Id == datasetIdAsString)
                            && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Stations are matched by workspace and name, within the user's rows when filtering is on.
        /// A match takes only Category and X, Y, Z from the argument and keeps its other stored
        /// fields; with no match the argument is saved as given. The saved object is returned, so
        /// callers get the stored row rather than their argument when a match existed.
        /// </summary>
        internal async Task<LocalSurveyStation> SaveOrUpdateSurveyStationAsync(Guid userId, bool filterByActiveUser, LocalSurveyStation surveyStation)
        {
            string userIdAsString = userId.ToKey();

            LocalSurveyStation existing = await database.Table<LocalSurveyStation>()
                .Where(s => (!filterByActiveUser || s.UserId == userIdAsString) && s.WorkspaceId == surveyStation.WorkspaceId && s.Name == surveyStation.Name)
                .FirstOrDefaultAsync();

            if (existing == null)
            {
                existing = surveyStation;
            }
            else
            {
                existing.Category = surveyStation.Category;
                existing.X = surveyStation.X;
                existing.Y = surveyStation.Y;
                existing.Z = surveyStation.Z;
            }

            await SaveOrUpdateItemAsync(userId, existing);
            return existing;
        }
        #endregion

        #region UTILS

        /// <summary>
        /// Turns every LocalImage with UploadStatus Started back into Pending, limited to the user
        /// when filtering is on, and returns the row count. UploadError is left unchanged.
        /// </summary>
        internal async Task<int> ClearImageStartedSyncStatesAsync(Guid userId, bool filterByActiveUser)
        {
            string userIdAsString = userId.ToString();

            string tableName = "LocalImage";
            string columnName = "UploadStatus";
            string fieldName = UploadingStatus.Started.ToString();
            string newFieldName = UploadingStatus.Pending.ToString();

            StringBuilder queryBuilder = new StringBuilder();

            // Table, column and status names come from the locals above, so the statement sets
            // UploadStatus to the Pending name wherever it equals the Started name.
            queryBuilder.Append("UPDATE " + tableName + " SET " + columnName + " = '" + newFieldName + "' WHERE " + columnName + " = '" + fieldName + "'");

            if (filterByActiveUser)
            {
                queryBuilder.Append(" AND UserId = '" + userIdAsString + "'");
            }

            queryBuilder.Append(";");

            string query = queryBuilder.ToString();

            return await database.ExecuteAsync(query);
        }

        #endregion

        /// <summary>
        /// Closes the pooled connection of this database file only.
        /// </summary>
        internal Task CloseAsync()
        {
            return database.CloseAsync();
        }

        /// <summary>
        /// Static and not tied to this instance: it calls sqlite-net's pool reset, which acts on
        /// the process-wide pool kept for SQLiteAsyncConnection rather than only on this file.
        /// </summary>
        public static void ResetPool()
        {
            SQLiteAsyncConnection.ResetPool();
        }

    }
}
