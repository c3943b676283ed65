using System.Threading.Tasks;
using Pribevel.Profiles.Exceptions;

namespace Pribevel.Profiles
{
    public static class ProfileManagerExtensions
    {

        public static async Task<U> ChangeUserSettings <G, U>(this IProfileManager<G, U> profileManager, System.Action<U> applyChanges)
            where G : BaseProfile, new()
            where U : BaseUserProfile, new()
        {

            // Reads the user settings synchronously, while ChangeGlobalSettings awaits its getter.
            var settings = profileManager.GetUserSettingsSync();

            //If it's null it means we need a new one. This should only happen on startup when the profile is accessed and no user has been
            //selected yet, or if the application is changed to a new application id.
            if (settings == null)
            {
                settings = new U();
            }

            // This is the same object, not a copy: applyChanges mutates the fetched settings in
            // place before they are saved.
            var newSettings = settings;

            applyChanges(newSettings);

            // Returns whatever the save returns, not necessarily the object that was passed in.
            return await profileManager.SaveUserSettingsAsync(newSettings);

        }

        public static async Task<G> ChangeGlobalSettings <G, U>(this IProfileManager<G, U> profileManager, System.Action<G> applyChanges)
            where G : BaseProfile, new()
            where U : BaseUserProfile, new()
        {

            var settings = await profileManager.GetGlobalSettingsAsync();

            //If it's null it means we need a new one. This should only happen on startup when the profile is accessed and no user has been
            //selected yet, or if the application is changed to a new application id.
            if (settings == null)
            {
                settings = new G();
            }

            // As with user settings, the changes are applied directly to the fetched or newly
            // created instance.
            var newSettings = settings;

            applyChanges(newSettings);

            return await profileManager.SaveGlobalSettingsAsync(newSettings);

        }

    }
}
