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

        public virtual Java.IO.File CacheDir => Folder("data", "cache", null);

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
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();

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

        public ICollection<string> Categories => categories;

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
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

        public bool HasExtra(string name) => extras.ContainsKey(name);

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public string[] GetStringArrayExtra(string name) => extras.TryGetValue(name, out var value) ? value as string[] : null;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public long GetLongExtra(string name, long defaultValue) => extras.TryGetValue(name, out var value) && value is long l ? l : defaultValue;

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

        public static Resources GetSystem() => System;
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
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
        FullSensor = 10,
        Locked = 14
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192,
        FontScale = 1073741824
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
