/*
 * Returns the installed app version as tracked by Xamarin.Essentials VersionTracking.
 */
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Helper
{
    public static class ApplicationHelper
    {
        public static string GetCurrentVersionString()
        {
            return VersionTracking.CurrentVersion;
        }
    }
}
