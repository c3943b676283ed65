/*
 * Creates one database-backed profile manager in the app's data folder, with default profiles
 * named "Local Settings", and offers read-modify-save helpers for global and user settings.
 */
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Profiles;
using Pribevel.Utils;
using System;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public class ProfileManagerProvider : IProfileManagerProvider<GlobalSettings, UserSettings>
    {
        public IProfileManager<GlobalSettings, UserSettings> Manager { get; }

        public ProfileManagerProvider(IAppConfiguration configuration)
        {
            Manager = ProfileManagerInstance<GlobalSettings, UserSettings>.CreateDatabaseInstance(configuration.DataFolder, configuration, createDefaultProfiles: true, defaultProfileName: "Local Settings");
        }

        /// <summary>
        /// Loads the current global settings, lets the action change them, then saves and returns
        /// the saved result. An exception in the action stops the call before anything is saved.
        /// </summary>
        public async Task<GlobalSettings> SaveGlobalSettings(Action<GlobalSettings> action)
        {
            var gs = await Manager.GetGlobalSettingsAsync();
            action(gs);
            return await Manager.SaveGlobalSettingsAsync(gs);
        }

        public async Task<UserSettings> SaveUserSettings(Action<UserSettings> action)
        {
            var us = await Manager.GetUserSettingsAsync();
            action(us);
            return await Manager.SaveUserSettingsAsync(us);
        }
    }
}
