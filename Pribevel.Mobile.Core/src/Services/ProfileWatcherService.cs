/*
 * Subscribes to the profile service's change event and, on each change, copies the active
 * profile's synced photo count into the current store and sets whether the upload service may
 * create cloud collections. ProfileChanged is public, so callers can also apply the current
 * profile once without waiting for an event. Disposing removes the event subscription.
 */
using Acr.UserDialogs;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Store;
using Pribevel.Utils;
using PubSub;
using System;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Applies the active profile settings to the store and upload service
    /// </summary>
    public class ProfileWatcherService : IProfileWatcherService, IDisposable
    {
        private readonly IProfileService _profileService;
        private readonly IStoreProvider _storeProvider;
        private readonly IUploadService _uploadService;
        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Constructor 
        /// </summary>
        public ProfileWatcherService(IProfileService profileService, IStoreProvider storeProvider, IUploadService uploadService, IAppConfiguration appConfiguration)
        {
            _profileService = profileService;
            // The profile service's event keeps a reference to this instance until Dispose removes
            // the handler.
            _profileService.ProfileChanged += OnProfileChanged;
            _storeProvider = storeProvider;
            _uploadService = uploadService;
            _appConfiguration = appConfiguration;
        }

        private void OnProfileChanged(object sender, EventArgs e)
        {
            ProfileChanged();
        }

        public void ProfileChanged()
        {
            // Both values are read on every call, so a profile or store replaced since the last
            // change is picked up.
            var profile = _profileService.ActiveProfile;
            var store = _storeProvider.Store;

            // With no active profile nothing is changed, and the previous profile's settings stay
            // in force.
            if (profile != null)
            {
                // A missing store skips only the photo count; the upload flag below is still
                // applied.
                if (store != null)
                {
                    store.KeepUploadedPhotoCount = profile.KeepSyncedPhotoCount;
                }
                // The flag is inverted: OnlyUploadWhenCollectionExists true gives
                // CreateCloudCollections false.
                _uploadService.CreateCloudCollections = !profile.OnlyUploadWhenCollectionExists;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose flag
        /// </summary>
        private bool _disposedValue = false;

        /// <summary>
        /// Dispose pattern method
        /// </summary>
        /// <param name="disposing">Indicates if explicit free required</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing, so the handler is removed at most
            // once.
            if (!_disposedValue)
            {
                // When disposing is false, only the flag is set and the handler stays subscribed.
                if (disposing)
                {
                    _profileService.ProfileChanged -= OnProfileChanged;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
