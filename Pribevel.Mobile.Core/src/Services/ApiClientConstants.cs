/*
 * Holds the live and staging API base addresses as string constants visible only inside this
 * assembly.
 */
using Pribevel.Profiles;
using Pribevel.Telemetry;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Services
{
    internal static class ApiClientConstants
    {
        public const string LIVE_API = "https://io.fieldcapture.example";
        public const string STAGING_API = "https://qaapi.fieldcapture.example";
    }
}
