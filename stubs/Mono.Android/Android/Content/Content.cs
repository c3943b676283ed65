// Stand-in for Android.Content (Mono.Android): contexts over the device's storage folder, intents,
// the content resolver over file uris, resources and the package-manager enums.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";

        public virtual Context ApplicationContext => Application.Context;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        /// <summary>
        /// The app's folder on the shared storage: &lt;storage&gt;/Android/data/files[/type].
        /// </summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) => Folder("Android", "data", "files", type);

        public virtual Java.IO.File FilesDir => Folder("data", "files", null);

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == CameraService ? Android.Hardware.Camera2.CameraManager.Instance : null;

        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivity(Intent intent) => ActivityHost.StartActivity(intent, null, -1);

        static Java.IO.File Folder(string first, string second, string third, string type = null)
        {
            var path = Path.Combine(ActivityHost.StorageFolder, first, second);
            if (third != null)
                path = Path.Combine(path, third);
            if (!string.IsNullOrEmpty(type))
                path = Path.Combine(path, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        /// <summary>
        /// The activity class an explicit intent starts; null for an intent another app answers.
        /// </summary>
        internal Type ComponentType { get; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }

    /// <summary>
    /// Every uri the device hands out is a file uri, so streams open the file behind it.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(uri.Path, FileMode.Create, FileAccess.Write);

        public Stream OpenInputStream(Android.Net.Uri uri) => new FileStream(uri.Path, FileMode.Open, FileAccess.Read);

        public string GetType(Android.Net.Uri uri) => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(uri.Path));
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Sensor = 4
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Keyboard = 16,
        Navigation = 64,
        Orientation = 128,
        ScreenSize = 1024,
        Density = 4096
    }
}
