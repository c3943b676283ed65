/*
 * Edits the active profile's settings and runs a photo cleanup. Initialize reads the connected
 * scanner's name and copies the profile's values into bindable properties. While the view is
 * shown, cleanup events are handled. On disappearing, the edited values are written back unless
 * the profile is read-only, the subscription is dropped and the view model closes itself. Camera
 * options come from the profile's InternalCameraSettings entries "FStop", "LensFocusDistance" and
 * "AutoFocus", and missing entries fall back to empty values, or to on for auto focus. A cleanup
 * result is shown as a message that a one-shot timer hides after 3.5 seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store.Events;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class SettingsViewModel : MvxNavigationViewModel
    {
        private readonly IAppConfiguration _configuration;

        private readonly IProfileService _profileService;
        private readonly IEventService _eventService;
        private readonly ISyncService _syncService;
        private readonly INeoSpectraScanner _neoSpectraScanner;
        private bool _SettingsReadOnly;
        private bool _UseInternalCamera;
        private bool _UseInternalCameraNoPrompt;
        private bool _UseImageGallery;
        private bool _UseNeoSpectraScanner;
        private bool _FieldModeShowCount;
        private bool _FieldModeShowDepth;
        private bool _FieldModeAutoExposureOn;

        private bool _preventCreateCloudCollections;
        private bool _UseDefaultInterval;
        private double? _DefaultInterval;
        public int _KeepSyncedPhotoCount;
        private string _CleanupMessage;
        private bool _CleanupShow;
        private bool _AutoFocus;
        private string _FStopValue;
        private string _LensFocusDistanceValue;
        private bool _useCloudCollections;
        private bool _allowCollectionCreation;
        private bool _useAutoIncrement;
        private bool _incrementStartAndEndDepth;
        private bool _defaultCameraOrientation;
        private bool _portraitCameraOrientation;
        private bool _landscapeCameraOrientation;
        private System.Threading.Timer _timer;
        private String _neoSpectraScannerName;

        public bool SettingsReadOnly

        {
            get { return _SettingsReadOnly; }
            set { SetProperty(ref _SettingsReadOnly, value); }
        }

        public bool UseInternalCamera
        {
            get { return _UseInternalCamera; }
            set { SetProperty(ref _UseInternalCamera, value); }
        }

        public bool UseInternalCameraNoPrompt
        {
            get { return _UseInternalCameraNoPrompt; }
            set { SetProperty(ref _UseInternalCameraNoPrompt, value); }
        }

        public bool ShowFieldMode
        {
            // Field-mode options are hidden on iOS and shown on every other platform.
            get { return Device.RuntimePlatform != Device.iOS; }
        }

        public bool UseImageGallery
        {
            get { return _UseImageGallery; }
            set { SetProperty(ref _UseImageGallery, value); }
        }

        public bool UseNeoSpectraScanner
        {
            get { return _UseNeoSpectraScanner; }
            set { SetProperty(ref _UseNeoSpectraScanner, value); }
        }

        public bool FieldModeShowCount
        {
            get { return _FieldModeShowCount; }
            set { SetProperty(ref _FieldModeShowCount, value); }
        }

        public bool FieldModeShowDepth
        {
            get { return _FieldModeShowDepth; }
            set { SetProperty(ref _FieldModeShowDepth, value); }
        }

        public bool FieldModeAutoExposureOn
        {
            get { return _FieldModeAutoExposureOn; }
            set { SetProperty(ref _FieldModeAutoExposureOn, value); }
        }

        public bool PreventCreateCloudCollections
        {
            get { return _preventCreateCloudCollections; }
            set { SetProperty(ref _preventCreateCloudCollections, value); }
        }

        public bool UseDefaultInterval
        {
            get { return _UseDefaultInterval; }
            set { SetProperty(ref _UseDefaultInterval, value); }
        }

        public double? DefaultInterval
        {
            get { return _DefaultInterval; }
            set { SetProperty(ref _DefaultInterval, value); }
        }

        public int KeepSyncedPhotoCount
        {
            get
            {
                return _KeepSyncedPhotoCount;
            }
            set
            {
                // Rounds to the nearest multiple of the configured increment, then caps it at the
                // configured maximum. With an increment of 10, 47 becomes 4.7, which rounds to 5
                // and gives 50. The value 45 becomes 4.5, which Math.Round's default to-even rule
                // rounds to 4, giving 40. Multiplying by 1.0 forces floating-point division so the
                // fraction is not truncated.
                var newValue = Convert.ToInt32(Math.Round((value * 1.0) / _configuration.DefaultNumberOfImagesIncrementSize) * _configuration.DefaultNumberOfImagesIncrementSize);
                SetProperty(ref _KeepSyncedPhotoCount, Math.Min(newValue, _configuration.DefaultMaxNumberOfImagesToKeep));
                // The display text is computed from this value, so its change is raised by hand.
                RaisePropertyChanged("KeepSyncedPhotoCountDisplay");
            }
        }

        public string CleanupMessage
        {
            get { return _CleanupMessage; }
            set { SetProperty(ref _CleanupMessage, value); }
        }

        public bool CleanupShow
        {
            get { return _CleanupShow; }
            set { SetProperty(ref _CleanupShow, value); }
        }

        public string KeepSyncedPhotoCountDisplay
        {
            get
            {
                // Reaching the cap shows "All". With a maximum of 100, a count of 90 shows "Last
                // 90" and a count of 100 shows "All".
                if (KeepSyncedPhotoCount < _configuration.DefaultMaxNumberOfImagesToKeep)
                {
                    return string.Format("Last {0}", KeepSyncedPhotoCount);
                }

                return "All";
            }
        }

        public bool AutoFocus
        {
            get
            {
                return _AutoFocus;
            }

            set
            {
                SetProperty(ref _AutoFocus, value);
            }
        }

        public string FStopValue
        {
            get
            {
                return _FStopValue;
            }

            set
            {
                SetProperty(ref _FStopValue, value);
            }
        }

        public string LensFocusDistanceValue
        {
            get
            {
                return _LensFocusDistanceValue;
            }
            set
            {
                SetProperty(ref _LensFocusDistanceValue, value);
            }
        }

        public bool UseCloudCollections
        {
            get
            {
                return _useCloudCollections;
            }

            set
            {
                SetProperty(ref _useCloudCollections, value);
            }
        }

        public bool AllowCollectionCreation
        {
            get
            {
                return _allowCollectionCreation;
            }

            set
            {
                SetProperty(ref _allowCollectionCreation, value);
            }
        }

        public bool UseAutoIncrement
        {
            get
            {
                return _useAutoIncrement;
            }

            set
            {
                SetProperty(ref _useAutoIncrement, value);
            }
        }

        public bool IncrementStartAndEndDepth
        {
            get
            {
                return _incrementStartAndEndDepth;
            }

            set
            {
                SetProperty(ref _incrementStartAndEndDepth, value);
            }
        }

        public bool DefaultCameraOrientation
        {
            get
            {
                return _defaultCameraOrientation;
            }

            set
            {
                SetProperty(ref _defaultCameraOrientation, value);
            }
        }

        public bool PortraitCameraOrientation
        {
            get
            {
                return _portraitCameraOrientation;
            }

            set
            {
                SetProperty(ref _portraitCameraOrientation, value);
            }
        }

        public bool LandscapeCameraOrientation
        {
            get
            {
                return _landscapeCameraOrientation;
            }

            set
            {
                SetProperty(ref _landscapeCameraOrientation, value);
            }
        }

        public string[] FStopValues { get; private set; }

        public string[] LensFocusDistanceValues { get; private set; }

        /// <summary>
        /// A new command object is created each time this property is read.
        /// </summary>
        public IMvxAsyncCommand BluetoothCommand => new MvxAsyncCommand(BluetoothConnect);

        public async Task BluetoothConnect()
        {
            // The name returned by the connect call replaces the displayed scanner name.
            NeoSpectraScannerName = await _neoSpectraScanner.BluetoothConnectAsync();
        }

        public String NeoSpectraScannerName
        {
            get
            {
                return _neoSpectraScannerName;
            }
            set
            {
                SetProperty(ref _neoSpectraScannerName, value);
            }
        }

        public SettingsViewModel(IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IProfileService profileService,
            IEventService eventService,
            ISyncService syncService,
            INeoSpectraScanner neoSpectraScanner,
            IAppConfiguration configuration)
            : base(logProvider, navigationService)
        {
            _profileService = profileService;
            _eventService = eventService;
            _neoSpectraScanner = neoSpectraScanner;
            _syncService = syncService;
            _configuration = configuration;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            NeoSpectraScannerName = _neoSpectraScanner.GetConnectedDeviceName();

            LoadSettingsFromProfile();
        }


        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribing here and unsubscribing in ViewDisappearing limits cleanup messages to
            // the time the screen is visible.
            _eventService.Subscribe<CleanupEvent>(this, HandleCleanupEvent);
        }

        public override void ViewDisappearing()
        {
            UpdateActiveProfile();
            _eventService.Unsubscribe(this);
            base.ViewDisappearing();
            // The screen closes itself whenever it disappears, after the save has been started and
            // the subscription removed.
            NavigationService.Close(this);
        }

        private void LoadSettingsFromProfile()
        {
            SettingsReadOnly = _profileService.ActiveProfile.ReadOnly;
            UseInternalCamera = _profileService.ActiveProfile.UseInternalCamera;
            UseInternalCameraNoPrompt = _profileService.ActiveProfile.UseInternalCameraNoPrompt;
            UseImageGallery = _profileService.ActiveProfile.UseImageGallery;
            UseNeoSpectraScanner = _profileService.ActiveProfile.UseNeoSpectraScanner;
            FieldModeShowCount = _profileService.ActiveProfile.FieldModeShowCount;
            // Depth and count are exclusive choices and only FieldModeShowCount is stored, so
            // depth is derived as its inverse on each load.
            FieldModeShowDepth = !_profileService.ActiveProfile.FieldModeShowCount;
            FieldModeAutoExposureOn = _profileService.ActiveProfile.FieldModeAutoExposureOn;
            // A null DefaultInterval means no default is used. Saving reverses this by storing
            // null when the switch is off.
            UseDefaultInterval = _profileService.ActiveProfile.DefaultInterval.HasValue;
            DefaultInterval = _profileService.ActiveProfile.DefaultInterval;
            PreventCreateCloudCollections = _profileService.ActiveProfile.OnlyUploadWhenCollectionExists;
            KeepSyncedPhotoCount = _profileService.ActiveProfile.KeepSyncedPhotoCount;
            UseCloudCollections = _profileService.ActiveProfile.UseCloudCollections;
            AllowCollectionCreation = _profileService.ActiveProfile.AllowCollectionCreation;
            UseAutoIncrement = _profileService.ActiveProfile.UseAutoIncrement;
            IncrementStartAndEndDepth = _profileService.ActiveProfile.IncrementStartAndEndDepth;
            // Permitted values are copied into arrays for the pickers, and a missing entry gives
            // an empty list.
            FStopValues = _profileService.ActiveProfile.InternalCameraSettings.ContainsKey("FStop")
                ? _profileService.ActiveProfile.InternalCameraSettings["FStop"].PermittedValues.ToArray()
                : new string[0];

            LensFocusDistanceValues = _profileService.ActiveProfile.InternalCameraSettings.ContainsKey("LensFocusDistance")
                ? _profileService.ActiveProfile.InternalCameraSettings["LensFocusDistance"].PermittedValues.ToArray()
                : new string[0];
            // Auto focus counts as on when the profile has no AutoFocus entry.
            AutoFocus = !_profileService.ActiveProfile.InternalCameraSettings.ContainsKey("AutoFocus")
                || _profileService.ActiveProfile.InternalCameraSettings["AutoFocus"].IsTrue;
            FStopValue = _profileService.ActiveProfile.InternalCameraSettings.ContainsKey("FStop")
                ? _profileService.ActiveProfile.InternalCameraSettings["FStop"].Value
                : string.Empty;
            LensFocusDistanceValue = _profileService.ActiveProfile.InternalCameraSettings.ContainsKey("LensFocusDistance")
                ? _profileService.ActiveProfile.InternalCameraSettings["LensFocusDistance"].Value
                : string.Empty;

            // The three flags act as a radio group, and GetCameraOrientation turns them back into
            // one value on save.
            DefaultCameraOrientation = _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Default;
            PortraitCameraOrientation = _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Portrait;
            LandscapeCameraOrientation = _profileService.ActiveProfile.CameraOrientation == CameraOrientation.Landscape;
        }

        private async Task UpdateActiveProfile()
        {
            // A read-only profile is never written, so edits made while SettingsReadOnly is true
            // are discarded.
            if (!_profileService.ActiveProfile.ReadOnly)
            {
                await _profileService.UpdateActiveProfile(profile =>
                {
                    profile.OnlyUploadWhenCollectionExists = PreventCreateCloudCollections;
                    profile.UseInternalCamera = UseInternalCamera;
                    profile.UseInternalCameraNoPrompt = UseInternalCameraNoPrompt;
                    profile.UseImageGallery = UseImageGallery;
                    profile.UseNeoSpectraScanner = UseNeoSpectraScanner;
                    profile.FieldModeShowCount = FieldModeShowCount;
                    profile.FieldModeAutoExposureOn = FieldModeAutoExposureOn;
                    profile.DefaultInterval = UseDefaultInterval ? DefaultInterval : null;
                    profile.KeepSyncedPhotoCount = KeepSyncedPhotoCount;
                    profile.UseCloudCollections = UseCloudCollections;
                    profile.AllowCollectionCreation = AllowCollectionCreation;
                    profile.UseAutoIncrement = UseAutoIncrement;
                    profile.IncrementStartAndEndDepth = IncrementStartAndEndDepth;
                    profile.CameraOrientation = GetCameraOrientation();

                    // Camera settings are only updated, never added, so an entry missing from the
                    // profile stays missing. AutoFocus is stored as the text "True" or "False"
                    // from bool.ToString.
                    if (profile.InternalCameraSettings.ContainsKey("AutoFocus"))
                    {
                        profile.InternalCameraSettings["AutoFocus"].Value = AutoFocus.ToString();
                    }

                    if (profile.InternalCameraSettings.ContainsKey("FStop"))
                    {
                        profile.InternalCameraSettings["FStop"].Value = FStopValue;
                    }

                    if (profile.InternalCameraSettings.ContainsKey("LensFocusDistance"))
                    {
                        profile.InternalCameraSettings["LensFocusDistance"].Value = LensFocusDistanceValue;
                    }
                });
            }
        }

        public IMvxAsyncCommand CleanupCommand => new MvxAsyncCommand(Cleanup);

        private async Task Cleanup()
        {
            await _syncService.Cleanup();
        }

        private void HandleCleanupEvent(CleanupEvent e)
        {
            // Only a finished cleanup, successful or failed, produces a message; events for a
            // cleanup still running are ignored.
            if (!e.IsRunning)
            {
                // A pending hide timer is disposed so that a message from an earlier run cannot
                // hide the new one early.
                if (_timer != null)
                {
                    _timer.Dispose();
                }

                // With a period of Infinite this fires once, after 3500 ms on a thread-pool
                // thread, and clears the message, the flag and its own reference.
                _timer = new System.Threading.Timer(o =>
                {
                    CleanupShow = false;
                    CleanupMessage = null;
                    _timer = null;
                }, null, 3500, System.Threading.Timeout.Infinite);

                if (e.ErrorOccured)
                {
                    CleanupMessage = $"Cleanup Failed: {e.ErrorMessage}";
                }
                else
                {
                    CleanupMessage = "Cleanup Complete";
                }

                CleanupShow = true;
            }
        }

        private CameraOrientation GetCameraOrientation()
        {
            // Portrait wins over landscape if both flags are set, and with neither set Default is
            // returned.
            if (PortraitCameraOrientation)
            {
                return CameraOrientation.Portrait;
            }

            if (LandscapeCameraOrientation)
            {
                return CameraOrientation.Landscape;
            }

            return CameraOrientation.Default;
        }
    }
}
