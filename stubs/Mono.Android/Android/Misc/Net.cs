// Stand-in for Android.Net.Uri, Android.Provider (Settings.Secure, MediaStore), Android.Webkit.MimeTypeMap,
// Android.Util and AndroidX.DocumentFile (Mono.Android, AndroidX) over the file system.
using System;
using System.IO;

namespace Android.Net
{
    /// <summary>
    /// The device's uris are file uris: file:///path.
    /// </summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        /// <summary>
        /// The local path of a file uri; the text itself for a plain path.
        /// </summary>
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : text;

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device id is derived from the machine that plays the device.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name but android_id gives null here, unlike Android, which returns the
                // stored value of the named secure setting. The id is a hash of the machine name,
                // so it stays the same on one machine.
                if (name != AndroidId)
                    return null;
                unchecked
                {
                    long hash = 1469598103934665603;
                    foreach (var c in Environment.MachineName)
                        hash = (hash ^ c) * 1099511628211;
                    return hash.ToString("x16");
                }
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// Unlike Android, a query or fragment is not cut off before the extension is taken, and
        /// the extension is lowercased.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url) => System.IO.Path.GetExtension(url ?? string.Empty).TrimStart('.').ToLowerInvariant();

        public string GetMimeTypeFromExtension(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                    return "image/jpeg";
                case "png":
                    return "image/png";
                case "webp":
                    return "image/webp";
                case "bmp":
                    return "image/bmp";
                case "csv":
                    return "text/csv";
                case "txt":
                    return "text/plain";
                case "zip":
                    return "application/zip";
                case "json":
                    return "application/json";
                default:
                    return null;
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The headless screen: 720 x 1280 pixels at density 2 (360 x 640 device-independent units).
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }

    public class SizeF : Java.Lang.Object
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        readonly string path;

        DocumentFile(string path, Android.Net.Uri uri)
        {
            this.path = path;
            Uri = uri;
        }

        public static DocumentFile FromSingleUri(Android.Content.Context context, Android.Net.Uri singleUri) => new DocumentFile(singleUri.Path, singleUri);

        public static DocumentFile FromFile(Java.IO.File file) => new DocumentFile(file.Path, Android.Net.Uri.FromFile(file));

        public Android.Net.Uri Uri { get; }

        public string Name => System.IO.Path.GetFileName(path);

        public bool IsFile => File.Exists(path);

        public bool Exists() => File.Exists(path) || Directory.Exists(path);

        public long Length() => File.Exists(path) ? new FileInfo(path).Length : 0;

        public bool Delete()
        {
            // A directory is not deleted and gives false here, whereas Android's file-backed
            // DocumentFile deletes a directory together with its contents.
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }
    }
}
