/*
 * Coordinates a device sync: downloading cloud profiles and mirroring store data, uploading local
 * imagery, optionally cleaning up uploaded images, and reporting progress through published
 * messages. Three flags share the state: _syncing blocks pending-count updates while Sync runs,
 * _downloading stops MirrorAsync from re-entering, and _uploading follows upload progress events
 * so the started message goes out once per upload. Sync runs mirror, upload and cleanup in that
 * order, then always recomputes the pending-imagery count.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Store;
using Pribevel.Utils;
using Pribevel.Store.Events;
using Pribevel.Profiles;
using Pribevel.Telemetry;
using Pribevel.Store.Mirror;
using System.Linq;
using Pribevel.Store.Models;
using System;

namespace Pribevel.Mobile.Core.Services
{
    public class SyncService : ISyncService, IDisposable
    {
        private readonly IEventService _eventService;
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private readonly IStoreMirrorManager _storeMirrorManager;
        private readonly IUploadService _uploadService;
        private readonly ICloudProfileMirrorService _cloudProfileMirrorService;

        private bool _syncing;
        private bool _uploading;
        private bool _downloading;
        private string _lastErrorMessage;

        public bool CleanupInProgress { get => _storeProvider?.Store?.IsCleanupInProgress ?? false; }
        /// <summary>
        /// Reports false whenever the upload service is null, even if a mirror download is running.
        /// </summary>
        public bool SyncInProgress { get => _uploadService is not null && (_uploadService.IsUploading || _uploading || _downloading); }

        public SyncService(IEventService eventService, IStoreProvider storeProvider, IProfileService profileService,
            IStoreMirrorManager storeMirrorManager, IUploadService uploadService, ICloudProfileMirrorService cloudProfileMirrorService)
        {
            _eventService = eventService;
            _storeProvider = storeProvider;
            _profileService = profileService;
            _storeMirrorManager = storeMirrorManager;
            _uploadService = uploadService;
            _cloudProfileMirrorService = cloudProfileMirrorService;

            _storeProvider.StoreChanged += StoreChanged;
            // If the profile service or active profile is null, the negated nullable stays null
            // and the setting falls back to false.
            _uploadService.CreateCloudCollections = (!_profileService?.ActiveProfile?.OnlyUploadWhenCollectionExists) ?? false;

            _eventService.Subscribe<UploadProgressEvent>(this, e => OnUploadProgressEvent(e));
            _eventService.Subscribe<CleanupEvent>(this, e => OnCleanupEvent(e));
        }

        private void StoreChanged(object sender, System.EventArgs e)
        {
            // A store switch clears both progress flags so state from the previous store cannot
            // block or misreport new work.
            _uploading = false;
            _downloading = false;
        }

        private void OnUploadProgressEvent(UploadProgressEvent e)
        {
            // Only the first starting event publishes SyncingStartedMessage; further starting
            // events are ignored until a stopped event clears the flag.
            if (!_uploading && e.IsStarting)
            {
                _uploading = true;
                _eventService.Publish(new SyncingStartedMessage(this));
            }

            if (_uploading && e.IsStopped)
            {
                _uploading = false;
            }
        }

        private void OnCleanupEvent(CleanupEvent e)
        {
            // Events for a cleanup still running publish nothing; a finished one reports its error
            // text or a success text.
            if (!e.IsRunning)
            {
                if (e.ErrorOccured)
                {
                    _eventService.Publish(new CleanupMessage(e.ErrorMessage));
                }
                else
                {
                    _eventService.Publish(new CleanupMessage("Cleanup Finished"));
                }
            }
        }

        public async Task Sync(bool automated, bool runCleanup)
        {
            // Set first so pending-count updates triggered during the sync return early.
            _syncing = true;
            DeviceDisplay.KeepScreenOn = true;

            try
            {
                // A manual sync downloads first, including collections; an automated sync only
                // uploads.
                if (!automated)
                {
                    await MirrorAsync(true);
                }

                // Exceptions from upload or cleanup reach the caller once the finally block has
                // run, unlike MirrorAsync, which swallows its own.
                await _uploadService.UploadAsync();

                if (runCleanup)
                {
                    await _storeProvider.Store.RunUploadedImagesCleanupAsync();
                }
            }
            finally
            {
                _syncing = false;
                DeviceDisplay.KeepScreenOn = false;
                // _syncing is cleared just above so this call is not skipped by its own guard.
                await UpdatePendingImageryUploadCountAsync();
            }
        }

        public async Task UpdatePendingImageryUploadCountAsync()
        {
            if (_syncing)
            {
                return;
            }

            if (_storeProvider.Store is not null)
            {
                // An image counts if it or its parent imagery is uploadable or awaiting
                // validation, and counting distinct imagery ids means two pending images of one
                // imagery count as 1.
                int count = (await _storeProvider.Store.GetAllLocalImagesAsync())
                        .Where(i => i.UploadStatus.IsUploadable() || i.UploadStatus.AwaitingValidation() || i.Imagery.UploadStatus.IsUploadable() || i.Imagery.UploadStatus.AwaitingValidation())
                        .Select(x => x.Imagery.Id)
                        .Distinct()
                        .Count();

                _eventService.Publish(new UnsyncedImageryCountMessage(this, count));
            }
        }

        public async Task MirrorAsync(bool includeCollections)
        {
            // A call while a download is running returns at once, with no started or stopped
            // message.
            if (_downloading)
            {
                return;
            }

            _downloading = true;
            // Reset so a successful run publishes a stopped message with a null error.
            _lastErrorMessage = null;

            try
            {
                _eventService.Publish(new SyncingStartedMessage(this));
                await _cloudProfileMirrorService.DownloadCloudProfiles();

                // Collections are mirrored only when requested and the active profile uses cloud
                // collections.
                await _storeMirrorManager.MirrorAsync(new MirrorContext
                {
                    MirrorUserContext = true,
                    MirrorSurveyStations = true,
                    MirrorCollections = includeCollections && _profileService.ActiveProfile.UseCloudCollections
                });
            }
            catch (Exception e)
            {
                // The error is logged and kept for the stopped message rather than rethrown.
                _lastErrorMessage = e.Message;
                TelemetryLogger.Instance.LogException(e);
            }
            finally
            {
                _downloading = false;
                // Always published, pairing the started message even after a failure.
                _eventService.Publish(new SyncingStoppedMessage(this, _lastErrorMessage));
            }
        }

        public async Task Cleanup()
        {
            try
            {
                // On success this method publishes nothing itself; only failures produce a message
                // here.
                await _storeProvider.Store.RunUploadedImagesCleanupAsync();
            }
            catch (Exception e)
            {
                _lastErrorMessage = e.Message;
                TelemetryLogger.Instance.LogException(e);
                _eventService.Publish(new CleanupMessage("Cleanup Failed"));
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only records that disposal happened; no subscriptions are removed.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
