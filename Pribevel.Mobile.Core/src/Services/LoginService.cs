/*
 * Signs users in and out of the mobile app, and falls back to a locally stored, protected password
 * when the cloud cannot be reached. SignIn asks the client provider first. On an unreachable or
 * offline result it calls OfflineSignIn, which reads the saved entry through GetLastLogin and
 * compares passwords. On success, UpdateUser records the active user in the global settings and
 * reloads the store and profile when the active id changed. UpdateLastLogin then saves the
 * protected password, the remember flag and the user context. SignOut clears the active user and
 * the remember flag, keeps the stored password, and sets ManualSignOut.
 */
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Profiles;
using Pribevel.Shared.IO;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public class LoginService : ILoginService
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly INativeSupport _nativeSupport;
        private readonly IProfileService _profileService;
        private readonly IStoreProvider _storeProvider;
        private readonly IAppConfiguration _appConfiguration;
        private readonly IProfileWatcherService _profileWatcher;
        private readonly IUserContextProvider _userContextProvider;
        private readonly IDataProtectionService _dataProtectionService;

        /// <summary>
        /// Mirrors the ActiveUsername last written by UpdateUser: the username after a successful
        /// SignIn, null after a failed one, and an empty string after SignOut.
        /// </summary>
        public string PribevelUserName { get; private set; }
        /// <summary>
        /// Only SignOut sets this, and only to true; nothing in this class resets it.
        /// </summary>
        public bool ManualSignOut { get; private set; }

        public LoginService(IProfileService profileService, IPribevelClientProvider clientProvider, INativeSupport nativeSupport, IStoreProvider storeProvider, IProfileWatcherService profileWatcher, IAppConfiguration appConfiguration, IUserContextProvider userContextProvider, IDataProtectionService dataProtectionService)
        {
            _clientProvider = clientProvider;
            _profileService = profileService;
            _nativeSupport = nativeSupport;
            _storeProvider = storeProvider;
            _profileWatcher = profileWatcher;
            _appConfiguration = appConfiguration;
            _userContextProvider = userContextProvider;
            _dataProtectionService = dataProtectionService;
        }

        /// <summary>
        /// Builds the saved-login view for a user, or for settings.LastUsername when no name is
        /// passed. A blank or unknown name gives back a new, unfilled model. RememberLogin holds
        /// only when the name equals LastUsername, ignoring case, and LastRememberLogin is set. For
        /// example, LastUsername "Ana" with the flag on makes GetLastLogin("ana") report
        /// RememberLogin true, if Users has an "ana" entry.
        /// </summary>
        public LastLoginModel GetLastLogin(string username = null)
        {
            var result = new LastLoginModel();

            var settings = _profileService.GlobalSettings;

            if ( username == null )
                username = settings.LastUsername;

            if ( !string.IsNullOrWhiteSpace(username) && settings.Users.ContainsKey(username) )
            {
                var creds = settings.Users[username];
                try
                {
                    result.UserId = creds.UserId;
                    result.Username = username;
                    result.RememberLogin = string.Equals(username, settings.LastUsername, StringComparison.InvariantCultureIgnoreCase) && settings.LastRememberLogin;
                    // Starts with an empty SecureString, so a known user always gets a non-null
                    // Password even when nothing is stored or the stored one is not filled in.
                    result.Password = new SecureString();

                    // Online, the stored password is filled in only when remember-login holds.
                    // Offline, or when the last sign-in found the cloud unreachable, it is always
                    // unprotected when present, so OfflineSignIn can compare against it.
                    if ( _nativeSupport.IsOnline && _clientProvider.LastSignInResultCode != ResultCode.ServerUnreachable )
                    {
                        if ( result.RememberLogin )
                        {
                            if ( creds.Credentials?.Length > 0 )
                            {
                                result.Password = _dataProtectionService.Unprotect(creds.Credentials);
                            }
                        }
                    }
                    else
                    {
                        if ( creds.Credentials?.Length > 0 )
                        {
                            result.Password = _dataProtectionService.Unprotect(creds.Credentials);
                        }
                    }
                }
                catch ( Exception e )
                {
                    TelemetryLogger.Instance?.LogException(e);
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the signed-in user's password, protected, under their username whether or not
        /// remember-login was chosen. That stored copy is what OfflineSignIn later checks against.
        /// With an empty id, a blank username or a null password, it instead clears LastUsername
        /// and LastRememberLogin.
        /// </summary>
        async Task UpdateLastLogin(Guid userId, NetworkCredential credentials, bool rememberlogin)
        {
            if ( !userId.IsEmpty() && !string.IsNullOrWhiteSpace(credentials.UserName) && credentials.SecurePassword != null )
            {
                try
                {
                    // Protect runs before any settings are touched, so if it throws, nothing is
                    // saved and the exception is only logged.
                    var creds = new UserCreds
                    {
                        UserId = userId,
                        Credentials = _dataProtectionService.Protect(credentials.SecurePassword)
                    };
                    await _profileService.SaveGlobalSettings(settings =>
                    {
                        // An existing entry is updated in place and keeps its previous UserContext
                        // until the second save below replaces it.
                        if ( settings.Users.TryGetValue(credentials.UserName, out var user) )
                        {
                            user.UserId = creds.UserId;
                            user.Credentials = creds.Credentials;
                        }
                        else
                        {
                            settings.Users.Add(credentials.UserName, creds);
                        }

                        settings.LastUsername = credentials.UserName;
                        settings.LastRememberLogin = rememberlogin;
                    });
                    //// Need to set up the UserContext after updating the LastLogin so that we can store it with the user.
                    var userContext = await _userContextProvider.GetUserContext();
                    // The indexer relies on the entry that the first save added or updated for
                    // this username.
                    await _profileService.SaveGlobalSettings(settings => settings.Users[credentials.UserName].UserContext = userContext);
                }
                catch ( Exception e )
                {
                    TelemetryLogger.Instance?.LogException(e);
                }
            }
            else
            {
                // With LastUsername cleared, a later GetLastLogin call without a name returns an
                // unfilled model.
                await _profileService.SaveGlobalSettings(settings =>
                {
                    settings.LastUsername = null;
                    settings.LastRememberLogin = false;
                });
            }
        }

        /// <summary>
        /// Returns the signed-in user's id, or Guid.Empty when both the cloud and the offline check
        /// fail or when anything throws. The SecureString password is turned into a plain string
        /// because the cloud Credentials object takes one.
        /// </summary>
        public async Task<Guid> SignIn(NetworkCredential credentials, bool rememberMe)
        {

            try
            {
                var cred = new Credentials
                {
                    UserName = credentials.UserName,
                    Password = Utils.Helpers.PasswordHelper.SecureStringToString(credentials.SecurePassword),
                    Product = "imagomobile",
                    HostName = _appConfiguration.ApiHost,
                    Version = Helper.ApplicationHelper.GetCurrentVersionString()
                };
                var result = await _clientProvider.SignIn(cred);
                // The provider keeps the id of its last successful sign-in, so only a success gives it.
                var userId = result ? _clientProvider.UserId : Guid.Empty;
                // The stored password stands in only while the cloud can't be reached (no network,
                // or no answer); a cloud that answers decides the sign-in itself.
                if ( !result && (_clientProvider.LastSignInResultCode == ResultCode.ServerUnreachable || _clientProvider.LastSignInResultCode == ResultCode.Offline) )
                {
                    userId = OfflineSignIn(credentials);
                }

                // A failed sign-in still goes through UpdateUser, which records Guid.Empty and a
                // null username as active and switches the store if another user was active. The
                // saved last-login entry is left as it was.
                if ( userId.IsEmpty() )
                {
                    await UpdateUser(Guid.Empty, null);
                }
                else
                {
                    await UpdateUser(userId, credentials?.UserName);
                    // UpdateLastLogin runs after UpdateUser, so the active user has already been
                    // switched when the user context is fetched and stored.
                    await UpdateLastLogin(userId, credentials, rememberMe);
                }

                return userId;
            }
            catch ( Exception e)
            {
                TelemetryLogger.Instance.LogException(e);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Signs out of the cloud first, then clears the active user and the remember flag and
        /// always returns true. The protected password in Users is kept, so an offline sign-in can
        /// still match it later.
        /// </summary>
        public async Task<bool> SignOut()
        {
            await _clientProvider.SignOut();

            await UpdateUser(Guid.Empty, string.Empty);

            await _profileService.SaveGlobalSettings(settings =>
            {
                settings.LastRememberLogin = false;
            });

            ManualSignOut = true;

            return true;
        }

        /// <summary>
        /// Writes the active id and name and sets HasEverLoggedIn on every call, including sign-out
        /// and failed sign-in. It then copies the name into PribevelUserName.
        /// </summary>
        private async Task UpdateUser(Guid newUserId, string newUsername)
        {
            await ChangeGlobalSettings(settings =>
            {
                settings.ActiveUserId = newUserId;
                settings.ActiveUsername = newUsername;
                settings.HasEverLoggedIn = true;
            });

            PribevelUserName = newUsername;
        }

        /// <summary>
        /// Reads the active id before applying the changes so that a user switch can be detected.
        /// The store is reloaded only when the saved ActiveUserId differs. For example, signing in
        /// again as the active user A leaves the store alone, while going from A to Guid.Empty
        /// reloads it for the empty id.
        /// </summary>
        private async Task ChangeGlobalSettings(Action<GlobalSettings> applyChanges )
        {
            var oldUserId = _profileService.Manager.ActiveUserId;
            var newGlobalSettings = await _profileService.Manager.ChangeGlobalSettings<GlobalSettings, UserSettings>(applyChanges);
            if ( oldUserId != newGlobalSettings.ActiveUserId )
            {
                await SetActiveUserIdNoSave(newGlobalSettings.ActiveUserId);
            }
        }

        /// <summary>
        /// Writes no settings itself, because ChangeGlobalSettings has already saved the id. It
        /// loads the store for the empty id first, then the store for the given user, then connects
        /// that user's profile.
        /// </summary>
        private async Task SetActiveUserIdNoSave(Guid userId)
        {
            DisconnectStoreManager();
            _storeProvider.LoadStoreForUser(userId, _appConfiguration.DataFolder, null, _appConfiguration.UseRelativeFilePaths);
            await ConnectStoreManager(userId);
        }

        /// <summary>
        /// A failure to set the active profile is only logged, and the store setup and
        /// ProfileChanged still run. When no store is loaded, the user filter, the upload-state
        /// reset and the lookup load are skipped.
        /// </summary>
        private async Task ConnectStoreManager(Guid userId)
        {
            try
            {
                await _profileService.Manager.SetActiveUserAsync<MobileProfile>(userId, MobileProfileSerializer.Current);
            }
            catch ( Exception e)
            {
                TelemetryLogger.Instance?.LogException(e);
            }
            var store = _storeProvider.Store;
            if (store != null)
            {
                store.FilterByActiveUser = true;
                await store.ClearLocalImageStartedUploadStatesAsync();
                await store.GetAllLookups(_storeProvider.Store.Lookups);
            }
            // check for changed cameras
            _profileWatcher.ProfileChanged();
        }

        private void DisconnectStoreManager()
        {
            _storeProvider.LoadStoreForUser(Guid.Empty, _appConfiguration.DataFolder, null, _appConfiguration.UseRelativeFilePaths);
        }

        /// <summary>
        /// Accepts the sign-in when a saved entry exists for the name and its unprotected password
        /// equals the one entered. GetLastLogin fills that password whenever the device is offline
        /// or the last result was ServerUnreachable.
        /// </summary>
        private Guid OfflineSignIn(NetworkCredential credentials)
        {
            Guid guid = Guid.Empty;
            if ( credentials != null )
            {
                var creds = GetLastLogin(credentials.UserName);
                // For an unknown name, GetLastLogin leaves Username null, so this comparison fails
                // and Guid.Empty is returned.
                if ( creds != null &&
                     string.Equals(creds.Username, credentials.UserName, StringComparison.InvariantCultureIgnoreCase) &&
                     Utils.Helpers.PasswordHelper.SecureStringsEqual(creds.Password, credentials.SecurePassword) )
                {
                    var settings = _profileService.GlobalSettings;
                    // Puts the user context saved by UpdateLastLogin onto the profile serializer,
                    // or null when the user has no entry.
                    MobileProfileSerializer.Current.UserContext = settings.Users.ContainsKey(credentials.UserName) ? settings.Users[credentials.UserName].UserContext : null;
                    guid = creds.UserId;
                }
            }

            // Both outcomes are logged with the username and the cloud host name.
            if ( guid == Guid.Empty )
            {
                TelemetryLogger.Instance?.LogError("SignIn.Failed.OfflineSignInFailed", properties: BuildLogData(credentials));
            }
            else
            {
                TelemetryLogger.Instance?.LogEvent("Application.SignInOffline", properties: BuildLogData(credentials));
            }
            return guid;
        }

        /// <summary>
        /// Adds Username and Host only when they are non-empty, so the result can be an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> BuildLogData(NetworkCredential credentials)
        {
            var logData = new Dictionary<string, string>();

            logData.AddIfNotNullOrEmpty("Username", credentials.UserName);
            logData.AddIfNotNullOrEmpty("Host", _clientProvider.HostName);

            return logData;
        }
    }
}
