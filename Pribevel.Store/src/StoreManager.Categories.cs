/*
 * Reads and creates the records that group images: workspaces, datasets, imagery types, image
 * types, attribute definitions and attribute types, and survey stations. Most methods are one
 * database call made with ActiveUserId and FilterByActiveUser, followed by ToModel on the entity
 * or on each entity of a list. The list methods copy their results into a List, so the mapping
 * runs once and the caller gets a finished collection. The get-or-create and save paths for
 * workspaces, datasets, imagery types, image types and stations also store the result's id and
 * name in Lookups; the by-id reads and the attribute methods do not.
 */
using Pribevel.Shared.IO.Classes;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    /// <summary>
    /// Workspaces, datasets, imagery and image types, attribute definitions and survey stations.
    /// Every name that is created or read by id is also put into Lookups.
    /// </summary>
    internal partial class StoreManager
    {
        #region Workspaces

        public async Task<IEnumerable<LocalWorkspaceModel>> GetLocalWorkspacesAsync()
        {
            // Every workspace the database yields under the active-user filter, mapped and copied
            // into a list; an empty result gives an empty list.
            return (await _database.GetWorkspacesAsync(ActiveUserId, FilterByActiveUser)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalWorkspaceModel> GetLocalWorkspaceByIdAsync(Guid id)
        {
            return (await _database.GetWorkspaceByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        public async Task<LocalWorkspaceModel> GetOrCreateLocalWorkspaceAsync(string workspaceName)
        {
            var workspace = (await _database.GetOrCreateWorkspaceAsync(ActiveUserId, FilterByActiveUser, workspaceName)).ToModel();
            // Existing or new, the returned workspace's id and name go into Lookups before it is
            // returned.
            Lookups.Set(workspace.Id, workspace.Name);
            return workspace;
        }

        #endregion

        #region Datasets

        public async Task<IEnumerable<LocalDatasetModel>> GetLocalDatasetsAsync(Guid workspaceId)
        {
            return (await _database.GetDatasetsAsync(ActiveUserId, FilterByActiveUser, workspaceId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalDatasetModel> GetLocalDatasetByIdAsync(Guid id)
        {
            return (await _database.GetDatasetByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        public async Task<LocalDatasetModel> GetOrCreateLocalDatasetAsync(Guid workspaceId, string name)
        {
            var dataset = (await _database.GetOrCreateDatasetAsync(ActiveUserId, FilterByActiveUser, workspaceId, name)).ToModel();
            // As with workspaces, the returned dataset's own name, not the name argument, is what
            // goes into Lookups.
            Lookups.Set(dataset.Id, dataset.Name);
            return dataset;
        }

        #endregion

        #region Imagery Types

        public async Task<IEnumerable<LocalImageryTypeModel>> GetLocalImageryTypesAsync(Guid datasetId)
        {
            return (await _database.GetImageryTypesAsync(ActiveUserId, FilterByActiveUser, datasetId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalImageryTypeModel> GetLocalImageryTypeByIdAsync(Guid id)
        {
            return (await _database.GetImageryTypeByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        /// <summary>
        /// An existing type with this name is merged with the given geometry and content type by
        /// the merge strategy and saved.
        /// </summary>
        public async Task<LocalImageryTypeModel> GetOrCreateLocalImageryTypeAsync(Guid dataSetId, string name,
                                                                            ImageryType.GeometryTypes geometryType,
                                                                            ImageryType.ContentTypes contentType,
                                                                            MergeStrategies mergeStrategy = MergeStrategies.PreferTarget)
        {
            // The stored entity comes first; the requested geometry and content type are passed
            // too, but the merge below decides what the saved row keeps.
            var imageryType = await _database.GetOrCreateImageryTypeAsync(ActiveUserId, FilterByActiveUser, dataSetId, name, geometryType, contentType);

            // A throwaway entity with the requested values and the stored row's id, dataset and
            // user; enum values are written as their member names lower-cased with the invariant
            // culture, so a member named Polygon would become "polygon".
            var source = new LocalImageryType
            {
                Id = imageryType.Id,
                DatasetId = imageryType.DatasetId,
                Name = name,
                GeometryType = geometryType.ToString().ToLowerInvariant(),
                ContentType = contentType.ToString().ToLowerInvariant(),
                UserId = imageryType.UserId
            };
            // Only imageryType is saved afterwards, so whatever the strategy leaves in it persists
            // and source is discarded; the default here is PreferTarget, while imagery and images
            // default to OverwriteTarget.
            ImageryTypeMergeStrategyFactory.GetStrategy(mergeStrategy).Merge(source, imageryType);
            await _database.SaveOrUpdateItemAsync(ActiveUserId, imageryType);

            // Mapped after the save, so the returned model and the Lookups entry reflect the
            // merged values.
            var model = imageryType.ToModel();
            Lookups.Set(model.Id, model.Name);
            return model;
        }

        #endregion

        #region Image Types

        public async Task<IEnumerable<LocalImageTypeModel>> GetLocalImageTypesAsync(Guid imageryTypeId)
        {
            return (await _database.GetImageTypesAsync(ActiveUserId, FilterByActiveUser, imageryTypeId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalImageTypeModel> GetLocalImageTypeByIdAsync(Guid id)
        {
            return (await _database.GetImageTypeByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        public async Task<LocalImageTypeModel> GetOrCreateLocalImageTypeAsync(Guid imageryTypeId, string name)
        {
            // Same pattern as workspaces and datasets: scoped to the imagery type, then cached in
            // Lookups.
            var imageType = (await _database.GetOrCreateImageTypeAsync(ActiveUserId, FilterByActiveUser, imageryTypeId, name)).ToModel();
            Lookups.Set(imageType.Id, imageType.Name);
            return imageType;
        }

        #endregion

        #region Attributes

        public async Task<LocalAttributeDefinitionModel> GetOrCreateLocalAttributeDefinitionAsync(Guid imageryTypeId, string name)
        {
            // Attribute definitions and attribute types are returned without being added to
            // Lookups.
            return (await _database.GetOrCreateAttributeDefinitionAsync(ActiveUserId, FilterByActiveUser, imageryTypeId, name)).ToModel();
        }

        public async Task<LocalAttributeTypeModel> GetOrCreateLocalAttributeTypeAsync(Guid attributeDefinitionId, string name,
                                                                                 AttributeType.ValueType dataType)
        {
            return (await _database.GetOrCreateAttributeTypeAsync(ActiveUserId, FilterByActiveUser, attributeDefinitionId, name, dataType)).ToModel();
        }

        #endregion

        #region Survey Stations

        public async Task<IEnumerable<LocalSurveyStationModel>> GetLocalSurveyStationsAsync(Guid workspaceId)
        {
            return (await _database.GetSurveyStationsAsync(ActiveUserId, FilterByActiveUser, workspaceId)).Select(x => x.ToModel()).ToList();
        }

        public async Task<LocalSurveyStationModel> GetLocalSurveyStationByIdAsync(Guid id)
        {
            return (await _database.GetSurveyStationByIdAsync(ActiveUserId, FilterByActiveUser, id)).ToModel();
        }

        /// <summary>
        /// Stations are matched by workspace and name, so saving a station under a known name
        /// updates that station.
        /// </summary>
        public async Task<LocalSurveyStationModel> SaveOrUpdateSurveyStationAsync(LocalSurveyStationModel item)
        {
            // Converted to an entity for the database call and mapped back from what it returns,
            // so the caller gets the stored station, whose id and name then go into Lookups.
            var station = (await _database.SaveOrUpdateSurveyStationAsync(ActiveUserId, FilterByActiveUser, item.ToEntity())).ToModel();
            Lookups.Set(station.Id, station.Name);
            return station;
        }

        public async Task<IEnumerable<LocalSurveyStationModel>> CreateLocalSurveyStationsFromCloudAsync(Guid workspaceId,
                                                                                                  List<SurveyStation> cloudSurveyStations)
        {
            // One entry per cloud station, in list order, duplicates included; stations are saved
            // one at a time, each through SaveOrUpdateSurveyStationAsync, so each also reaches
            // Lookups.
            var result = new List<LocalSurveyStationModel>();
            foreach (var cloudSurveyStation in cloudSurveyStations)
            {
                // Only workspace, name, category and X, Y, Z are copied; no id is set, so each
                // save relies on the database's own matching.
                result.Add(await SaveOrUpdateSurveyStationAsync(new LocalSurveyStationModel
                {
                    WorkspaceId = workspaceId,
                    Name = cloudSurveyStation.Name,
                    Category = cloudSurveyStation.Category,
                    X = cloudSurveyStation.X,
                    Y = cloudSurveyStation.Y,
                    Z = cloudSurveyStation.Z
                }));
            }

            // An empty cloud list makes no call and returns an empty list.
            return result;
        }

        #endregion
    }
}
