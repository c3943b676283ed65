// Stand-in for Xamarin.Essentials.DeviceInfo: an Android device whose idiom is Phone unless
// PRIBEVEL_DEVICE_IDIOM says Tablet; its name and OS version are this machine's.
using System;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }

    public enum DevicePlatform
    {
        Unknown,
        Android
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceSettings.Enum("PRIBEVEL_DEVICE_IDIOM", DeviceIdiom.Phone);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => "headless";

        public static string Manufacturer => "unknown";

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }
}
