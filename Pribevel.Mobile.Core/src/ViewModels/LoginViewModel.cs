/*
 * Runs a login screen: it collects a username and password, signs in through the login service,
 * mirrors the profile through the sync service, then navigates to the home screen. Bound
 * properties feed CanLogin and ShowProgress. A private LoginStates value moves from Initialising
 * to DataEntry in Initialize, to LoggingIn and LoggedIn inside AttemptLogin, and to
 * LoggedInSyncingProfile in SyncProfile. The login command and the automatic sign-in in
 * ViewAppearing run the same sequence: AttemptLogin, then SyncProfile, then navigation. A separate
 * command builds a support package file and opens the platform share sheet for it.
 */
namespace Pribevel.Mobile.Core.ViewModels
{
    using global::Xamarin.Essentials;
    using Pribevel.Mobile.Core.Profiles;
    using Pribevel.Mobile.Core.Services;
    using Pribevel.Telemetry;
    using Pribevel.Utils;
    using Pribevel.Utils.Support;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using System;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class LoginViewModel : MvxNavigationViewModel
    {

        #region Fields
        private readonly IAlertMessage _alertService;
        private readonly ILoginService _loginService;
        private readonly IProfileService _profileService;
        private readonly ISyncService _syncService;
        private readonly IEnvironmentHelper _environmentHelper;
        private readonly ISupportPackageHelper _supportPackageHelper;
        private string _Username;
        private string _Password;
        private bool _ShowPassword;
        private string _ErrorMessage;
        private bool _isNavigating = false;
        /// <summary>
        /// Starts as Initialising, so ShowProgress is true until Initialize switches the state to
        /// DataEntry.
        /// </summary>
        private LoginStates _loginState = LoginStates.Initialising;

        #endregion

        #region Public Properties

        public string Username
        {
            get => _Username; set
            {
                SetProperty(ref _Username, value);

                // CanLogin is computed and has no setter to raise its own change, so each input it
                // reads raises it. Example: with Password "x", typing "a" into an empty Username
                // flips CanLogin from false to true.
                RaisePropertyChanged(nameof(CanLogin));
            }
        }

        public string Password
        {
            get => _Password; set
            {
                SetProperty(ref _Password, value);
                RaisePropertyChanged(nameof(CanLogin));
            }
        }

        public bool ShowPassword { get => _ShowPassword; set => SetProperty(ref _ShowPassword, value); }
        public string ErrorMessage { get => _ErrorMessage; set { SetProperty(ref _ErrorMessage, value); RaisePropertyChanged(nameof(ShowErrorMessage)); } }
        /// <summary>
        /// Login sets this to true for the whole attempt, which makes CanLogin false and disables
        /// the command, so a second tap cannot start a parallel sign-in.
        /// </summary>
        public bool IsNavigating { get => _isNavigating; set { SetProperty(ref _isNavigating, value); RaisePropertyChanged(nameof(CanLogin)); } }

        /// <summary>
        /// This property is private because the view binds to ShowProgress instead, which this
        /// setter raises.
        /// </summary>
        private LoginStates LoginState { get => _loginState; set { SetProperty(ref _loginState, value); RaisePropertyChanged(nameof(ShowProgress)); } }

        #endregion

        #region Commands

        #endregion Commands

        public ICommand LoginCommand { get; }
        public ICommand ToggleShowPasswordCommand { get; }
        public IMvxAsyncCommand SendSupportCommand { get; }

        #region UI Binding

        public bool CanLogin => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password) && !IsNavigating;
        /// <summary>
        /// Progress shows in every state except DataEntry, including Initialising, LoggingIn and
        /// both logged-in states.
        /// </summary>
        public bool ShowProgress => LoginState != LoginStates.DataEntry;

        /// <summary>
        /// Reads the backing field, which the ErrorMessage setter stores just before it raises this
        /// property.
        /// </summary>
        public bool ShowErrorMessage => !string.IsNullOrWhiteSpace(_ErrorMessage);

        #endregion

        #region Constructor

