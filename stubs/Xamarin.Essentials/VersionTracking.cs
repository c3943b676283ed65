// Stand-in for Xamarin.Essentials.VersionTracking: records each version the app has run as in the
// preferences, and tells the running version (PRIBEVEL_APP_VERSION, else the versionName of the app's
// AndroidManifest.xml, which the Android head carries as a resource as its package does, else the start
// assembly's).
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string sharedName = "xamarin.essentials.versiontracking";
        const string versionsKey = "VersionTracking.Versions";

        public static void Track()
        {
            var versions = (Preferences.Get(versionsKey, string.Empty, sharedName) ?? string.Empty)
                .Split('|').Where(x => x.Length > 0).ToList();
            if (!versions.Contains(CurrentVersion))
            {
                versions.Add(CurrentVersion);
                Preferences.Set(versionsKey, string.Join("|", versions), sharedName);
            }
        }

        public static string CurrentVersion
        {
            get
            {
                var version = DeviceSettings.Get("PRIBEVEL_APP_VERSION");
                if (!string.IsNullOrWhiteSpace(version))
                    return version;
                var manifest = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .Select(a => a.GetManifestResourceStream("AndroidManifest.xml")).FirstOrDefault(x => x != null);
                if (manifest != null)
                    using (manifest)
                        return (string)XDocument.Load(manifest).Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
                return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
            }
        }
    }
}
