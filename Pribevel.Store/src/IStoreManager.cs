/*
 * Declares the per-user store API for workspaces, datasets, collections, imagery types, image
 * types, imagery, images, features, feature types, attribute definitions and types, and survey
 * stations, each as a Task-returning call mostly keyed by Guid. Records form a tree in which each
 * level is listed or created under its parent's Guid, so a caller works down from a workspace.
 * Save, delete and cleanup events report changes to subscribers, and the status calls set an
 * upload status and an error together. Being IDisposable, an instance must be disposed by whoever
 * holds it.
 */
using Pribevel.Imaging;
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    public interface IStoreManager : IDisposable
    {
        /// <summary>
        /// Get-only, unlike FilterByActiveUser below, so this interface gives no way to switch the
        /// active user.
        /// </summary>
        Guid ActiveUserId { get; }
        bool FilterByActiveUser { get; set; }
        int KeepUploadedPhotoCount { get; set; }
        /// <summary>
        /// Read-only; CleanupStarted and CleanupStopped are the events paired with it, and the stop
        /// event carries a string.
        /// </summary>
        bool IsCleanupInProgress { get; }

        /// <summary>
        /// Save events hand subscribers the saved model itself, whereas the delete events below
        /// carry only Guids.
        /// </summary>
        event EventHandler<LocalCollectionModel> CollectionSaved;
        event EventHandler<LocalImageryModel> ImagerySaved;
        event EventHandler<LocalImageModel> ImageSaved;
        /// <summary>
        /// Single and batch removals raise different events, one Guid against a Guid array, so a
        /// subscriber tracking deletions should handle both.
        /// </summary>
        event EventHandler<Guid> ImageDeleted;
        event EventHandler<Guid[]> ImagesDeleted;
        event EventHandler CleanupStarted;
        event EventHandler<string> CleanupStopped;

        IImageTargetNameLookup ImageTargetLookup { get; }
        INativeSupport NativeSupport { get; }
        NamedLookup Lookups { get; }

        /// <summary>
        /// Takes a UserContext and returns one; behaviour decides whether categories not in use are
        /// kept or removed.
        /// </summary>
        Task<UserContext> SyncFromUserContextAsync(UserContext context, 
                                                   SetUserContextCategoryBehavior behaviour);
        Task RunUploadedImagesCleanupAsync();
        Task<int> ClearLocalImageStartedUploadStatesAsync();

        //Workspaces
        Task<IEnumerable<LocalWorkspaceModel>> GetLocalWorkspacesAsync();
        Task<LocalWorkspaceModel> GetLocalWorkspaceByIdAsync(Guid id);
        Task<LocalWorkspaceModel> GetOrCreateLocalWorkspaceAsync(string workspaceName);

        //Datasets
        Task<IEnumerable<LocalDatasetModel>> GetLocalDatasetsAsync(Guid workspaceId);
        Task<LocalDatasetModel> GetLocalDatasetByIdAsync(Guid id);
        Task<LocalDatasetModel> GetOrCreateLocalDatasetAsync(Guid workspaceId, string name);

        //Collections
        Task<IEnumerable<LocalCollectionModel>> GetAllLocalCollectionsAsync();
        Task<IEnumerable<LocalCollectionModel>> GetLocalCollectionsAsync(Guid datasetId);
        Task<LocalCollectionModel> GetLocalCollectionByIdAsync(Guid id);
        Task<LocalCollectionModel> GetLocalCollectionByNameAsync(Guid datasetId, string collectionName);
        /// <summary>
        /// Builds local models from a List of cloud Collection objects under one dataset;
        /// CreateLocalSurveyStationsFromCloudAsync does the same for survey stations under a
        /// workspace.
        /// </summary>
        Task<IEnumerable<LocalCollectionModel>> CreateLocalCollectionsFromCloudAsync(Guid datasetId, 
                                                                                     System.Collections.Generic.List<Collection> cloudCollections);
        Task<LocalCollectionModel> GetOrCreateLocalCollectionAsync(Guid datasetId, string collectionName);
        /// <summary>
        /// status defaults to UploadingStatus.Pending, as uploadStatus does for
        /// GetOrCreateImageryAsync and the obsolete image overload.
        /// </summary>
        Task<LocalCollectionModel> CreateCollectionAsync(Guid datasetId, string name, LocalAttributes attributes, LocalLabels labels,
                                                         UploadingStatus status = UploadingStatus.Pending);
        Task<LocalCollectionModel> UpdateLocalCollectionAsync(LocalCollectionModel collection);
        /// <summary>
        /// Sets status and error in one call; imagery and images have calls of the same shape.
        /// </summary>
        Task<LocalCollectionModel> UpdateCollectionStatusAsync(Guid id, UploadingStatus status, UploadingError error);
        Task RemarkEntireCollectionAsPending(Guid id);
        Task RemoveLocalCollectionByIdAsync(Guid id);

        //Imagery Types
        Task<IEnumerable<LocalImageryTypeModel>> GetLocalImageryTypesAsync(Guid datasetId);
        Task<LocalImageryTypeModel> GetLocalImageryTypeByIdAsync(Guid id);
        /// <summary>
        /// mergeStrategy defaults to PreferTarget, the same value as NoOverwrite, while
        /// UpdateOrCreateImageryAsync and UpdateLocalImageAsync default to OverwriteTarget, the
        /// same value as Upsert; leaving the argument out therefore picks opposite rules at
        /// different levels.
        /// </summary>
        Task<LocalImageryTypeModel> GetOrCreateLocalImageryTypeAsync(Guid dataSetId, string name,
                                                                     ImageryType.GeometryTypes geometryType,
                                                                     ImageryType.ContentTypes contentType,
                                                                     MergeStrategies mergeStrategy = MergeStrategies.PreferTarget);

        //Image Types
        Task<IEnumerable<LocalImageTypeModel>> GetLocalImageTypesAsync(Guid imageryTypeId);
        Task<LocalImageTypeModel> GetLocalImageTypeByIdAsync(Guid id);
        Task<LocalImageTypeModel> GetOrCreateLocalImageTypeAsync(Guid imageryTypeId, string name);

        //Imagery
        Task<IEnumerable<LocalImageryModel>> GetAllLocalImageriesAsync();
        Task<IEnumerable<LocalImageryModel>> GetLocalImageriesByTargetAsync(ImageryTarget target);
        Task<LocalImageryModel> GetLocalImageryByIdAsync(Guid id);

        Task<LocalImageryModel> GetOrCreateImageryAsync(ImageryTarget target, UploadingStatus uploadStatus = UploadingStatus.Pending);
        Task<LocalImageryModel> UpdateOrCreateImageryAsync(LocalImageryModel imagery,
                                                           MergeStrategies mergeStrategy = MergeStrategies.OverwriteTarget);
        Task<LocalImageryModel> UpdateLocalImageryAsync(LocalImageryModel imagery);
        Task<LocalImageryModel> UpdateImageryStatusAsync(Guid id, UploadingStatus status, UploadingError error);
        Task<bool> CanUpdateLocalImageryWithTargetAsync(Guid imageryId, ImageryTarget target);
        Task RemoveLocalImageryByIdAsync(Guid id);

        //Images
        Task<IEnumerable<LocalImageModel>> GetAllImagesAsync(ImageQueryModel query);
        Task<IEnumerable<LocalImageModel>> GetAllLocalImagesAsync();
        Task<IEnumerable<LocalImageModel>> GetLocalImagesByTargetAsync(ImageryTarget target);
        Task<IEnumerable<LocalImageModel>> GetImageChildrenAsync(Guid id);
        Task<LocalImageModel> GetLocalImageByIdAsync(Guid id);
        Task<LocalImageModel> GetImageAsync(ImageQueryModel query);

        /// <summary>
        /// Overloads name the target as a named target, a plain target, or the imagery and
        /// image-type Guids directly.
        /// </summary>
        Task<bool> CanCreateLocalImageAsync(INamedImageryTarget targ);
        Task<bool> CanCreateLocalImageAsync(ImageryTarget targ);
        Task<bool> CanCreateLocalImageAsync(Guid imageryId, Guid imageTypeId);

        /// <summary>
        /// Obsolete without the error flag, so existing calls still compile with a warning; new
        /// code passes a CreateImageParameters to the overload below.
        /// </summary>
        [Obsolete("Use CreateLocalImageAsync(CreateImageParametersModel param)")]
        Task<LocalImageModel> CreateLocalImageAsync(IMultibandImage image, ImageryTarget target,
                                                    bool checkImageType = true,
                                                    UploadingStatus uploadStatus = UploadingStatus.Pending);
        Task<LocalImageModel> CreateLocalImageAsync(CreateImageParameters param);

        Task<bool> CanUpdateLocalImageAsync(LocalImageModel localImage);
        Task<LocalImageModel> UpdateLocalImageAsync(LocalImageModel localImage,
                                                    MergeStrategies mergeStrategy = MergeStrategies.OverwriteTarget);
        Task<LocalImageModel> UpdateImageStatusAsync(Guid id, UploadingStatus status, UploadingError error);
        Task RemoveLocalImageByIdAsync(Guid id);
        Task RemoveLocalImagesByIdsAsync(System.Collections.Generic.IEnumerable<Guid> ids);

        Task RemoveLocalImagesByCollectionAsync(Guid collectionId);
        /// <summary>
        /// Turns a stored model back into an IMultibandImage, the type the obsolete create overload
        /// takes as input.
        /// </summary>
        Task<IMultibandImage> GetMultibandImageAsync(LocalImageModel localImage);

        Task<System.Collections.Generic.IEnumerable<LocalFeatureModel>> GetAllLocalFeaturesAsync();
        Task<System.Collections.Generic.IEnumerable<LocalFeatureModel>> GetLocalFeaturesByImageryAsync(Guid imageryId);
        Task<LocalFeatureModel> GetLocalFeatureByIdAsync(Guid id);
        /// <summary>
        /// Returns a Task although the name lacks the Async suffix, so it must be awaited like the
        /// others.
        /// </summary>
        Task<LocalFeatureModel> SaveOrUpdateLocalFeature(LocalFeatureModel localFeature);
        Task RemoveLocalFeatureByIdAsync(Guid id);

        Task<System.Collections.Generic.IEnumerable<LocalFeatureTypeModel>> GetAllLocalFeatureTypesAsync();
        Task<LocalFeatureTypeModel> GetLocalFeatureTypeByIdAsync(Guid id);
        Task<LocalFeatureTypeModel> SaveOrUpdateLocalFeatureTypeAsync(LocalFeatureTypeModel item);

        /// <summary>
        /// Attribute definitions hang off an imagery type and attribute types off a definition,
        /// each addressed by name; the attribute type call also takes its value type.
        /// </summary>
        Task<LocalAttributeDefinitionModel> GetOrCreateLocalAttributeDefinitionAsync(Guid imageryTypeId, string name);
        Task<LocalAttributeTypeModel> GetOrCreateLocalAttributeTypeAsync(Guid attributeDefinitionId, string name,
                                                                          AttributeType.ValueType dataType);

        /// <summary>
        /// Survey stations sit directly under a workspace, not under a dataset.
        /// </summary>
        Task<System.Collections.Generic.IEnumerable<LocalSurveyStationModel>> GetLocalSurveyStationsAsync(Guid workspaceId);
        Task<LocalSurveyStationModel> GetLocalSurveyStationByIdAsync(Guid id);
        Task<LocalSurveyStationModel> SaveOrUpdateSurveyStationAsync(LocalSurveyStationModel item);
        Task<System.Collections.Generic.IEnumerable<LocalSurveyStationModel>> CreateLocalSurveyStationsFromCloudAsync(Guid workspaceId, 
                                                                                                                      System.Collections.Generic.List<SurveyStation> cloudSurveyStations);
    }

    /// <summary>
    /// KeepUnusedCategories is member 0, so default(SetUserContextCategoryBehavior) means
    /// categories are kept.
    /// </summary>
    public enum SetUserContextCategoryBehavior
    {
        KeepUnusedCategories,
        RemoveUnusedCategories
    }
}
