/*
 * Exposes the selected mobile profile and the global and user settings through a provider's
 * profile manager, and lets callers save them. Each property read goes to the manager on every
 * access, so nothing is cached here. Saves go through the provider or the manager and, once
 * awaited, raise ProfileChanged or UserSettingsChanged so subscribers can refresh.
 */
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Profiles;
using System;
using System.Threading.Tasks;


namespace Pribevel.Mobile.Core.Services
{
    public class ProfileService : IProfileService
    {
        public event EventHandler ProfileChanged;
        public event EventHandler UserSettingsChanged;

        public MobileProfile ActiveProfile => _profileManagerProvider.Manager.SelectedProfile<MobileProfile>();
        public UserSettings UserSettings => _profileManagerProvider.Manager.GetUserSettingsSync();
        public GlobalSettings GlobalSettings => _profileManagerProvider.Manager.GetGlobalSettings();
        public IProfileManager<GlobalSettings, UserSettings> Manager => _profileManagerProvider.Manager;

        private readonly IProfileManagerProvider<GlobalSettings, UserSettings> _profileManagerProvider;

        public ProfileService(IProfileManagerProvider<GlobalSettings, UserSettings> profileManagerProvider)
        {
            _profileManagerProvider = profileManagerProvider ?? throw new ArgumentNullException(nameof(profileManagerProvider));
        }

        /// <summary>
        /// Saving global settings raises no event, unlike saving user settings.
        /// </summary>
        public Task SaveGlobalSettings(Action<GlobalSettings> action)
        {
            return _profileManagerProvider.SaveGlobalSettings(action);
        }

        public async Task SaveUserSettings(Action<UserSettings> action)
        {
            await _profileManagerProvider.SaveUserSettings(action);
            // Fires only after the save completes; a failed save throws before any event is
            // raised.
            OnUserSettingsChanged();
        }

        public async Task ChangeActiveProfile(Guid profileId)
        {
            await _profileManagerProvider.Manager.SelectProfileByIdAsync(profileId, MobileProfileSerializer.Current);
            OnProfileChanged();
            // Switching profiles raises both events, so listeners of either one are told.
            OnUserSettingsChanged();
        }

        public async Task UpdateActiveProfile(Action<MobileProfile> action)
        {
            var profile = ActiveProfile;
            // The action edits the instance returned by ActiveProfile, and that same object is
            // then saved.
            action(profile);
            await Manager.SaveProfileAsync(profile, MobileProfileSerializer.Current);
            OnProfileChanged();
        }

        private void OnProfileChanged()
        {
            ProfileChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnUserSettingsChanged()
        {
            UserSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
