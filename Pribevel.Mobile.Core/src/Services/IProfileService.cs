/*
 * Exposes the active profile, the user and global settings and the profile manager behind them.
 * Changes go through the Save and Update methods, each taking an action that edits the settings
 * object, and listeners can subscribe to the two change events.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Profiles;

namespace Pribevel.Mobile.Core.Services
{
    public interface IProfileService
    {
        event EventHandler ProfileChanged;
        event EventHandler UserSettingsChanged;

        MobileProfile ActiveProfile { get; }
        UserSettings UserSettings { get; }
        GlobalSettings GlobalSettings { get; }
        IProfileManager<GlobalSettings, UserSettings> Manager { get; }

        Task SaveGlobalSettings(Action<GlobalSettings> action);
        Task SaveUserSettings(Action<UserSettings> action);
        Task ChangeActiveProfile(Guid profileId);
        Task UpdateActiveProfile(Action<MobileProfile> action);
    }
}
