/*
 * Runs one upload pass from the local store to the cloud by turning filtered local workspaces,
 * collections, imageries and images into jobs on a shared IUploadManager, then asking it to upload
 * them. UploadAsync guards against re-entry and being offline, creates a fresh cancellation
 * source, and calls DoUpload. DoUpload runs the stages in a fixed order: collections, then new
 * imagery with its images, then leftover images of imagery already in the cloud, then an optional
 * check of remote images. A shared images-by-imagery dictionary links the stages, and entries
 * consumed by one stage are removed before the next one reads it. Job status events from the
 * upload manager are re-raised to this class's subscribers until Dispose unhooks them.
 */
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Store.Services;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Utils.Services;

namespace Pribevel.Store.Uploading
{
    public class StoreUploadManager : IStoreUploadManager, IDisposable
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IUploadManager _uploadManager;
        private readonly INativeSupport _nativeSupport;
        private readonly IImageMetadataService _metadataService;
        private readonly IBase64Service _base64Service;
        private readonly IAuthorisationService _authorisationService;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Set once by Dispose. After that, UploadAsync and Cancel throw ObjectDisposedException.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Re-raised from the wrapped upload manager through JobStatusChanged, so subscribers see
        /// status changes for every job this class queues.
        /// </summary>
        public event UploadJobStatusChanged OnJobStatusChanged;

