// Stand-in for Xamarin.Essentials.Connectivity: the device is online (Internet over WiFi) unless
// PRIBEVEL_NETWORK_ACCESS names another NetworkAccess (e.g. None) or PRIBEVEL_CONNECTION_PROFILES
// lists other profiles (comma separated, may be empty).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceSettings.Enum("PRIBEVEL_NETWORK_ACCESS", NetworkAccess.Internet);

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var profiles = DeviceSettings.Get("PRIBEVEL_CONNECTION_PROFILES");
                if (profiles == null)
                    return NetworkAccess == NetworkAccess.None ? new ConnectionProfile[0] : new[] { ConnectionProfile.WiFi };
                return profiles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => (ConnectionProfile)Enum.Parse(typeof(ConnectionProfile), x.Trim(), true)).ToArray();
            }
        }
    }
}