        public LoginViewModel(IMvxLogProvider logProvider,
                              IMvxNavigationService navigationService,
                              IAlertMessage alertService,
                              IEnvironmentHelper environmentHelper,
                              ILoginService loginService,
                              IProfileService profileService,
                              ISupportPackageHelper supportPackageHelper,
                              ISyncService syncService) : base(logProvider, navigationService)
        {
            _alertService = alertService;
            _loginService = loginService;
            _profileService = profileService;
            _syncService = syncService;
            _environmentHelper = environmentHelper;
            _supportPackageHelper = supportPackageHelper;

            // The can-execute check reads CanLogin. The Username, Password and IsNavigating
            // setters raise CanLogin changes, and each CanLogin change raises CanExecuteChanged
            // on the command so this check is refreshed.
            LoginCommand = new MvxCommand(async () => await Login(), () => CanLogin);
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CanLogin))
                    (LoginCommand as IMvxCommand)?.RaiseCanExecuteChanged();
            };
            ToggleShowPasswordCommand = new MvxCommand(() => ShowPassword = !ShowPassword);
            SendSupportCommand = new MvxAsyncCommand(async () =>
            {
                try
                {
                    // The package goes to the pictures directory from the environment helper under
                    // a fixed file name, so every run writes to the same path.
                    var filePath = Path.Combine(_environmentHelper.DirectoryPictures, "PribevelSupportPackage.zip");
                    // The share request is made only after generation completes without throwing.
                    await _supportPackageHelper.GenerateSupportPackageAsync(filePath, "#LoginScreen", null);
                    _alertService.LongAlert("Support Packaged Saved");
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Send Support Package",
                        File = new ShareFile(filePath)
                    });
                }
                catch (Exception e)
                {
                    // Any exception from generating or sharing is shown as a long alert and is not
                    // propagated out of the command.
                    _alertService.LongAlert($"Error: {e.Message}");
                }
            });
        }

        #endregion

        public override async Task Initialize()
        {
            await base.Initialize();
            Username = string.Empty;
            Password = string.Empty;
            // Username and Password are cleared first, and each raises CanLogin, which stays
            // false. DataEntry then hides the progress indicator.
            LoginState = LoginStates.DataEntry;
            ErrorMessage = string.Empty;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            var previousSettings = _profileService.GlobalSettings;

            // Automatic sign-in is tried only when settings record an earlier login with a
            // non-empty active user id and username. Otherwise the screen waits for manual entry.
            if (previousSettings.HasEverLoggedIn && previousSettings.ActiveUserId != Guid.Empty && !string.IsNullOrWhiteSpace(previousSettings.ActiveUsername))
            {
                // ViewAppearing does not await this task, so it returns at once while sign-in,
                // sync and navigation continue on a background task.
                Task.Run(async () =>
                {
                    var last = _loginService.GetLastLogin(null);

                    // When no last login is returned, nothing further happens.
                    if (last != null)
                    {
                        var success = await this.AttemptLogin(last.Username, last.Password);
                        if (success)
                        {
                            await this.SyncProfile();
                            await NavigationService.Navigate<HomeViewModel>();
                        }
                    }
                });


            }
        }

        #region Event Handlers

        private async Task Login()
        {
            // Clears the old message so it disappears while the new attempt runs.
            ErrorMessage = string.Empty;
            IsNavigating = true;
            var signedIn = await AttemptLogin(Username, Password);
            if (signedIn)
            {
                // Navigation follows SyncProfile whatever it returns, because its bool result is
                // not checked here.
                await SyncProfile();
                await NavigationService.Navigate<HomeViewModel>();
            }
            // Resets after navigation or a failed sign-in, which enables the command again if both
            // fields are still filled.
            IsNavigating = false;
        }

        private async Task<bool> SyncProfile()
        {
            // The wrapper is disposed only after the try/catch returns, so its scope covers both
            // the success and the failure path.
            using (new TimerWrapper("Sync Profile"))
            {
                try
                {
                    TelemetryLogger.Instance.LogEvent("Profile.Syncing");
                    LoginState = LoginStates.LoggedInSyncingProfile;

                    await _syncService.MirrorAsync(false);
                    LoginState = LoginStates.LoggedInSyncingProfile;
                    return true;
                }
                catch (Exception e)
                {
                    // Failures are sent to telemetry and shown as an alert, and the method returns
                    // false instead of throwing.
                    TelemetryLogger.Instance.LogException(e);
                    LoginState = LoginStates.LoggedInSyncingProfile;
                    _alertService.LongAlert($"Error Syncing Profile {e.Message}");
                    return false;
                }
            }
        }

        #endregion

        #region Login Setup stuff

        async Task<bool> AttemptLogin(string username, string password)
        {
            // The string and SecureString overloads only build a NetworkCredential and pass it on,
            // so every caller goes through the same state changes below.
            var credentials = new NetworkCredential(username, password);
            return await AttemptLogin(credentials);
        }

        async Task<bool> AttemptLogin(string username, SecureString password)
        {
            var credentials = new NetworkCredential(username, password);
            return await AttemptLogin(credentials);
        }

        async Task<bool> AttemptLogin(NetworkCredential credentials)
        {
            using (new TimerWrapper("Login and update settings"))
            {
                // Moving off DataEntry shows progress for the duration of SignIn.
                LoginState = LoginStates.LoggingIn;

                var userRole = await _loginService.SignIn(credentials, true);

                // A role for which IsEmpty() is true counts as failure. The state goes back to
                // DataEntry so progress hides, and the message is set on screen and also shown as
                // an alert.
                if (userRole.IsEmpty())
                {
                    LoginState = LoginStates.DataEntry;
                    ErrorMessage = "Error Signing In.";
                    _alertService.LongAlert("Error Signing In.");
                    return false;
                }

                // The caller decides what follows a true result; both callers go on to sync and
                // navigate.
                LoginState = LoginStates.LoggedIn;
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Only DataEntry hides progress. The other four states differ only in where they are set.
        /// </summary>
        enum LoginStates
        {
            Initialising,
            DataEntry,
            LoggingIn,
            LoggedIn,
            LoggedInSyncingProfile
        }
    }
}