        /// <summary>
        /// True only between the start of the try block in UploadAsync and its finally, which
        /// clears it even when the run fails or is cancelled.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Replaced at the start of each run, so Cancel only affects a run in progress; a source
        /// cancelled before a run starts is discarded by the next UploadAsync.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public StoreUploadManager(
            IStoreProvider storeManager,
            IUploadManager uploadManager,
            INativeSupport nativeSupport,
            IPribevelClientProvider clientProvider,
            IImageMetadataService metadataService,
            IBase64Service base64Service,
            IAuthorisationService authorisationService,
            ICacheProvider cacheProvider,
            IUserContextProvider userContextProvider,
            IAppConfiguration appConfiguration)
        {
            _storeProvider = storeManager;
            _uploadManager = uploadManager;
            _nativeSupport = nativeSupport;
            _clientProvider = clientProvider;
            _metadataService = metadataService;
            _base64Service = base64Service;
            _authorisationService = authorisationService;
            _cacheProvider = cacheProvider;
            _userContextProvider = userContextProvider;
            _appConfiguration = appConfiguration;

            // This subscription stays in place until Dispose(true) removes it.
            _uploadManager.OnJobStatusChanged += JobStatusChanged;
        }

        /// <summary>
        /// Passes the job and status straight through; if nobody has subscribed, the
        /// null-conditional call does nothing.
        /// </summary>
        private void JobStatusChanged(IUploadJob job, IUploadJobStatus status)
        {
            OnJobStatusChanged?.Invoke(job, status);
        }

        /// <summary>
        /// Uses default options; which stages run then depends on the defaults of AllowUpload and
        /// CheckForRemoteUploadedImages.
        /// </summary>
        public Task<bool> UploadAsync() => UploadAsync(new StoreUploadManagerOptions());

        public async Task<bool> UploadAsync(StoreUploadManagerOptions options)
        {
            ThrowIfDisposed();

            // A second call during a run returns false at once, without logging or touching the
            // running pass.
            if (IsRunning)
            {
                return false;
            }

            // When offline, nothing is queued and no start or stop event is logged.
            if (!_nativeSupport.IsOnline)
            {
                return false;
            }

            IsRunning = true;
            LogEvent("Upload.Started");

            try
            {
                // A new source gives this run its own token, which Cancel trips through
                // _tokenSource.
                _tokenSource = new CancellationTokenSource();
                return await DoUpload(options, _tokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as false rather than thrown; any other exception is
                // logged to telemetry and also yields false.
                return false;
            }
            catch (Exception ex)
            {
                TelemetryLogger.Instance?.LogException(ex);
                return false;
            }
            finally
            {
                LogEvent("Upload.Stopped");
                IsRunning = false;
            }
        }

        private async Task<bool> DoUpload(StoreUploadManagerOptions options, CancellationToken cancellationToken)
        {
            // One filter service is built per run and passed to every stage, so all stages see the
            // same filter from the options.
            var filterService = new StoreFilterService(_storeProvider);
            await filterService.SetFilter(options.Filter);

            if (options.AllowUpload)
            {
                // Both lookups are built before any job is queued. The later stages depend on them
                // and on the order of the calls below.
                var workspacesByDatasetId = await GetWorkspacesByDataset(filterService);
                cancellationToken.ThrowIfCancellationRequested();

                var imagesLookup = await GetImagesByImagery(filterService);
                cancellationToken.ThrowIfCancellationRequested();

                // Only collections that own at least one image group in the lookup get a
                // collection job in UploadCollections.
                var collectionsWithUploadableImages = GetCollectionsWithUploadableImages(imagesLookup);
                cancellationToken.ThrowIfCancellationRequested();

                await UploadCollections(filterService, workspacesByDatasetId, collectionsWithUploadableImages, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // This stage removes each imagery it handles from imagesLookup, so the next stage
                // only sees groups whose imagery was not queued here.
                await UploadNewImageryWithImages(filterService, imagesLookup, workspacesByDatasetId, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                await UploadImagesForExistingCloudImagery(imagesLookup, workspacesByDatasetId, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Runs even when AllowUpload is false. Its own try/catch absorbs cancellation and
            // errors, so DoUpload still returns true after it.
            if (options.CheckForRemoteUploadedImages)
            {
                await CheckForRemoteUploadedImages(filterService, cancellationToken);
            }

            return true;
        }

        /// <summary>
        /// Trips both this run's token, which stops the stage loops, and the upload manager's own
        /// cancellation for jobs already running.
        /// </summary>
        public void Cancel()
        {
            ThrowIfDisposed();
            _tokenSource.Cancel();
            _uploadManager.Cancel();
        }

        private void LogEvent(string name)
        {
            // The event is sent with an empty property set; only the name varies.
            var properties = new Dictionary<string, string>();
            TelemetryLogger.Instance?.LogEvent(name, properties);
        }

        /// <summary>
        /// Maps each filtered dataset id to the name of its workspace, which is the key passed to
        /// IsAuthorised. A dataset id seen twice would make Add throw, and UploadAsync would then
        /// log it and return false.
        /// </summary>
        private async Task<Dictionary<Guid, string>> GetWorkspacesByDataset(IStoreFilterService filterService)
        {
            var workspacesByDatasetId = new Dictionary<Guid, string>();
            var uploadableWorkspaces = (await _storeProvider.Store.GetLocalWorkspacesAsync()).Where(x => filterService.ApplyFilter(x));

            foreach (var workspace in uploadableWorkspaces)
            {
                var datasets = (await _storeProvider.Store.GetLocalDatasetsAsync(workspace.Id))
                    .Where(x => filterService.ApplyFilter(x));

                foreach (var dataset in datasets)
                {
                    workspacesByDatasetId.Add(dataset.Id, workspace.Name);
                }
            }

            return workspacesByDatasetId;
        }

        /// <summary>
        /// Takes the CollectionId of the first image in each group. Groups built by
        /// GetImagesByImagery are never empty, and all images in a group share one imagery.
        /// </summary>
        private HashSet<Guid> GetCollectionsWithUploadableImages(Dictionary<Guid, List<LocalImageModel>> imagesByImagery)
        {
            var hashset = new HashSet<Guid>();
            foreach (var images in imagesByImagery.Values)
            {
                var firstImage = images.FirstOrDefault();
                hashset.Add(firstImage.Imagery.CollectionId);
            }

            return hashset;
        }

        private async Task UploadCollections(
            IStoreFilterService filterService,
            Dictionary<Guid, string> workspacesByDataset,
            HashSet<Guid> collectionsWIthImages,
            CancellationToken cancellationToken)
        {
            // A collection needs both to pass the filter and to be in the set of collections that
            // have uploadable images.
            var collections = (await _storeProvider.Store.GetAllLocalCollectionsAsync()).Where(x => filterService.ApplyFilter(x) && collectionsWIthImages.Contains(x.Id));
            cancellationToken.ThrowIfCancellationRequested();

            foreach (var collection in collections)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Collections whose dataset is missing from the map are never queued, because the
                // authorisation check is only reached through it.
                if (workspacesByDataset.TryGetValue(collection.DatasetId, out string workspaceName))
                {
                    if (await _authorisationService.IsAuthorised(workspaceName))
                    {
                        _uploadManager.Add(new CollectionUploadJob(_clientProvider, _storeProvider, _authorisationService, collection.Id));
                    }
                }
            }

            // Starts the upload manager once, after all collection jobs have been queued.
            await _uploadManager.UploadAsync();
        }

        private async Task UploadNewImageryWithImages(
            IStoreFilterService filterService,
            Dictionary<Guid, List<LocalImageModel>> imagesLookup,
            Dictionary<Guid, string> workspacesByDataset,
            CancellationToken cancellationToken)
        {
            // Only imageries whose own status is uploadable are considered here; images of other
            // imageries are left for the later stage.
            var imageries = (await _storeProvider.Store.GetAllLocalImageriesAsync()).Where(x => filterService.ApplyFilter(x) && x.UploadStatus.IsUploadable());
            cancellationToken.ThrowIfCancellationRequested();

            foreach (var imagery in imageries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The authorisation check applies only when the dataset is in the map; otherwise
                // the imagery goes on to the lookup check below.
                if (workspacesByDataset.TryGetValue(imagery.DatasetId, out var workspaceName))
                {
                    if (!await _authorisationService.IsAuthorised(workspaceName))
                    {
                        continue;
                    }
                }

                // Imagery with no images in the lookup is not queued. Example: imagery with 3
                // images, 2 of them uploadable, gets 1 imagery job followed by 2 image jobs.
                if (imagesLookup.TryGetValue(imagery.Id, out List<LocalImageModel> images) && images.Count > 0)
                {
                    _uploadManager.Add(new ImageryUploadJob(_clientProvider, _storeProvider, _authorisationService, imagery.Id));
                    var imagesToUpload = images.Where(x => x.UploadStatus.IsUploadable());

                    foreach (var image in imagesToUpload)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        _uploadManager.Add(new ImageUploadJob(_clientProvider, _storeProvider, _metadataService, _base64Service, _authorisationService, _appConfiguration, image.ImageId));
                    }

                    // Removing the entry keeps UploadImagesForExistingCloudImagery from queuing
                    // these images a second time.
                    imagesLookup.Remove(imagery.Id);

                    // Uploads run once per imagery, so the imagery job and its image jobs go
                    // through the manager together.
                    await _uploadManager.UploadAsync();
                }
            }
        }

        private async Task UploadImagesForExistingCloudImagery(
            Dictionary<Guid, List<LocalImageModel>> imagesLookup,
            Dictionary<Guid, string> workspacesByDataset,
            CancellationToken cancellationToken)
        {
            // Only the groups left in the lookup are read here, that is images whose imagery was
            // not uploadable or not handled above.
            foreach (var images in imagesLookup.Values)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The imagery of the first image stands for the whole group. If it is null, the
                // authorisation check is skipped.
                var imagery = images.Select(x => x.Imagery).FirstOrDefault();

                if (imagery != null)
                {
                    if (workspacesByDataset.TryGetValue(imagery.DatasetId, out var workspaceName))
                    {
                        if (!await _authorisationService.IsAuthorised(workspaceName))
                        {
                            continue;
                        }
                    }
                }

                // The group may hold images that were included only because their imagery was
                // uploadable; the status filter keeps just the images that are uploadable
                // themselves.
                var imagesToUpload = images.Where(x => x.UploadStatus.IsUploadable());

                foreach (var image in imagesToUpload)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    _uploadManager.Add(new ImageUploadJob(_clientProvider, _storeProvider, _metadataService, _base64Service, _authorisationService, _appConfiguration, image.ImageId));
                }
            }

            // One upload call covers the jobs queued for all remaining groups.
            await _uploadManager.UploadAsync();
        }

        /// <summary>
        /// Errors here are logged and swallowed, and cancellation just ends the loop, so this stage
        /// never fails the run.
        /// </summary>
        private async Task CheckForRemoteUploadedImages(IStoreFilterService filterService, CancellationToken cancellationToken)
        {
            try
            {
                var imagesGrouped = await GetRemoteUploadImagesByImagery(filterService);
                foreach (var group in imagesGrouped)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var image in group.Value)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Each remote image gets one CloudImageExistsJob, and the jobs of one
                        // imagery run together in the UploadAsync call below.
                        _uploadManager.Add(new CloudImageExistsJob(_clientProvider, _cacheProvider, _userContextProvider, _storeProvider, _base64Service, image.ImageId));
                    }

                    await _uploadManager.UploadAsync();

                    // Re-reads every image of the imagery after the jobs have run, because those
                    // jobs may have changed their statuses.
                    var allImages = await _storeProvider.Store.GetAllImagesAsync(
                        new ImageQueryModel
                        {
                            ImageryId = group.Key
                        });

                    // One mirrored or uploaded image is enough to mark the whole imagery Uploaded
                    // with no error.
                    if (allImages.Any(x => x.UploadStatus.IsMirroredOrUploaded()))
                    {
                        await _storeProvider.Store.UpdateImageryStatusAsync(group.Key, UploadingStatus.Uploaded, UploadingError.None);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                TelemetryLogger.Instance?.LogException(ex);
            }
        }

        /// <summary>
        /// Groups filtered images with a remote status by imagery id, ordered by capture time
        /// within each group.
        /// </summary>
        private async Task<Dictionary<Guid, List<LocalImageModel>>> GetRemoteUploadImagesByImagery(IStoreFilterService filterService)
        {
            return (await _storeProvider.Store.GetAllLocalImagesAsync())
                .Where(x => filterService.ApplyFilter(x) && x.UploadStatus.IsRemote())
                .GroupBy(x => x.Imagery.Id)
                .ToDictionary(
                    x => x.Key,
                    images => images.OrderBy(x => x.CaptureTimestampUtc).ToList());
        }

        /// <summary>
        /// An image is included if it is uploadable itself or its imagery is uploadable. The result
        /// is keyed by imagery id, and each list is ordered by CaptureTimestampUtc.
        /// </summary>
        private async Task<Dictionary<Guid, List<LocalImageModel>>> GetImagesByImagery(IStoreFilterService filterService)
        {
            return (await _storeProvider.Store.GetAllLocalImagesAsync())
                .Where(x => filterService.ApplyFilter(x) && (x.UploadStatus.IsUploadable() || x.Imagery.UploadStatus.IsUploadable()))
                .GroupBy(x => x.Imagery.Id)
                .ToDictionary(
                    x => x.Key,
                    images => images.OrderBy(x => x.CaptureTimestampUtc).ToList());
        }
        private void ThrowIfDisposed()
        {
            // Guards the public entry points, but not event forwarding or stages already running.
            if (_disposedValue)
            {
                throw new ObjectDisposedException(nameof(StoreUploadManager));
            }
        }

        /// <summary>
        /// Repeat calls do nothing. Only a call with disposing set to true cancels pending uploads
        /// and unhooks the event subscription made in the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _uploadManager.Cancel();
                    _uploadManager.OnJobStatusChanged -= JobStatusChanged;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Finalisation is suppressed; the class declares no finalizer of its own.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
