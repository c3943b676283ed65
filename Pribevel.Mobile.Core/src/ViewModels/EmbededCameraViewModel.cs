/*
 * Drives the embedded camera capture screen. Shutter presses from TakePhotoCommand or the volume
 * keys go to a PhotoTaker, which saves images to the store. The store's ImageSavedEvent then
 * updates CurrentImage, the shot count, the collection's maximum depth and the title. Event
 * subscriptions and the camera's TakePhoto hook exist only between the view appearing and
 * disappearing. When ConfirmCapture is called with the captured bytes, it lets the user accept or
 * reject the shot outside field mode and cancels the capture on rejection.
 */
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Pribevel.Imaging;
using Xamarin.Essentials;
using System.Windows.Input;
using MvvmCross.Navigation;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using System.IO;
using System.Runtime.CompilerServices;
using Pribevel.Utils;
using MvvmCross.Commands;

using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;

using Pribevel.Store.Events;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class EmbededCameraViewModelParameter
    {
        /// <summary>
        /// Copied to FieldMode in Prepare. Field mode skips the capture confirmation screen.
        /// </summary>
        public bool IsFieldMode { get; set; }
    }

    public class EmbededCameraViewModel : MvxViewModel<EmbededCameraViewModelParameter>
    {
        readonly IEventService _eventService;
        readonly IMvxNavigationService _navigationService;
        readonly IStoreProvider _storeProvider;
        readonly IProfileService _profileService;

        private readonly PhotoTaker photoTaker;

        /// <summary>
        /// True while ConfirmCapture runs, so the page keeps its portrait orientation request while
        /// it disappears behind the confirmation screen.
        /// </summary>
        bool _isConfirming = false;

        /// <summary>
        /// Path chosen once in the constructor by GetLogFile.
        /// </summary>
        string _CameraLogFile;
        public string CameraLogFile
        {
            get { return _CameraLogFile; }
        }

        /// <summary>
        /// Counts the saved images accepted by OnSnapshotSavedMessage during this page's lifetime.
        /// </summary>
        int _ImageCount = 0;
        /// <summary>
        /// Starts true until Initialize looks up the target imagery type, so ImageCount shows the
        /// start depth before then.
        /// </summary>
        bool _IsTraceImagery = true;

        bool _FieldModeShowCount = false;

        public double? ImageCount
        {
            get
            {
                // For trace imagery the value is depth based. It is the
                // GetCalculatedImageCountFromDepthValues result when _FieldModeShowCount is set,
                // and the target start depth otherwise. Other imagery shows the _ImageCount
                // counter.
                if (_IsTraceImagery)
                {
                    if (_FieldModeShowCount)
                    {
                        return GetCalculatedImageCountFromDepthValues(UserSettings?.Target?.StartDepth, UserSettings?.Target?.EndDepth);
                    }
                    else
                    {
                        return UserSettings?.Target?.StartDepth;
                    }
                    
                }
                else
                {
                    return _ImageCount;
                }
            }

        }

        public UserSettings UserSettings => _profileService.UserSettings;

        Pribevel.Cameras.Mobile.EmbededCamera _camera;

        /// <summary>
        /// Images captured before this time are ignored. It starts at construction and moves
        /// forward with each accepted image.
        /// </summary>
        DateTimeOffset _CheckTimeUTC;

        public ImageItemViewModel CurrentImage { get; private set; } = new ImageItemViewModel();

        bool _fieldMode;
        public bool FieldMode
        {
            get => _fieldMode;
            private set => SetProperty(ref _fieldMode, value);
        }

        double? _maxDepth;

        public double? MaxDepth
        {
            get => _maxDepth;
            private set => SetProperty(ref _maxDepth, value);
        }

        bool _camEnabled = true;
        public bool CamEnabled
        {
            get => _camEnabled;
            set
            {
                SetProperty(ref _camEnabled, value);
                // Raising the command property makes bindings read it again, so its CanExecute,
                // which includes CamEnabled, is evaluated again.
                RaisePropertyChanged(() => this.TakePhotoCommand);
            }
        }

        string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        bool _isNavigating;
        bool IsNavigating
        {
            get => _isNavigating;
            set => SetProperty(ref _isNavigating, value);
        }

        /// <summary>
        /// Read straight from the active profile, with no change notification of their own.
        /// </summary>
        public bool IsDefaultRotation => _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Default;
        public bool IsPortraitRotation => _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Portrait;
        public bool IsLandscapeRotation => _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Landscape;

        public bool ShowPreviewSurface { get; private set; } = true;

        /// <summary>
        /// The delegate held here when the view appears is handed to the camera. A later assignment
        /// has no effect until the next appearing.
        /// </summary>
        public Func<Task> TakePhotoAction { get; set; }

        /// <summary>
        /// True when the start depth lands on or passes the collection's maximum depth.
        /// </summary>
        public bool MaxDepthExceeded
        {
            get
            {
                if (MaxDepth != null &&
                    UserSettings?.Target?.StartDepth != null &&
                    UserSettings.Target.StartDepth >= MaxDepth)
                {
                    return true;
                }
                return false;
            }
        }

        public string TakePhotoText
        {
            get
            {
                // With MaxDepth 50 and a start depth of 50 or more, the text is 'End of Hole'.
                // With no MaxDepth yet, it stays 'Take Next Photo'.
                return MaxDepthExceeded ? "End of Hole" : "Take Next Photo";
            }
        }

        public EmbededCameraViewModel(
            IMvxNavigationService navigationService,
            IEventService eventService,
            IStoreProvider storeProvider,
            IProfileService profileService,
            IAppConfiguration configuration)
        {
            _eventService = eventService;
            _navigationService = navigationService;
            _CameraLogFile = GetLogFile(configuration.DataFolder);
            _storeProvider = storeProvider;
            _profileService = profileService;

            _CheckTimeUTC = DateTimeOffset.UtcNow;

            // The title is built from the current target settings before any image is saved.
            UpdateTitle();

            // The no-prompt camera initialiser does nothing here: this taker uses the embedded
            // camera, whose live view is this page.
            photoTaker = new PhotoTaker(
                () => Task.FromResult<ICamera>(null),
                storeProvider,
                profileService
            );

            // Both commands are blocked while Done is closing the page. The shutter also needs
            // CamEnabled.
            DoneCommand = new MvxAsyncCommand(async () => await Done(), () => !IsNavigating);

            TakePhotoCommand = new MvxCommand(async () => await photoTaker.TakePhotoAndSave(), () => !IsNavigating && CamEnabled);
        }

        public IMvxAsyncCommand DoneCommand { get; }

        public ICommand TakePhotoCommand { get; }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Each permission is requested only if its current status is not Granted. The four
            // checks run one after another, so any prompts appear in this order.
            var storage = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (storage != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.Camera>();
            }

            var location = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (location != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            var storageRead = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storageRead != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            var storageWrite = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (storageWrite != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            var profile = _profileService.ActiveProfile;
            await RaisePropertyChanged(() => ShowPreviewSurface);

            // With no target imagery type the id is Guid.Empty. A null lookup result makes
            // _IsTraceImagery false, so ImageCount uses the shot counter.
            var lit = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(UserSettings?.Target?.ImageryTypeTargetId ?? Guid.Empty);
            // As in field mode, only linear imagery shows the depth instead of the shot count.
            _IsTraceImagery = lit != null && lit.GeometryType == LocalImageryTypeModel.GeometryTypes.Linear;

            await RaisePropertyChanged(() => ImageCount);
        }

        public override void Prepare(EmbededCameraViewModelParameter parameter)
        {
            FieldMode = parameter.IsFieldMode;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Handlers are keyed by this instance, which ViewDisappearing uses to drop them all.
            // Each handler moves to the main thread before touching bound properties.
            _eventService.Subscribe<ImageSavedEvent>(this, msg => { InvokeOnMainThread(async () => await OnSnapshotSavedMessage(msg)); });

            _eventService.Subscribe<VolumeUpMessage>(this, msg => InvokeOnMainThread(async () => await OnVolumeButtonPressed()));
            _eventService.Subscribe<VolumeDownMessage>(this, msg => InvokeOnMainThread(async () => await OnVolumeButtonPressed()));
            _eventService.Subscribe<ProfileDepthsUpdatedMessage>(this, msg => { InvokeOnMainThread(async () => await OnProfileDepthsUpdatedMessage()); });
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // The camera is looked up each time the page appears. If the registered entry is not
            // an EmbededCamera, _camera keeps its earlier value.
            if (CameraManagerInstance.Current["MobileEmbeded"] is EmbededCamera camera)
            {
                _camera = camera;
                _camera.TakePhoto = TakePhotoAction;
            }

            RaisePropertyChanged(nameof(CurrentImage));
            RaisePropertyChanged(nameof(ImageCount));
            // Portrait is requested on every appearing. It is released to Unspecified on
            // disappearing unless a confirmation is in progress.
            _eventService.Publish(new RequestOrientationMessage(this, RequestOrientationMessage.OrientationOption.Portrait));
        }

        public override void ViewDisappearing()
        {
            // Clearing the hook stops the camera from calling into this page while it is hidden.
            _camera.TakePhoto = null;
            _eventService.Unsubscribe(this);

            if (!_isConfirming)
            {
                _eventService.Publish(new RequestOrientationMessage(this, RequestOrientationMessage.OrientationOption.Unspecified));
            }

            base.ViewDisappearing();
        }


        async Task OnSnapshotSavedMessage(ImageSavedEvent msg)
        {
            var collectionID = UserSettings.Target.CollectionTargetId;

            // Only images for the current target collection, with a non-empty collection id and
            // captured at or after the check time, are counted. Others, including images saved
            // before this page opened, are ignored.
            if (
                msg.Image.Imagery.CollectionId == collectionID
                && msg.Image.Imagery.CollectionId != Guid.Empty
                && msg.Image.CaptureTimestampUtc >= _CheckTimeUTC)
            {
                _CheckTimeUTC = DateTimeOffset.UtcNow; // Multiple bands, will pick initial only, avoid overlap where Image B is capture before Image A is complete.

                var store = _storeProvider.Store;

                var viewModel = new ImageItemViewModel(_eventService, msg.Image);
                // Missing lookups fall back to placeholder text.
                viewModel.ImageryTypeName = store.Lookups.Get(viewModel.Image.Imagery.ImageryTypeId, "No Imagery Type").Text;
                viewModel.ImageTypeName = store.Lookups.Get(viewModel.Image.ImageTypeId, "No Image Type").Text;
                // The image data is supplied as a delegate that loads the multiband image from the
                // store.
                viewModel.ImageData = new Helper.StoreDatabaseImageSource(async () => await store.GetMultibandImageAsync(viewModel.Image));
                CurrentImage = viewModel;
                _ImageCount++;

                var collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(collectionID);
                if (collection != null)
                {
                    // The maximum depth is re-read from the collection's attributes on every
                    // accepted image, so changed collection settings take effect after the next
                    // shot.
                    MaxDepth = collection.AttributeValues.GetDoubleAttribute(CollectionAttributeTypes.CollectionSettingsDefinition, CollectionAttributeTypes.MaxDepthType);
                }

                await RaisePropertyChanged(() => CurrentImage);
                await RaisePropertyChanged(() => ImageCount);

                UpdateTitle();
            }
        }

        async Task OnVolumeButtonPressed()
        {
            if (!IsNavigating)
            {
                // A volume key acts as the shutter.
                if (TakePhotoCommand.CanExecute(null))
                {
                    TakePhotoCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Depth changes affect the trace count, the end-of-hole check and the button text, so all
        /// three are raised again.
        /// </summary>
        async Task OnProfileDepthsUpdatedMessage()
        {
            await RaisePropertyChanged(() => ImageCount);
            await RaisePropertyChanged(() => MaxDepthExceeded);
            await RaisePropertyChanged(() => TakePhotoText);
        }

        async Task Done()
        {
            // Blocks DoneCommand while the page is closing.
            IsNavigating = true;
            await _navigationService.Close(this);

            IsNavigating = false;
        }

        string GetLogFile(string dataFolder)
        {
            string logPath = Path.Combine(dataFolder, "logs");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            // With no existing log files, nextIndex stays 0.
            int nextIndex = 0;
            int max = 15;   // max number of old log files to keep (up to this number)

            // Every slot from 0 to 14 is scanned. The next index follows the most recently written
            // file and wraps to 0 after 14. For example, if file 14 is the newest, index 0 is
            // reused and its file is deleted.
            DateTime newestWrite = DateTime.MinValue;
            for (int i = 0; i < max; i++)
            {
                string filePath = Path.Combine(logPath, $"mobile_capture-{i}.log");
                if (File.Exists(filePath))
                {
                    DateTime writeTime = File.GetLastWriteTimeUtc(filePath);
                    // On equal write times the later slot wins. Files 2 and 5 written at the same
                    // time give nextIndex 6.
                    if (writeTime >= newestWrite)
                    {
                        newestWrite = writeTime;
                        nextIndex = (i + 1) % max;
                    }
                }
            }
            string logFile = Path.Combine(logPath, $"mobile_capture-{nextIndex}.log");

            // The reused slot is emptied so this session's log does not mix with an older one.
            // Only the path is returned; no file is created here.
            if (File.Exists(logFile))
            {
                File.Delete(logFile);
            }
            return logFile;
        }

        /// <summary>
        /// Divides the start depth by the span between the depths and rounds up. Start 3 and end 5
        /// give 3 / 2 = 1.5, returned as 2. Equal depths, or both null, give 0 instead of a
        /// division by zero.
        /// </summary>
        static double GetCalculatedImageCountFromDepthValues(double? startDepth, double? endDepth)
        {
            var startValue =  startDepth ?? 0;
            var endValue = endDepth ?? 0;
            var endStartDif = Math.Abs(endValue - startValue);
            var imageCount = endStartDif == 0 ? 0 : startValue / endStartDif;

            return Math.Ceiling(imageCount);
        }

        public async Task<bool> ConfirmCapture(byte[] img)
        {
            bool takePhoto = true;
            _isConfirming = true;
            // In field mode no confirmation screen is shown and the shot is kept.
            if (!FieldMode)
            {
                var param = new ConfirmCaptureViewModelParameter
                {
                    IsFieldMode = FieldMode,
                    ImageData = img
                };
                takePhoto = await _navigationService.Navigate<ConfirmCaptureViewModel, ConfirmCaptureViewModelParameter, bool>(param);
            }

            if (!takePhoto)
            {
                // A rejected shot is cancelled on the PhotoTaker.
                photoTaker.CancelCapture();
            }

            _isConfirming = false;
            return takePhoto;
        }

        void UpdateTitle()
        {
            string title = "";
            bool showMessage = false;

            // Builds '<name>: <start> - <end> (<image type>)' and drops the missing parts. Name
            // BH1, depths 10 and 12 and image type Core give 'BH1: 10 - 12 (Core)'. Without a name
            // the result is '10 - 12 (Core)'.
            if (!string.IsNullOrWhiteSpace(UserSettings?.Target?.ImageryName))
            {
                title += UserSettings?.Target?.ImageryName;
                showMessage = true;
            }

            if (UserSettings?.Target?.StartDepth != null && UserSettings?.Target?.EndDepth != null)
            {
                if (showMessage)
                {
                    title += ": ";
                }

                title += $"{UserSettings?.Target?.StartDepth} - {UserSettings?.Target?.EndDepth}";
            }

            if (UserSettings?.Target?.ImageTypeTargetId != null)
            {
                // The null default means an unknown image type id adds nothing to the title.
                var imageType = _storeProvider.Store.Lookups.Get(UserSettings.Target.ImageTypeTargetId, null)?.Text;

                if (!string.IsNullOrWhiteSpace(imageType))
                {
                    title += $" ({imageType})";
                }
            }

            Title = title;
        }
    }
}
