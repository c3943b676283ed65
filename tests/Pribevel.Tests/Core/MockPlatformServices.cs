using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Pribevel.Tests.Core
{
    /// <summary>
    /// Test-only headless platform for Xamarin.Forms: runs main-thread work inline and timers on
    /// the thread pool, so pages can be built and bound without a device.
    /// </summary>
    public class MockPlatformServices : IPlatformServices
    {
        private static bool _installed;

        public static void Install()
        {
            if (_installed)
            {
                return;
            }
            _installed = true;
            Device.PlatformServices = new MockPlatformServices();
            Device.Info = new MockDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, MockResourcesProvider>();
        }

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new MockTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri)
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        private class MockTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        private class MockDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        private class MockResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
