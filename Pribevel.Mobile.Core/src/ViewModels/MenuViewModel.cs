/*
 * Drives the side menu: its commands navigate to other screens, run a sync, sign out or send a
 * support package. While the view is shown it listens for sync start and stop messages and for the
 * unsynced imagery count, each applied on the main thread, and for profile changes;
 * ViewDisappearing removes those handlers. SyncInProgress is set to true when a sync starts and is
 * afterwards read back from the sync service.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Utils;
using Pribevel.Utils.Support;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// View model for the side menu: sync, profiles, settings, support package, image backup and
    /// sign out.
    /// </summary>
    public class MenuViewModel : MvxNavigationViewModel
    {
        /// <summary>
        /// Bare button label that the count message extends.
        /// </summary>
        private const string SyncText = "Sync";

        private readonly IProfileService _profileService;
        private readonly ISyncService _syncService;
        private readonly ILoginService _loginService;
        private readonly ISupportPackageHelper _supportPackageHelper;
        private readonly IEventService _eventService;
        private readonly IAlertMessage _alertService;

        /// <summary>
        /// Falls back to an empty string when no settings or profile are loaded, so bindings get
        /// text rather than null.
        /// </summary>
        public string Username => _profileService.GlobalSettings?.ActiveUsername ?? "";

        public string ProfileDisplayName => _profileService.ActiveProfile?.Name ?? "";

        public string VersionNumber => ApplicationHelper.GetCurrentVersionString();

        private bool _syncInProgress;
        public bool SyncInProgress
        {
            get => _syncInProgress;
            private set => SetProperty(ref _syncInProgress, value);
        }

        /// <summary>
        /// Holds the bare label until the first count message arrives.
        /// </summary>
        private string _syncStatusMessage = SyncText;
        public string SyncStatusMessage
        {
            get => _syncStatusMessage;
            private set => SetProperty(ref _syncStatusMessage, value);
        }

        public IMvxAsyncCommand SyncCommand { get; }
        public IMvxAsyncCommand GoToProfilesCommand { get; }
        public IMvxAsyncCommand GoToSettingsCommand { get; }
        public IMvxAsyncCommand GoToImageBackupCommand { get; }
        public IMvxAsyncCommand LogOutCommand { get; }
        public IMvxAsyncCommand<string> SendSupportCommand { get; }

        public MenuViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                             IProfileService profileService,
                             ISyncService syncService,
                             ILoginService loginService,
                             ISupportPackageHelper supportPackageHelper,
                             IEventService eventService,
                             IAlertMessage alertService) : base(logProvider, navigationService)
        {
            _profileService = profileService;
            _syncService = syncService;
            _loginService = loginService;
            _supportPackageHelper = supportPackageHelper;
            _eventService = eventService;
            _alertService = alertService;

            SyncCommand = new MvxAsyncCommand(Sync);
            GoToProfilesCommand = new MvxAsyncCommand(() => NavigationService.Navigate<ProfilesViewModel>());
            GoToSettingsCommand = new MvxAsyncCommand(() => NavigationService.Navigate<SettingsViewModel>());
            GoToImageBackupCommand = new MvxAsyncCommand(() => NavigationService.Navigate<ImageBackupViewModel>());
            LogOutCommand = new MvxAsyncCommand(LogOut);
            SendSupportCommand = new MvxAsyncCommand<string>(SendSupport);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Subscribed on appearing and removed on disappearing, so a hidden menu does not
            // update; each handler switches to the main thread before touching bound properties.
            _eventService.Subscribe<SyncingStartedMessage>(this, msg => InvokeOnMainThread(() => SyncInProgress = true));
            // On stop the flag is read back from the sync service instead of being cleared, so a
            // sync that is still running keeps it true.
            _eventService.Subscribe<SyncingStoppedMessage>(this, msg => InvokeOnMainThread(() => SyncInProgress = _syncService.SyncInProgress));
            // For example, a Count of 3 gives "Sync (3 unsynced)", while 0 or less gives plain
            // "Sync".
            _eventService.Subscribe<UnsyncedImageryCountMessage>(this, msg => InvokeOnMainThread(() =>
                SyncStatusMessage = msg.Count > 0 ? $"{SyncText} ({msg.Count} unsynced)" : SyncText));
            _profileService.ProfileChanged += OnProfileChanged;

            RaisePropertyChanged(() => Username);
            RaisePropertyChanged(() => ProfileDisplayName);
            // State is read once on appearing because messages sent while the menu was hidden were
            // missed; the count refresh is started without being awaited.
            SyncInProgress = _syncService.SyncInProgress;
            _syncService.UpdatePendingImageryUploadCountAsync();
        }

        public override void ViewDisappearing()
        {
            _eventService.Unsubscribe(this);
            _profileService.ProfileChanged -= OnProfileChanged;

            base.ViewDisappearing();
        }

        private void OnProfileChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => ProfileDisplayName);
        }

        private async Task Sync()
        {
            // Set before awaiting so the button reflects the run at once. The call passes false
            // for automated and true for runCleanup, errors become a long alert, and finally reads
            // the service's flag instead of setting it to false.
            SyncInProgress = true;
            try
            {
                await _syncService.Sync(false, true);
            }
            catch (Exception e)
            {
                _alertService?.LongAlert($"Error while syncing {e.Message}");
            }
            finally
            {
                SyncInProgress = _syncService.SyncInProgress;
            }
        }

        private async Task LogOut()
        {
            // Sign-out is awaited before the login screen is opened.
            await _loginService.SignOut();
            await NavigationService.Navigate<LoginViewModel>();
        }

        /// <summary>
        /// An empty file name makes the helper upload the package instead of saving it.
        /// </summary>
        private async Task SendSupport(string description)
        {
            // Any exception from the helper is shown as an alert with its message instead of
            // escaping the command.
            try
            {
                await _supportPackageHelper.GenerateSupportPackageAsync("", description);
                _alertService?.LongAlert("Support Package Sent");
            }
            catch (Exception e)
            {
                _alertService?.LongAlert($"Error: {e.Message}");
            }
        }
    }
}
