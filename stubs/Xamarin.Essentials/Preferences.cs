// Stand-in for Xamarin.Essentials.Preferences: string values kept in a JSON file per shared name,
// in the folder named by PRIBEVEL_PREFERENCES_FOLDER or else the app's data folder (My Documents).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    static class Preferences
    {
        static readonly object locker = new object();

        public static string Get(string key, string defaultValue, string sharedName)
        {
            lock (locker)
            {
                return Load(sharedName).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value, string sharedName)
        {
            lock (locker)
            {
                var values = Load(sharedName);
                // A null value is stored as null, so a later Get returns null and not its default;
                // Xamarin.Essentials removes the key for a null value instead.
                values[key] = value;
                var path = FilePath(sharedName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Load(string sharedName)
        {
            var path = FilePath(sharedName);
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        static string FilePath(string sharedName)
        {
            var folder = DeviceSettings.Get("PRIBEVEL_PREFERENCES_FOLDER");
            if (string.IsNullOrWhiteSpace(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.GetFullPath(Path.Combine(folder, sharedName + ".json"));
        }
    }
}
