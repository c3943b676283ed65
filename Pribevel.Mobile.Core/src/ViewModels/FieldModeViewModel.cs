/*
 * Drives the field camera screen: it shows an image number, tracks the collection's maximum depth
 * and changes the photo button text once that depth is reached. Initialize reads the active
 * profile and the target imagery type first. ViewAppeared then subscribes to image-saved,
 * volume-button and depth-update events, each handled on the main thread. ViewDisappearing drops
 * those subscriptions and restores orientation and the menu gesture. The capture itself is
 * delegated to TakePhotoAction, which is assigned from outside.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Events;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class FieldModeViewModel : MvxViewModel
    {
        private readonly IEventService _eventService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;

        /// <summary>
        /// The source depends on the flags Initialize sets. Linear (trace) imagery with the
        /// profile's show-count option derives the number from the target depths. Linear imagery
        /// without that option shows the start depth itself. Any other imagery shows the count of
        /// saved images accepted here. Before Initialize runs, the flags start as true and false,
        /// so the start depth is shown.
        /// </summary>
        public double? ImageCount =>
            _IsTraceImagery
                ? _FieldModeShowCount
                    ? GetCalculatedImageCountFromDepthValues(UserSettings?.Target?.StartDepth,
                        UserSettings?.Target?.EndDepth)
                    : UserSettings?.Target?.StartDepth
                : _ImageCount;

        public UserSettings UserSettings => _profileService.UserSettings;

        private double? _maxDepth;
        public double? MaxDepth
        {
            get => _maxDepth;
            private set => SetProperty(ref _maxDepth, value);
        }

        /// <summary>
        /// Set while Done is closing the view. Both commands and the volume buttons check it, so
        /// nothing starts a capture or a second close during navigation.
        /// </summary>
        private bool _isNavigating;
        private bool IsNavigating
        {
            get => _isNavigating;
            set => SetProperty(ref _isNavigating, value);
        }

        /// <summary>
        /// True when the start depth lands on or passes the collection's max depth.
        /// </summary>
        public bool MaxDepthExceeded =>
            MaxDepth != null && UserSettings?.Target?.StartDepth != null &&
            UserSettings.Target.StartDepth >= MaxDepth;

        /// <summary>
        /// Example: a start depth of 50 with MaxDepth 50 gives true, so the button reads "End of
        /// Hole". MaxDepth stays null until a saved image for the collection loads it, so the text
        /// starts as "Take Next Photo".
        /// </summary>
        public string TakePhotoText => MaxDepthExceeded ? "End of Hole" : "Take Next Photo";


        public ICommand DoneCommand { get; }

        public ICommand TakePhotoCommand { get; }

        public ImageItemViewModel CurrentImage { get; private set; } = new ImageItemViewModel();

        public bool ShowPreviewSurface { get; private set; } = true;
        private bool _IsTraceImagery = true;

        public FieldModeViewModel(IMvxNavigationService navigationService,
            IEventService eventService,
            IStoreProvider storeProvider,
            IProfileService profileService)
        {
            _eventService = eventService;
            _navigationService = navigationService;
            _storeProvider = storeProvider;
            _profileService = profileService;

            // Saved-image events with an earlier capture time than this are ignored, so images
            // taken before the screen opened don't update it.
            _CheckTimeUTC = DateTimeOffset.UtcNow;

            DoneCommand = new MvxCommand(async () => await Done(), () => !IsNavigating);
            TakePhotoCommand = new MvxCommand(async () => await TakePhotoAction?.Invoke(), () => !IsNavigating);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var profile = _profileService.ActiveProfile;

            // Disable live preview if autofocus is disabled
            ShowPreviewSurface = !profile.InternalCameraSettings.ContainsKey("AutoFocus")
                                 || profile.InternalCameraSettings["AutoFocus"].IsTrue;
            await RaisePropertyChanged(nameof(ShowPreviewSurface));

            // If the target is missing, the lookup still runs. A null result counts as non-linear,
            // so ImageCount falls back to the saved-image counter.
            var lit = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(
                UserSettings?.Target?.ImageryTypeTargetId ?? Guid.Empty);

            _IsTraceImagery = lit != null && lit.GeometryType == LocalImageryTypeModel.GeometryTypes.Linear;
            _FieldModeShowCount = profile.FieldModeShowCount;
            await RaisePropertyChanged(nameof(ImageCount));
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Called to subscribe and update UI elements with each new snapshot that is saved
            _eventService.Subscribe<ImageSavedEvent>(this,
                msg => { InvokeOnMainThread(async () => { await OnSnapshotSavedMessage(msg); }, true); });

            // Both volume keys act as a shutter. They go through OnVolumeButtonPressed so the
            // navigating check applies.
            _eventService.Subscribe<VolumeUpMessage>(this,
                msg => { InvokeOnMainThread(async () => { await OnVolumeButtonPressed(); }, true); });

            _eventService.Subscribe<VolumeDownMessage>(this,
                msg => { InvokeOnMainThread(async () => { await OnVolumeButtonPressed(); }, true); });

            _eventService.Subscribe<ProfileDepthsUpdatedMessage>(this,
                msg => { InvokeOnMainThread(async () => { await OnProfileDepthsUpdatedMessage(); }, true); });
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            RaisePropertyChanged(nameof(CurrentImage));
            RaisePropertyChanged(nameof(ImageCount));

            // Locks the screen to portrait and disables the menu swipe. HomeViewModel listens for
            // MenuGestureMessage, and ViewDisappearing sends the opposite values.
            _eventService.Publish(new RequestOrientationMessage(this,
                RequestOrientationMessage.OrientationOption.Portrait));

            _eventService.Publish(new MenuGestureMessage(this, false));
        }

        public override void ViewDisappearing()
        {
            // Removes every subscription this instance made in ViewAppeared.
            _eventService.Unsubscribe(this);
            _eventService.Publish(new RequestOrientationMessage(this,
                RequestOrientationMessage.OrientationOption.Unspecified));
            _eventService.Publish(new MenuGestureMessage(this, true));

            base.ViewDisappearing();
        }

        public Func<Task> TakePhotoAction { get; set; }

        private DateTimeOffset _CheckTimeUTC;
        private int _ImageCount;
        private bool _FieldModeShowCount;

        private async Task OnSnapshotSavedMessage(ImageSavedEvent msg)
        {
            // Only handle this if it was for the current collection
            var currentCollectionId = UserSettings.Target.CollectionTargetId;
            if (msg.Image.Imagery.CollectionId != currentCollectionId)
            {
                return;
            }

            // This fixes the issue with the image showing as null in the thumbnail,
            // but doesn't fix the issue of image count incrementing twice.
            var check = msg.Image.Imagery.CollectionId != Guid.Empty
                        && msg.Image.CaptureTimestampUtc >= _CheckTimeUTC;
            if (!check)
            {
                return;
            }

            // Moves the cut-off forward, so later events must carry a capture time at or after
            // this moment.
            _CheckTimeUTC = DateTimeOffset.UtcNow;
            var store = _storeProvider.Store;

            var viewModel = new ImageItemViewModel(_eventService, msg.Image);
            viewModel.ImageryTypeName = store.Lookups.Get(viewModel.Image.Imagery.ImageryTypeId, "No Imagery Type").Text;
            viewModel.ImageTypeName = store.Lookups.Get(viewModel.Image.ImageTypeId, "No Image Type").Text;
            // The image bytes are fetched from the store through this delegate only when the
            // source asks for them.
            viewModel.ImageData = new Helper.StoreDatabaseImageSource(
                async () => await store.GetMultibandImageAsync(viewModel.Image));

            CurrentImage = viewModel;
            // Counts only images that passed both checks above. This counter feeds ImageCount for
            // non-linear imagery.
            _ImageCount++;

            // MaxDepth is reloaded from the collection's settings attributes after each accepted
            // image. If the collection isn't found, the previous value is kept.
            var model = await _storeProvider.Store.GetLocalCollectionByIdAsync(currentCollectionId);

            if (model != null)
            {
                MaxDepth = model.AttributeValues.GetDoubleAttribute(
                    CollectionAttributeTypes.CollectionSettingsDefinition, CollectionAttributeTypes.MaxDepthType);
            }

            await RaisePropertyChanged(nameof(CurrentImage));
            await RaisePropertyChanged(nameof(ImageCount));
        }

        private async Task OnVolumeButtonPressed()
        {
            if (IsNavigating)
            {
                return;
            }

            await TakePhotoAction?.Invoke();
        }

        private async Task OnProfileDepthsUpdatedMessage()
        {
            // A depth change affects the derived count, the end-of-hole check and the button text,
            // so all three are re-raised.
            await RaisePropertyChanged(nameof(ImageCount));
            await RaisePropertyChanged(nameof(MaxDepthExceeded));
            await RaisePropertyChanged(nameof(TakePhotoText));
        }

        private async Task Done()
        {
            IsNavigating = true;

            await _navigationService.Close(this);

            IsNavigating = false;
        }

        /// <summary>
        /// Divides the start depth by the span between start and end, rounded up. Example: start 3
        /// and end 5 give a span of 2, and 3 / 2 = 1.5 is returned as 2. Equal depths, or both
        /// missing, give a span of 0 and return 0 instead of dividing.
        /// </summary>
        private static double GetCalculatedImageCountFromDepthValues(double? startDepth, double? endDepth)
        {
            var sd = startDepth ?? 0;
            var d = endDepth ?? 0;
            var step = Math.Abs(d - sd);

            return Math.Ceiling(step == 0 ? 0.0 : sd / step);
        }
    }
}
