/*
 * Runs a staged mirror that copies remote workspace data into the local store. It does nothing
 * unless the client is online and signed in. It then queues jobs on the mirror manager in a fixed
 * order: user context, collections, survey stations and images. Each stage is drained with the
 * mirror manager's MirrorAsync before the next begins. For images it builds lookups from the user
 * context, searches remote collections and imagery, gets or creates the matching local workspace,
 * dataset, collection, imagery type and image type records, writes the imagery row, and queues one
 * ImageMirrorJob per image. The lookup and cache dictionaries live for one run and are cleared
 * when MirrorAsync ends, and mirror job status changes are republished through the event service.
 */
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Client;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Diagnostics;
using Pribevel.Utils.IO;
using Pribevel.Utils.Services;
using Pribevel.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Extensions;

namespace Pribevel.Store.Mirror
{
    /// <summary>
    ///     The store mirror manager
    /// </summary>
    public class StoreMirrorManager
        : IStoreMirrorManager, IDisposable
    {
        /// <summary>
        /// Remote imagery types keyed by remote id, filled by BuildLookups and used to resolve each
        /// imagery record's ImageryTypeId.
        /// </summary>
        private readonly Dictionary<Guid, IImageryType> _imageryTypes = new Dictionary<Guid, IImageryType>();
        /// <summary>
        /// Remote dataset id mapped to the dataset and the workspace that holds it, so a
        /// collection's DatasetId leads to both in one lookup.
        /// </summary>
        private readonly Dictionary<Guid, (IDataset, IWorkspace)> _datasetWorkspaces = new Dictionary<Guid, (IDataset, IWorkspace)>();
        /// <summary>
        /// Local workspaces cached by workspace name for one run, so repeated imagery in the same
        /// workspace reuses the first GetOrCreate result instead of calling the store again.
        /// </summary>
        private readonly Dictionary<String, LocalWorkspaceModel> _localWorkspaces = new Dictionary<string, LocalWorkspaceModel>();
        /// <summary>
        /// These four caches use composite string keys built as "{parentId}:{name}", so a dataset
        /// named Core under a given local workspace id is cached under that id, a colon and Core.
        /// </summary>
        private readonly Dictionary<string, LocalDatasetModel> _localDatasets = new Dictionary<string, LocalDatasetModel>();
        private readonly Dictionary<string, LocalCollectionModel> _localCollections = new Dictionary<string, LocalCollectionModel>();
        private readonly Dictionary<string, LocalImageryTypeModel> _localImageryTypes = new Dictionary<string, LocalImageryTypeModel>();
        private readonly Dictionary<string, LocalImageTypeModel> _localImageTypes = new Dictionary<string, LocalImageTypeModel>();

        /// <summary>
        /// Gives access to the local Store used for reads and writes here, and is also handed to
        /// every job this class creates.
        /// </summary>
        private readonly IStoreProvider _storeManager;
        /// <summary>
        /// Queue that runs the added jobs when its MirrorAsync is awaited; Dispose disposes it, so
        /// this instance treats it as owned.
        /// </summary>
        private readonly IMirrorManager _mirrorManager;
        private readonly INativeSupport _nativeSupport;
        private readonly IEventService _eventService;
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;


        /// <summary>
        /// Initializes a new instance of the <see cref="StoreMirrorManager" /> class.
        /// </summary>
        /// <param name="storeManager">The store manager.</param>
        /// <param name="mirrorManager">The mirror manager.</param>
        /// <param name="nativeSupport">The native support.</param>
        /// <param name="eventService">The event service.</param>
        /// <param name="clientProvider">The client provider.</param>
        /// <param name="cacheProvider">The cache provider.</param>
        /// <param name="userContextProvider">The user context provider.</param>
        /// <exception cref="ArgumentNullException">
        /// storeManager
        /// or
        /// mirrorManager
        /// or
        /// nativeSupport
        /// or
        /// eventService
        /// or
        /// clientProvider
        /// or
        /// cacheProvider
        /// or
        /// userContextProvider
        /// </exception>
        public StoreMirrorManager(IStoreProvider storeManager, IMirrorManager mirrorManager, INativeSupport nativeSupport, IEventService eventService, IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IUserContextProvider userContextProvider)
        {
            // Each dependency is required; a null argument fails construction before the event
            // subscription below is made.
            _storeManager = storeManager ?? throw new ArgumentNullException(nameof(storeManager));
            _mirrorManager = mirrorManager ?? throw new ArgumentNullException(nameof(mirrorManager));
            _nativeSupport = nativeSupport ?? throw new ArgumentNullException(nameof(nativeSupport));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
            // The subscription keeps this instance referenced by the mirror manager until
            // Dispose(true) removes it.
            _mirrorManager.OnJobStatusChanged += OnJobStatusChanged;
        }

        /// <summary>
        /// Called when [job status changed].
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="status">The status.</param>
        private void OnJobStatusChanged(IMirrorJob job, IMirrorJobStatus status)
        {
            // Forwards every job status change as a MirrorEvent, so subscribers of the event
            // service can follow progress without holding the mirror manager.
            _eventService.Publish(new MirrorEvent(job, status));
        }

        /// <summary>
        /// Gets or sets the export path.
        /// </summary>
        /// <value>
        /// The export path.
        /// </value>
        public string ExportPath { get; set; }

        /// <summary>
        /// Mirrors the asynchronous.
        /// </summary>
        /// <param name="mirrorContext">The mirror context.</param>
        /// <returns></returns>
        public async Task MirrorAsync(MirrorContext mirrorContext)
        {
            // The token from this source is passed to both remote searches in MirrorImages.
            var cancellationSource = new CancellationTokenSource();
            try
            {
                // When this returns false no stage runs, the store lookups are not refreshed, and
                // only ClearLookups below executes.
                var clientConnected = await _clientProvider.IsOnlineAndSignedIn(true);

                if (clientConnected)
                {
                    // Each stage awaits the mirror manager's MirrorAsync before the next stage
                    // queues jobs, so the stages run one after another in this order.
                    if (mirrorContext.MirrorUserContext)
                    {
                        var userContextMirrorJob = new UserContextMirrorJob(_clientProvider, _storeManager, _userContextProvider);
                        _mirrorManager.Add(userContextMirrorJob);
                        await _mirrorManager.MirrorAsync();
                    }

                    if (mirrorContext.MirrorCollections)
                    {
                        await AddCollectionDownloadJobsAsync();
                        await _mirrorManager.MirrorAsync();
                    }

                    if (mirrorContext.MirrorSurveyStations)
                    {
                        await AddSurveyStationDownloadJobsAsync();
                        await _mirrorManager.MirrorAsync();
                    }

                    if (mirrorContext.MirrorImages)
                    {
                        // BuildLookups has to run first, because the image stage indexes
                        // _datasetWorkspaces and _imageryTypes and throws KeyNotFoundException for
                        // ids they lack.
                        await BuildLookups();
                        await MirrorImages(mirrorContext, cancellationSource.Token);
                        await _mirrorManager.MirrorAsync();
                    }

                    // Reloads the store's lookups after all selected stages. This is skipped if
                    // any earlier step threw.
                    await _storeManager.Store.GetAllLookups(_storeManager.Store.Lookups);
                }
            }
            catch (Exception ex)
            {
                // An exception from any stage ends the remaining stages; it is logged rather than
                // rethrown, so the returned task still completes normally.
                LogException(ex);
            }

            // Runs on success, failure and offline paths alike, so no cached local model or remote
            // lookup carries over into the next run.
            ClearLookups();
        }

        /// <summary>
        /// Clears the lookups.
        /// </summary>
        private void ClearLookups()
        {
            // Empties the two remote lookups and the five local caches together.
            _datasetWorkspaces.Clear();
            _imageryTypes.Clear();
            _localWorkspaces.Clear();
            _localDatasets.Clear();
            _localCollections.Clear();
            _localImageryTypes.Clear();
            _localImageTypes.Clear();
        }

        /// <summary>
        /// Builds the lookups.
        /// </summary>
        /// <returns></returns>
        private async Task BuildLookups()
        {
            var userContext = await _userContextProvider.GetUserContext();

            // Clearing first matters because Dictionary.Add throws on a duplicate key. A dataset
            // id or imagery type id appearing twice across the user context still throws, and that
            // failure ends the image stage through MirrorAsync's catch.
            _datasetWorkspaces.Clear();
            _imageryTypes.Clear();
            foreach (var workspace in userContext.Workspaces)
            {

                foreach (var dataset in workspace.Datasets)
                {
                    // A workspace W with datasets A and B adds A.Id and B.Id, each paired with W.
                    _datasetWorkspaces.Add(dataset.Id, (dataset, workspace));

                    foreach (var imageryType in dataset.ImageryTypes)
                    {
                        _imageryTypes.Add(imageryType.Id, imageryType);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the collection download jobs asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task AddCollectionDownloadJobsAsync()
        {
            // Queues one collections job per local dataset: two workspaces holding three and one
            // datasets yield four jobs. Nothing downloads until the caller awaits the mirror
            // manager.
            var localWorkspaces = await _storeManager.Store.GetLocalWorkspacesAsync();
            foreach (var localWorkspace in localWorkspaces)
            {
                var localDatasets = await _storeManager.Store.GetLocalDatasetsAsync(localWorkspace.Id);
                foreach (var localDataset in localDatasets)
                {
                    var collectionDownloadJobContext = new CollectionMirrorJobContext
                    {
                        WorkspaceName = localWorkspace.Name,
                        DatasetName = localDataset.Name,
                        LocalDatasetId = localDataset.Id
                    };
                    var job = new CollectionsMirrorJob(_clientProvider, _cacheProvider, _storeManager, collectionDownloadJobContext);
                    _mirrorManager.Add(job);
                }
            }
        }

        /// <summary>
        /// Adds the survey station download jobs asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task AddSurveyStationDownloadJobsAsync()
        {
            // Queues one survey station job per local workspace, each with an empty Category.
            var localWorkspaces = await _storeManager.Store.GetLocalWorkspacesAsync();
            foreach (var localWorkspace in localWorkspaces)
            {
                var surveyStationDownloadJobContext = new SurveyStationsMirrorJobContext
                {
                    WorkspaceName = localWorkspace.Name,
                    LocalWorkspaceId = localWorkspace.Id,
                    Category = string.Empty
                };
                var job = new SurveyStationsMirrorJob(_clientProvider, _cacheProvider, _storeManager, surveyStationDownloadJobContext);
                _mirrorManager.Add(job);
            }
        }

        /// <summary>
        /// Mirrors the images.
        /// </summary>
        /// <param name="mirrorContext">The mirror context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        private async Task MirrorImages(MirrorContext mirrorContext, CancellationToken cancellationToken)
        {
            // Both searches use the workspace, dataset and collection filters from the same
            // context. ToDictionary keys collections by Id and throws if the search returns the
            // same id twice.
            var collectionCollection = await GetCollectionsAsync(_clientProvider.Client, mirrorContext, cancellationToken);
            var collections = collectionCollection.ToDictionary(x => x.Id);

            var imagery = await GetImageryAsync(_clientProvider.Client, mirrorContext, cancellationToken);

            // These telemetry events bracket only the job creation measured by StopwatchHelper;
            // the image downloads happen later, when MirrorAsync awaits the mirror manager.
            TelemetryLogger.Instance?.LogEvent("Mirror.Images.Started", new Dictionary<string, string> { { "imagery", imagery.Length.ToString() } });
            await StopwatchHelper.MeasureAsync(
                async () =>
                {
                    await EnsureLocalDependeciesExistsAndCreateImageMirrorJobs(collections, imagery);
                },
                executionTime =>
                {
                    TelemetryLogger.Instance?.LogEvent("Mirror.Images.Stopped", new Dictionary<string, string>
                    {
                        {"imageryCount", imagery.Length.ToString()},
                        {"executionTime", executionTime.ToString()},
                    });
                });
        }
        
        /// <summary>
        /// Ensures the local dependecies exist and creates the image mirror jobs.
        /// </summary>
        /// <param name="collections">The collections.</param>
        /// <param name="imagery">The imagery.</param>
        /// <returns></returns>
        private async Task EnsureLocalDependeciesExistsAndCreateImageMirrorJobs(
            Dictionary<Guid, Pribevel.Shared.IO.Classes.Collection> collections, 
            IEnumerable<Imagery> imagery)
        {
            // Each imagery record gets its own try block, so a missing collection, dataset or
            // imagery type, or a store error, is logged and skipped while the remaining records
            // are still processed.
            foreach (var imagerie in imagery)
            {
                try
                {
                    // Resolution chain: imagery to collection by CollectionId, collection to
                    // dataset and workspace by DatasetId, and imagery to its type by
                    // ImageryTypeId.
                    var collection = collections[imagerie.CollectionId];
                    var (dataset, workspace) = _datasetWorkspaces[collection.DatasetId];
                    var imageryType = _imageryTypes[imagerie.ImageryTypeId];
                    await Sync(workspace, dataset, collection, imagerie, imageryType);
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
        }

        /// <summary>
        /// Gets the local workspace.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private async Task<LocalWorkspaceModel> GetLocalWorkspace(string name)
        {
            // A miss calls the store's get-or-create once and caches the result; later calls in
            // the same run with the same name return the cached model.
            if (!_localWorkspaces.TryGetValue(name, out var localWorkspaceModel))
            {
                localWorkspaceModel = await _storeManager.Store.GetOrCreateLocalWorkspaceAsync(name);
                _localWorkspaces.Add(name, localWorkspaceModel);
            }

            return localWorkspaceModel;
        }

        /// <summary>
        /// Gets the local dataset.
        /// </summary>
        /// <param name="workspaceId">The workspace identifier.</param>
        /// <param name="datasetName">Name of the dataset.</param>
        /// <returns></returns>
        private async Task<LocalDatasetModel> GetLocalDataset(Guid workspaceId, string datasetName)
        {
            // Keyed by the local workspace id plus the name, so equal dataset names in different
            // workspaces get separate entries.
            var key = $"{workspaceId}:{datasetName}";
            if (!_localDatasets.TryGetValue(key, out var localDatasetModel))
            {
                localDatasetModel = await _storeManager.Store.GetOrCreateLocalDatasetAsync(workspaceId, datasetName);
                _localDatasets.Add(key, localDatasetModel);
            }

            return localDatasetModel;
        }

        /// <summary>
        /// Gets the local collection.
        /// </summary>
        /// <param name="datasetId">The dataset identifier.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <returns></returns>
        private async Task<LocalCollectionModel> GetLocalCollection(Guid datasetId, string collectionName)
        {
            // Same cache pattern as datasets, scoped by the local dataset id.
            var key = $"{datasetId}:{collectionName}";
            if (!_localCollections.TryGetValue(key, out var localCollectionModel))
            {
                localCollectionModel = await _storeManager.Store.GetOrCreateLocalCollectionAsync(datasetId, collectionName);
                _localCollections.Add(key, localCollectionModel);
            }

            return localCollectionModel;
        }

        /// <summary>
        /// Gets the local type of the imagery.
        /// </summary>
        /// <param name="datasetId">The dataset identifier.</param>
        /// <param name="imageryType">Type of the imagery.</param>
        /// <returns></returns>
        private async Task<LocalImageryTypeModel> GetLocalImageryType(Guid datasetId, IImageryType imageryType)
        {
            // Keyed by name, not by the remote id. Two remote imagery types with one name in the
            // same dataset therefore share a local record, created with the first one's geometry
            // and content type.
            var key =$"{datasetId}:{imageryType.Name}";
            if (!_localImageryTypes.TryGetValue(key, out var localImageryTypeModel))
            {
                localImageryTypeModel = await _storeManager.Store.GetOrCreateLocalImageryTypeAsync(datasetId, imageryType.Name, imageryType.GeometryType, imageryType.ContentType, MergeStrategies.OverwriteTarget);
                _localImageryTypes.Add(key, localImageryTypeModel);
            }

            return localImageryTypeModel;
        }
        
        /// <summary>
        /// Gets the local type of the image.
        /// </summary>
        /// <param name="imageryTypeId">The imagery type identifier.</param>
        /// <param name="imageTypeName">Name of the image type.</param>
        /// <returns></returns>
        private async Task<LocalImageTypeModel> GetLocalImageType(Guid imageryTypeId, string imageTypeName)
        {
            // Scoped by the local imagery type id, so image type names only need to be unique
            // within one imagery type.
            var key = $"{imageryTypeId}:{imageTypeName}";
            if (!_localImageTypes.TryGetValue(key, out var localImageTypeModel))
            {
                localImageTypeModel = await _storeManager.Store.GetOrCreateLocalImageTypeAsync(imageryTypeId, imageTypeName);
                _localImageTypes.Add(key, localImageTypeModel);
            }

            return localImageTypeModel;
        }
        
        /// <summary>
        /// Syncs the specified workspace.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <param name="dataSet">The data set.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="imagery">The imagery.</param>
        /// <param name="imageryType">Type of the imagery.</param>
        /// <returns></returns>
        private async Task Sync(IWorkspace workspace, IDataset dataSet, Pribevel.Shared.IO.Classes.Collection collection, IImagery imagery, IImageryType imageryType)
        {
            // The order is required: each local parent's Id feeds the next lookup, workspace to
            // dataset, dataset to collection and to imagery type.
            var localWorkspace = await GetLocalWorkspace(workspace.Name);
            var localDataSet = await GetLocalDataset(localWorkspace.Id, dataSet.Name);
            var localCollecton = await GetLocalCollection(localDataSet.Id, collection.Name);
            var localImageryType = await GetLocalImageryType(localDataSet.Id, imageryType);

            // Maps remote image type ids to local image type models for this imagery only.
            // AddIfNotExists keeps the first entry if an id repeats.
            var localImageTypes = new Dictionary<Guid, LocalImageTypeModel>();

            foreach (var imageType in imageryType.ImageTypes)
            {
                var localImageType = await GetLocalImageType(localImageryType.Id, imageType.Name);
                localImageTypes.AddIfNotExists(imageType.Id, localImageType);
            }

            // Attribute definitions and their types are not cached, so the store is asked to get
            // or create them again for every imagery record of the same type.
            foreach (var definition in imageryType.AttributeDefinitions)
            {
                var localDefinition = await _storeManager.Store.GetOrCreateLocalAttributeDefinitionAsync(localImageryType.Id, definition.Name);
                foreach (var type in definition.AttributeTypes)
                {
                    await _storeManager.Store.GetOrCreateLocalAttributeTypeAsync(localDefinition.Id, type.Name, type.DataType);
                }
            }

            // Writes the imagery row under the PreferTarget strategy, marks it as Mirrored with no
            // upload error, and leaves ImageryDateUtc null. The returned Id links every image job
            // below to this row.
            var localImagery = await _storeManager.Store.UpdateOrCreateImageryAsync(
                new LocalImageryModel
                {
                    WorkspaceId = localWorkspace.Id,
                    DatasetId = localDataSet.Id,
                    CollectionId = localCollecton.Id,
                    ImageryTypeId = localImageryType.Id,
                    ImageryName = imagery.Name,
                    X = imagery.X,
                    Y = imagery.Y,
                    Z = imagery.Z,
                    StartDepth = imagery.StartDepth,
                    EndDepth = imagery.EndDepth,
                    AttributeValues = imagery.AttributeDefinitions.Map(),
                    ImageryDateUtc = null,
                    UploadStatus = ImageUploadingStatus.Mirrored,
                    UploadError = ImageUploadingError.None
                },
                MergeStrategies.PreferTarget);

            // One folder per workspace, dataset, collection and imagery type name under
            // ExportPath. It is created before any job that writes into it is queued.
            var mirrorDirectory = new MirrorDirectory(ExportPath, workspace.Name, dataSet.Name, collection.Name, imageryType.Name);
            mirrorDirectory.Create();

            // Download imagery here.
            foreach (var image in imagery.Images)
            {
                // An image whose type is not among the imagery type's ImageTypes throws. The
                // caller's catch logs it, but jobs for earlier images of this imagery stay queued
                // and the local rows written above remain.
                if (!localImageTypes.TryGetValue(image.ImageTypeId, out var localImageType))
                {
                    throw new Exception("Image type not found");
                }
                var imageryTarget = localImagery.ToTarget();
                // The target points at the local image type of this particular image.
                imageryTarget.ImageTypeTargetId = localImageType.Id;
                var job = new ImageMirrorJob(_clientProvider, _storeManager, _nativeSupport, new ImageMirrorJobData
                {
                    CollectionName = collection.Name,
                    ImageTypeName = localImageType.Name,
                    DirectoryProvider = mirrorDirectory,
                    GeometryType = imageryType.GeometryType,
                    Image = image,
                    ImageryTarget = imageryTarget,
                    LocalImageryId = localImagery.Id,
                    LocalImageTypeId = localImageType.Id,
                    RemoteImageryId = imagery.Id,
                    RemoteImageTypeId = image.ImageTypeId
                });
               
                // Only queued here; downloads run when MirrorAsync next awaits the mirror manager.
                _mirrorManager.Add(job);
            }

        }
        
        /// <summary>
        /// Gets the collections asynchronous.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception">There was an error retrieving collections.</exception>
        private static async Task<List<Pribevel.Shared.IO.Classes.Collection>> GetCollectionsAsync(IClient client, MirrorContext context, CancellationToken cancellationToken)
        {
            // A null, empty or whitespace CollectionName becomes "*" with match set to "like", so
            // the search is limited only by workspace and dataset names.
            const string NameFilterFallback = "*";
            var parameters = new CollectionQueryParameters
            {
                name = string.IsNullOrWhiteSpace(context.CollectionName) ? NameFilterFallback : context.CollectionName,
                workspacename = context.WorkspaceName,
                datasetname = context.DatasetName,
                match = "like"
            };
            var result = await client.SearchForCollection(parameters, cancellationToken);
            // If cancellation was requested, OperationCanceledException is thrown after the call
            // returns, before the result is inspected.
            cancellationToken.ThrowIfCancellationRequested();
            // Any code other than OK becomes a general Exception, which MirrorAsync catches and
            // logs, ending the image stage.
            if (result.Code != ResultCode.OK)
            {
                throw new Exception("There was an error retrieving collections.");
            }
            return result.Value;
        }

        /// <summary>
        /// Gets the imagery asynchronous.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception">There was an error retrieving imagery</exception>
        private static async Task<Imagery[]> GetImageryAsync(IClient client, MirrorContext context, CancellationToken cancellationToken)
        {
            // Unlike the collection search, CollectionName is passed as is, with no wildcard
            // fallback.
            var parameters = new ImageryQueryParameters
            {
                workspaceName = context.WorkspaceName,
                datasetName = context.DatasetName,
                collectionName = context.CollectionName,
                imageryTypeName = context.ImageryTypeName
            };
            var result = await client.SearchForImagery(parameters, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            if (result.Code != ResultCode.OK)
            {
                throw new Exception("There was an error retrieving imagery");
            }
            // Copied to an array so Length can feed telemetry and the records can be enumerated
            // afterwards.
            return result.Value.ToArray();
        }

        #region IDisposable Support
        /// <summary>
        /// The disposed value
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribes before disposing the mirror manager, so no status event reaches
                    // this instance during or after its disposal.
                    _mirrorManager.OnJobStatusChanged -= OnJobStatusChanged;
                    _mirrorManager.Dispose();
                }

                // Set even when disposing is false, although no unmanaged cleanup runs in that
                // case.
                disposedValue = true;
            }
        }

        //This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // This class declares no finalizer itself; the call still covers a derived class that
            // adds one.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Exception and Event Tracking

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public void LogException(Exception ex)
        {
            // Does nothing when no TelemetryLogger instance exists.
            TelemetryLogger.Instance?.LogException(ex);
        }

        /// <summary>
        /// Logs an event with name and an empty property dictionary.
        /// </summary>
        /// <param name="name">The name.</param>
        public void LogEvent(string name)
        {
            // Sends the event with an empty property dictionary rather than null.
            var properties = new Dictionary<string, string>();
            TelemetryLogger.Instance?.LogEvent(name, properties);
        }
        #endregion

    }
}
