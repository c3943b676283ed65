// Stand-in for Xamarin.Forms.Platform.Android's start-up (Forms.Init, the platform services, device info,
// ticker, system resources, context extensions and the export attributes), headless: the main looper is
// the UI thread, the screen is the one Android.Util.DisplayMetrics describes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Button), typeof(ButtonRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(ImageButton), typeof(ImageButtonRenderer))]
[assembly: ExportRenderer(typeof(Xamarin.Forms.RadioButton), typeof(RadioButtonRenderer))]
[assembly: ExportRenderer(typeof(FlyoutPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.FlyoutPageRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer))]
[assembly: ExportImageSourceHandler(typeof(FileImageSource), typeof(FileImageSourceHandler))]
[assembly: ExportImageSourceHandler(typeof(StreamImageSource), typeof(StreamImagesourceHandler))]
[assembly: ExportImageSourceHandler(typeof(UriImageSource), typeof(ImageLoaderSourceHandler))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity Forms was last initialised with.
        /// </summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle) => Init(activity, bundle, null);

        /// <summary>
        /// Puts the headless platform in place once, and registers the renderers, effects, image source
        /// handlers and dependencies that the loaded assemblies export.
        /// </summary>
        public static void Init(Context activity, Bundle bundle, Assembly resourceAssembly)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is always Phone here; Xamarin.Forms picks Tablet or Phone from the
            // screen's smallest width.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            // A page's DisplayPromptAsync is shown as the system's dialog with a text field, which the host answers.
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.PromptArguments>(Device.PlatformServices, Page.PromptSignalName, (page, arguments) => global::Android.App.ActivityHost.ShowPrompt(arguments));
            // A page's DisplayAlert is shown as the system's alert dialog, which the host answers.
            MessagingCenter.Subscribe<Page, AlertArguments>(Device.PlatformServices, Page.AlertSignalName, (page, arguments) => global::Android.App.ActivityHost.ShowAlert(arguments));
            IsInitialized = true;
        }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);
    }

    public static class ContextExtensions
    {
        public static double FromPixels(this Context self, double pixels) => pixels / self.Resources.DisplayMetrics.Density;

        public static float ToPixels(this Context self, double dp) => (float)Math.Round(dp * self.Resources.DisplayMetrics.Density);

        /// <summary>
        /// Only a context that is itself a FragmentActivity works here; Xamarin.Forms also unwraps
        /// ContextWrapper base contexts to find the activity.
        /// </summary>
        public static AndroidX.Fragment.App.FragmentManager GetFragmentManager(this Context context)
            => (context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager
               ?? throw new InvalidOperationException("Unable to find a fragment manager for " + context);
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms reads the night mode from the current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        /// <summary>
        /// The loaded assemblies and everything they reference, so that the exports of an assembly the
        /// app has not touched yet are registered too.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            // Xamarin.Forms returns the app domain's loaded assemblies only; this stub also loads,
            // breadth first, every non-framework assembly they reference, once per simple name,
            // skipping any that fails to load with an IOException or BadImageFormatException.
            var found = new Dictionary<string, Assembly>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                var name = assembly.GetName().Name;
                if (found.ContainsKey(name))
                    continue;
                found[name] = assembly;
                if (IsFramework(name))
                    continue;
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (found.ContainsKey(reference.Name) || IsFramework(reference.Name))
                        continue;
                    try
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                    catch (IOException)
                    {
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
            }
            return found.Values.ToArray();
        }

        static bool IsFramework(string name) => name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal);

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                var memory = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                return memory;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(global::Android.App.Application.Context.FilesDir.Path, ".isolated-storage"));

        public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            foreach (var activity in global::Android.App.ActivityHost.Activities)
                activity.Finish();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var renderer = Platform.GetRenderer(view);
            if (renderer == null)
                return HeadlessMeasure.Estimate(view, widthConstraint, heightConstraint);
            var context = renderer.View.Context;
            var size = renderer.GetDesiredSize(ToPixels(context, widthConstraint), ToPixels(context, heightConstraint));
            return new SizeRequest(
                new Size(context.FromPixels(size.Request.Width), context.FromPixels(size.Request.Height)),
                new Size(context.FromPixels(size.Minimum.Width), context.FromPixels(size.Minimum.Height)));
        }

        static int ToPixels(Context context, double value) => double.IsInfinity(value) ? int.MaxValue : (int)context.ToPixels(value);
    }

    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;

        public IsolatedStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            this.metrics = metrics;
            // Orientation is set once from the metrics; Xamarin.Forms updates it when the
            // configuration changes. With 1080 by 1920 pixels it is Portrait, and a square screen
            // also counts as Portrait.
            CurrentOrientation = metrics.HeightPixels >= metrics.WidthPixels ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
        }

        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

        public override double ScalingFactor => metrics.Density;
    }

    /// <summary>
    /// Animation frames at 60 per second, sent on the main looper.
    /// </summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            // Fixed font sizes here; Xamarin.Forms takes these styles from the Android theme's
            // text appearances.
            resources[Device.Styles.TitleStyleKey] = TextStyle(24, FontAttributes.Bold);
            resources[Device.Styles.SubtitleStyleKey] = TextStyle(16, FontAttributes.None);
            resources[Device.Styles.BodyStyleKey] = TextStyle(14, FontAttributes.None);
            resources[Device.Styles.CaptionStyleKey] = TextStyle(12, FontAttributes.None);
            resources[Device.Styles.ListItemTextStyleKey] = TextStyle(16, FontAttributes.None);
            resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14, FontAttributes.None);
            return resources;
        }

        static Style TextStyle(double fontSize, FontAttributes attributes) => new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = fontSize },
                new Setter { Property = Label.FontAttributesProperty, Value = attributes }
            }
        };
    }

    /// <summary>
    /// Size estimates for views without a native measure: text at 0.55 of the font size a character and
    /// 1.3 of it a line, standard control sizes otherwise (Forms units).
    /// </summary>
    static class HeadlessMeasure
    {
        public static SizeRequest Estimate(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = double.IsInfinity(widthConstraint) ? 360 : widthConstraint;
            var height = double.IsInfinity(heightConstraint) ? 640 : heightConstraint;
            switch (view)
            {
                case Label label:
                    return Text(label.Text ?? label.FormattedText?.ToString(), label.FontSize, widthConstraint, 0, 0);
                case Button button:
                    return Text(button.Text, button.FontSize, widthConstraint, 32, 48);
                case Xamarin.Forms.RadioButton radio:
                    return Text(radio.Content?.ToString(), 14, widthConstraint, 32, 48);
                case Entry _:
                case Editor _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return new SizeRequest(new Size(Math.Min(width, 200), 48));
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case CheckBox _:
                    return new SizeRequest(new Size(32, 32));
                case ProgressBar _:
                    return new SizeRequest(new Size(width, 4));
                case Slider _:
                    return new SizeRequest(new Size(width, 40));
                case ItemsView _:
                case ListView _:
                case TableView _:
                case WebView _:
                    return new SizeRequest(new Size(width, Math.Min(height, 400)));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }

        static SizeRequest Text(string text, double fontSize, double widthConstraint, double padding, double minimumHeight)
        {
            if (fontSize <= 0)
                fontSize = 14;
            var lineHeight = fontSize * 1.3;
            var textWidth = (text ?? string.Empty).Length * fontSize * 0.55;
            var available = widthConstraint - padding;
            var lines = 1;
            if (!double.IsInfinity(widthConstraint) && available > 0 && textWidth > available)
            {
                lines = (int)Math.Ceiling(textWidth / available);
                textWidth = available;
            }
            return new SizeRequest(new Size(textWidth + padding, Math.Max(minimumHeight, lines * lineHeight + (padding > 0 ? 16 : 0))));
        }
    }
}
