/*
 * Keeps an ordered, observable list of image view models for the imagery target in the user's
 * settings, and keeps it in step with the store. The constructor takes a snapshot of the target
 * and subscribes to settings changes and event-service messages, and each subscribed handler does
 * its work on the main thread. LoadImages rebuilds the whole list from the store. Save, delete and
 * sync events then patch single items, and InsertImage keeps the list ordered by start depth for
 * trace-geometry imagery or by capture time otherwise. SelectedImageId and LastImageAdded each
 * track one image and are reset when that image leaves the list, and Dispose removes both
 * subscriptions.
 */
using Acr.UserDialogs;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Store;
using Pribevel.Store.Events;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Pribevel.Mobile.Core.Messaging.SyncingStoppedMessage;

namespace Pribevel.Mobile.Core.Services
{
    public class ImagesService : IDisposable, IImagesService
    {
        /// <summary>
        /// Raised after a load, after each InsertImage, and when items leave the list through the
        /// delete or retarget paths; status-only updates, imagery updates, Clear and SelectImage do
        /// not raise it.
        /// </summary>
        public event EventHandler ImagesChanged;

        private readonly IProfileService _profileService;
        private readonly IStoreProvider _storeProvider;
        private readonly IEventService _eventService;
        private readonly IAlertMessage _alertService;
        /// <summary>
        /// Snapshot compared with the next settings snapshot in OnUserSettingsChanged to decide
        /// whether the list must be rebuilt.
        /// </summary>
        private ImageryTarget _currentTarget;

        /// <summary>
        /// Backing list for Images; callers only see it read-only, so every change goes through
        /// this class.
        /// </summary>
        private readonly ObservableCollection<ImageItemViewModel> _images = new ObservableCollection<ImageItemViewModel>();
        private bool _disposedValue;
        private bool _isLoading;
        /// <summary>
        /// Set when LoadImages is called during a running load, so that one more load runs once the
        /// current one ends.
        /// </summary>
        private bool _reloadPending;
        /// <summary>
        /// Set by LoadImages from the imagery type; chooses the sort key used by both SortImages
        /// and InsertImage.
        /// </summary>
        private bool _imageryIsTraceGeometry;

        public ImagesService(IProfileService profileService, IStoreProvider storeProvider, IEventService eventService, IAlertMessage alertService)
        {
            _profileService = profileService;
            _storeProvider = storeProvider;
            _eventService = eventService;
            _alertService = alertService;

            // The read-only wrapper passes on every change made to _images, so views bound to
            // Images follow the list.
            Images = new ReadOnlyObservableCollection<ImageItemViewModel>(_images);

            _profileService.UserSettingsChanged += OnUserSettingsChanged;

            _currentTarget = _profileService.UserSettings.Target.Clone();

            // Messages can arrive on any thread; queueing each handler with
            // BeginInvokeOnMainThread means the collection and view models are only changed on the
            // main thread, and the async handlers are started without being awaited.
            _eventService.Subscribe<SyncingStartedMessage>(this, msg => MainThread.BeginInvokeOnMainThread(async () => await OnSyncingStarted()));
            _eventService.Subscribe<SyncingStoppedMessage>(this, msg => MainThread.BeginInvokeOnMainThread(async () => await OnSyncingStopped(msg)));

            _eventService.Subscribe<ImagerySavedEvent>(this, msg => MainThread.BeginInvokeOnMainThread(() => OnImagerySaved(msg)));
            _eventService.Subscribe<ImageSavedEvent>(this, msg => MainThread.BeginInvokeOnMainThread(() => OnImageSaved(msg)));
            _eventService.Subscribe<ImagesDeletedEvent>(this, msg => MainThread.BeginInvokeOnMainThread(async () => await OnImageRemoved(msg)));

            _eventService.Subscribe<UploadProgressEvent>(this, msg => MainThread.BeginInvokeOnMainThread(async () => await OnUploadProgressEvent(msg)));
        }

        private void OnUserSettingsChanged(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The old snapshot is kept before replacing it, so the comparison sees both the
                // previous and the new target.
                var oldTarget = _currentTarget;
                _currentTarget = _profileService.UserSettings.Target.Clone();

                // Only collection, image type or imagery type changes rebuild the list; depth,
                // position, workspace or dataset changes alone leave it as is.
                if (ShouldRefresh(oldTarget, _currentTarget))
                {
                    Clear();
                    // Not awaited; the load continues on later main-thread callbacks, and the
                    // _isLoading guard covers overlapping calls.
                    LoadImages();
                }
            });
        }

        private static bool ShouldRefresh(ImageryTarget oldTarget, ImageryTarget newTarget)
        {
            // For example, moving to another depth in the same collection and types gives false,
            // while picking another image type gives true.
            return oldTarget.CollectionTargetId != newTarget.CollectionTargetId ||
                oldTarget.ImageTypeTargetId != newTarget.ImageTypeTargetId ||
                oldTarget.ImageryTypeTargetId != newTarget.ImageryTypeTargetId;
        }

        private async Task OnSyncingStarted()
        {
            await UpdateImageStatuses();
        }

        private async Task OnSyncingStopped(SyncingStoppedMessage msg)
        {
            await UpdateImageStatuses();

            // The stop message carries an error text only when syncing failed; an empty or blank
            // one shows no alert.
            if (!string.IsNullOrWhiteSpace(msg.ErrorMessage))
            {
                _alertService.LongAlert($"Error while syncing {msg.ErrorMessage}");
            }
        }

        private async Task UpdateImageStatuses()
        {
            if (_storeProvider.Store != null)
            {
                // Iterates a copy, because each await lets other main-thread handlers add or
                // remove items, which would break enumeration of _images itself.
                var images = _images.ToArray();

                foreach (var image in images)
                {
                    // One store query per image, one after another; images no longer in the store
                    // keep their current statuses.
                    var localImage = await _storeProvider.Store.GetLocalImageByIdAsync(image.Id);
                    if (localImage != null)
                    {
                        image.Status = localImage.UploadStatus.ToSyncStatus();
                        image.ErrorCode = localImage.UploadError.ToSyncError();

                        if (localImage.Imagery != null)
                        {
                            image.ImageryStatus = localImage.Imagery.UploadStatus.ToSyncStatus();
                            image.ImageryErrorCode = localImage.Imagery.UploadError.ToSyncError();
                        }
                    }
                }
            }
        }

        private async Task OnUploadProgressEvent(UploadProgressEvent e)
        {
            // Statuses are refreshed only when an upload starts or stops, not on intermediate
            // progress reports.
            if (e.IsStarting || e.IsStopped)
            {
                await UpdateImageStatuses();
            }

            // When an upload stops with a message, the error alert is shown instead of "Sync
            // Finished".
            if (e.HasMessage)
            {
                _alertService.LongAlert($"Error while syncing {e.Message}");
            }
            else if (e.IsStopped)
            {
                _alertService.LongAlert("Sync Finished");
            }
        }

        /*
         * As long as a camera image is still being downloaded, the LocalImageModel.Status will be CustomerImageStatusId.Downloading.
         * When the camera image upload is finished and local image saved, the status will changed to CustomerImageStatusId.Downloaded and the
         * ImageSavedMessage will be sent out. Therefore, when the message is recieved, download has finished and we do not have to check
         * the status.
         */
        private void OnImageSaved(ImageSavedEvent msg)
        {
            var existingImage = _images.FirstOrDefault(x => x.Id == msg.Image.ImageId);

            if (existingImage == null)
            {
                // An image not yet in the list is ignored unless its collection, imagery type and
                // image type all match the current target.
                if (msg.Image.Imagery.CollectionId != _profileService.UserSettings.Target.CollectionTargetId ||
                    msg.Image.Imagery.ImageryTypeId != _profileService.UserSettings.Target.ImageryTypeTargetId ||
                    msg.Image.ImageTypeId != _profileService.UserSettings.Target.ImageTypeTargetId)
                {
                    return;
                }
            }

            if (existingImage != null)
            {
                // Statuses are updated before the target check, even for an item that is about to
                // be removed.
                existingImage.Status = msg.Image.UploadStatus.ToSyncStatus();
                existingImage.ErrorCode = msg.Image.UploadError.ToSyncError();
                if (msg?.Image?.Imagery != null)
                {
                    existingImage.ImageryStatus = msg.Image.Imagery.UploadStatus.ToSyncStatus();
                    existingImage.ImageryErrorCode = msg.Image.Imagery.UploadError.ToSyncError();
                }


                // Reinserting only when the depth changed keeps the list ordered without moving
                // items whose sort position cannot have changed; InsertImage then raises
                // ImagesChanged.
                if (TargetIdentifiersMatch(msg.Image))
                {
                    var itemChanged = UpdateImageViewModel(existingImage, msg.Image);
                    if (itemChanged)
                    {
                        _images.Remove(existingImage);
                        InsertImage(existingImage);
                    }
                }
                else
                {
                    // we changed back to a different target and do not show this image in the list anymore.
                    _images.Remove(existingImage);
                    // The removed item must not stay selected or remembered as last added, since
                    // callers look those ids up in the list.
                    ClearSelectedImageForId(existingImage.Id);
                    ClearLastImageAddedForId(existingImage.Id);
                    ImagesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                // Taken before the insert so the selection can move to the new item; null when
                // nothing is selected.
                var oldSelectedItem = _images.FirstOrDefault(x => x.Id == SelectedImageId);

                var item = CreateImageViewModel(msg.Image);
                // Only new images from save events set LastImageAdded; LoadImages never does.
                LastImageAdded = item.Id;
                InsertImage(item);

                // check if the image we inserted was loaded from the repository at our target depth and no newer image
                // was captured at the same depth (eg after returning from viewing an image).
                if (item.DataIsEqual(oldSelectedItem))
                {
                    // The new item was created unselected, so SelectImage toggles it on and clears
                    // Selected on every other item, including the old selected one.
                    SelectImage(item.Id);
                }
            }
        }

        private void OnImagerySaved(ImagerySavedEvent msg)
        {
            // Matches by imagery id and updates only the first view model found.
            var existingImage = _images.FirstOrDefault(x => x?.Image?.Imagery.Id == msg?.Imagery?.Id);

            existingImage?.UpdateFromImagery(msg.Imagery);
        }

        private async Task OnImageRemoved(ImagesDeletedEvent msg)
        {
            // Ids not in the list are ignored; if none match, no depth adjustment, save or event
            // follows.
            var deletedImages = _images.Where(x => msg.ImageIds.Contains(x.Id)).ToList();

            if (deletedImages.Count > 0)
            {
                foreach (var image in deletedImages)
                {
                    _images.Remove(image);
                    ClearSelectedImageForId(image.Id);
                    ClearLastImageAddedForId(image.Id);

                    if (image.Id == LastImageAdded)
                    {
                        ClearLastImageAddedId();
                    }
                }

                // when we delete images, we jump back
                var target = _profileService.UserSettings.Target.Clone();
                // With auto increment, the store moves the cloned target's depths using the
                // profile's interval and direction settings; otherwise the clone is saved back as
                // taken.
                if (_profileService.ActiveProfile.UseAutoIncrement)
                {
                    await _storeProvider.Store.AdjustTargetToNextDepth(new AdjustTargetDepthSettings
                    {
                        Target = target,
                        DefaultInterval = _profileService.ActiveProfile.DefaultInterval,
                        IncrementStartAndEndDepths = _profileService.ActiveProfile.IncrementStartAndEndDepth,
                        IncrementUp = _profileService.ActiveProfile.AutoIncrementUp,
                    });
                }
          

                // The awaits above let the user switch targets meanwhile; the depth and position
                // are saved only if all five target ids still match.
                if (TargetIdentifiersMatch(target))
                {
                    await _profileService.SaveUserSettings(settings =>
                    {
                        settings.Target.StartDepth = target.StartDepth;
                        settings.Target.EndDepth = target.EndDepth;
                        settings.Target.X = target.X;
                        settings.Target.Y = target.Y;
                        settings.Target.Z = target.Z;
                        settings.Target.ImageryName = target.ImageryName;
                    });
                }

                ImagesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool TargetIdentifiersMatch(LocalImageModel image)
        {
            var target = _profileService.UserSettings.Target;

            // Compares three ids; workspace and dataset are not part of this check.
            return image.Imagery.ImageryTypeId == target.ImageryTypeTargetId &&
                image.ImageTypeId == target.ImageTypeTargetId &&
                image.Imagery.CollectionId == target.CollectionTargetId;
        }

        private bool TargetIdentifiersMatch(ImageryTarget target)
        {
            var currentTarget = _profileService.UserSettings.Target;

            // Compares all five ids, unlike the image overload, which compares three.
            return target.WorkspaceTargetId == currentTarget.WorkspaceTargetId &&
                target.DatasetTargetId == currentTarget.DatasetTargetId &&
                target.ImageryTypeTargetId == currentTarget.ImageryTypeTargetId &&
                target.ImageTypeTargetId == currentTarget.ImageTypeTargetId &&
                target.CollectionTargetId == currentTarget.CollectionTargetId;
        }

        public ReadOnlyObservableCollection<ImageItemViewModel> Images { get; }

        /// <summary>
        /// Resets selection and last-added before emptying the list; raises no ImagesChanged.
        /// </summary>
        public void Clear()
        {
            ClearSelectedImageId();
            ClearLastImageAddedId();

            _images.Clear();
        }

        /// <summary>
        /// Guid.Empty means no image is selected.
        /// </summary>
        public Guid SelectedImageId { get; private set; }

        /// <summary>
        /// Toggles the given image: for example, calling it twice with the same id selects then
        /// deselects it, leaving Guid.Empty; an id not in the list deselects everything.
        /// </summary>
        public void SelectImage(Guid imageId)
        {
            SelectedImageId = Guid.Empty;

            //set them all (because the are now all selectable w/ dragging.)
            foreach (var image in _images.ToArray())
            {
                if (image.Id == imageId)
                {
                    var wasSelectedPreviously = image.Selected;
                    image.Selected = !image.Selected;

                    SelectedImageId = wasSelectedPreviously ? Guid.Empty : imageId;
                }        
                else
                {
                    image.Selected = false;
                }
            }
        }

        private void ClearSelectedImageForId(Guid id)
        {
            if (SelectedImageId == id)
            {
                ClearSelectedImageId();
            }
        }

        private void ClearSelectedImageId()
        {
            SelectedImageId = Guid.Empty;
        }

        private void ClearLastImageAddedForId(Guid id)
        {
            if (LastImageAdded == id)
            {
                ClearLastImageAddedId();
            }
        }

        public Guid LastImageAdded { get; private set; }

        public void ClearLastImageAddedId()
        {
            LastImageAdded = Guid.Empty;
        }

        public async Task LoadImages()
        {
            // Guards against overlapping loads. A second call while one runs returns without
            // loading and without raising ImagesChanged, and a reload starts when the running load ends.
            if (_isLoading)
            {
                _reloadPending = true;
                return;
            }

            _isLoading = true;

            // Cleared before the target check, so an incomplete target leaves the list empty but
            // still raises ImagesChanged.
            _images.Clear();

            try
            {
                var target = _profileService.UserSettings.Target;

                // All five target ids must be set; otherwise no store query is made.
                if (!target.WorkspaceTargetId.IsEmpty() &&
                    !target.DatasetTargetId.IsEmpty() &&
                    !target.CollectionTargetId.IsEmpty() &&
                    !target.ImageryTypeTargetId.IsEmpty() &&
                    !target.ImageTypeTargetId.IsEmpty())
                {
                    var store = _storeProvider.Store;

                    var lookupImageryType = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(target.ImageryTypeTargetId);
                    // False when the imagery type is not found, so such lists sort by capture
                    // time.
                    _imageryIsTraceGeometry = lookupImageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Trace;

                    var images = await store.GetLocalImagesByTargetAsync(new ImageryTarget
                    {
                        WorkspaceTargetId = target.WorkspaceTargetId,
                        DatasetTargetId = target.DatasetTargetId,
                        CollectionTargetId = target.CollectionTargetId,
                        ImageryTypeTargetId = target.ImageryTypeTargetId,
                        ImageTypeTargetId = target.ImageTypeTargetId,
                    });

                    // Sorted once here; later single inserts keep this order through InsertImage.
                    foreach (var imageViewModel in SortImages(images.Select(image => CreateImageViewModel(image)), _imageryIsTraceGeometry))
                    {
                        _images.Add(imageViewModel);
                    }
                }
            }
            finally
            {
                _isLoading = false;

                // The flag is reset first so the rerun passes the guard; the rerun clears _images
                // before its first await, so the event below follows that clearing.
                if (_reloadPending)
                {
                    _reloadPending = false;
                    // Not awaited, like the call in OnUserSettingsChanged.
                    LoadImages();
                }
            }

            // Not reached if the store calls throw, because the exception leaves after the finally
            // block.
            ImagesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void InsertImage(ImageItemViewModel image)
        {
            // Finds the last item with a smaller key and inserts after it. For depths [10, 20, 30]
            // a new 20 lands at index 1, ahead of the existing 20; if no item is smaller,
            // IndexOf(null) gives -1 and the image goes first.
            var previousImage = _images.LastOrDefault(x => _imageryIsTraceGeometry
                ? x.StartDepth < image.StartDepth
                : x.CaptureTimestampUtc < image.CaptureTimestampUtc);

            var insertAtIndex = _images.IndexOf(previousImage) + 1;

            if (insertAtIndex == _images.Count)
            {
                _images.Add(image);
            }
            else
            {
                _images.Insert(insertAtIndex, image);
            }

            ImagesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a view model with lookup names, falling back to fixed text, and an image source
        /// that reads pixel data from the store only when asked.
        /// </summary>
        private ImageItemViewModel CreateImageViewModel(LocalImageModel image)
        {
            var store = _storeProvider.Store;

            var viewModel = new ImageItemViewModel(_eventService, image);
            viewModel.ImageryTypeName = store.Lookups.Get(viewModel.Image.Imagery.ImageryTypeId, "No Imagery Type").Text;
            viewModel.ImageTypeName = store.Lookups.Get(viewModel.Image.ImageTypeId, "No Image Type").Text;
            viewModel.ImageData = new StoreDatabaseImageSource(async () =>
            {
                return await store.GetMultibandImageAsync(viewModel.Image);
            });
            // Keeps the selection mark when the list is rebuilt and the selected image is loaded
            // again.
            viewModel.Selected = SelectedImageId == viewModel.Id;

            return viewModel;
        }

        private bool UpdateImageViewModel(ImageItemViewModel viewModel, LocalImageModel image)
        {
            var store = _storeProvider.Store;

            // Compared before UpdateFromImage runs, so the old depths on the view model are what
            // is checked.
            var isMeasurementDepthChanged = image.Imagery.StartDepth != viewModel.StartDepth ||
                image.Imagery.EndDepth != viewModel.EndDepth;

            viewModel.UpdateFromImage(image);
            viewModel.ImageryTypeName = store.Lookups.Get(image.Imagery.ImageryTypeId, "No Imagery Type").Text;
            viewModel.ImageTypeName = store.Lookups.Get(image.ImageTypeId, "No Image Type").Text;
            // A new image source replaces the old one, so the changed image is read from the store
            // again.
            viewModel.ImageData = new StoreDatabaseImageSource(async () =>
            {
                return await store.GetMultibandImageAsync(viewModel.Image);
            });

            return isMeasurementDepthChanged;
        }

        private static IEnumerable<ImageItemViewModel> SortImages(IEnumerable<ImageItemViewModel> items, bool sortByDepth)
        {
            // OrderBy is stable, so images with equal keys keep the order the store returned them
            // in.
            return sortByDepth ? items.OrderBy(x => x.StartDepth) : items.OrderBy(x => x.CaptureTimestampUtc);
        }

        /// <summary>
        /// Only managed subscriptions are released; later calls do nothing because of
        /// _disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _eventService.Unsubscribe(this);

                    _profileService.UserSettingsChanged -= OnUserSettingsChanged;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; the call still follows the usual dispose pattern for
            // derived types.
            GC.SuppressFinalize(this);
        }
    }
}
