using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Views;
using MvvmCross;
using Pribevel.Cameras.Mobile;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Views;
using Pribevel.Mobile.Droid;
using Pribevel.Mobile.Droid.Services;
using Pribevel.Tests.Cloud;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Droid
{
    /// <summary>
    /// Starts the app as the start program does: the launcher activity SplashScreen on the Android
    /// stand-in, the cloud setting at the stand-in cloud, the app's folders in a temporary folder.
    /// </summary>
    public class StartedApp : IDisposable
    {
        private static readonly string[] Settings = { "PRIBEVEL_API_HOST", "PRIBEVEL_DATA_FOLDER", "PRIBEVEL_PREFERENCES_FOLDER" };
        private readonly Dictionary<string, string> _previous = Settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);

        public CloudFixture Cloud { get; } = new CloudFixture();

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pribevel-droid-" + Guid.NewGuid().ToString("N"));

        public StartedApp()
        {
            Environment.SetEnvironmentVariable("PRIBEVEL_API_HOST", Cloud.BaseUrl);
            Environment.SetEnvironmentVariable("PRIBEVEL_DATA_FOLDER", Directory.CreateDirectory(Path.Combine(Folder, "data")).FullName);
            Environment.SetEnvironmentVariable("PRIBEVEL_PREFERENCES_FOLDER", Directory.CreateDirectory(Path.Combine(Folder, "preferences")).FullName);
            ActivityHost.StorageFolder = Path.Combine(Folder, "device");
            ActivityHost.ImagesFolder = Directory.CreateDirectory(Path.Combine(Folder, "images")).FullName;

            ActivityHost.Start<SplashScreen>();
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!(ShownPage() is LoginPage) && DateTime.UtcNow < deadline)
            {
                ActivityHost.WaitForIdle(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// The page on top: the current page of a navigation page.
        /// </summary>
        public static Page ShownPage()
        {
            var page = ActivityHost.CurrentPage;
            return (page as NavigationPage)?.CurrentPage ?? page;
        }

        public void Dispose()
        {
            ActivityHost.Run(() => ActivityHost.CurrentActivity?.Finish());
            ActivityHost.WaitForIdle(TimeSpan.FromSeconds(5));
            foreach (var setting in _previous)
            {
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            }
            Cloud.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [Collection("Android device")]
    public class AndroidStartTests : IClassFixture<StartedApp>
    {
        public AndroidStartTests(StartedApp app)
        {
        }

        [Fact]
        public void SplashScreen_ShowsTheLoginPage()
        {
            var page = StartedApp.ShownPage();
            Assert.True(page is LoginPage, "shown: " + page + "; errors: " + string.Join("\n", ActivityHost.TakeErrors()));
            Assert.IsType<MainActivity>(ActivityHost.CurrentActivity);

            var shown = ActivityHost.Run(() => Shown(page).ToList());
            Entry After(string label) => shown.SkipWhile(e => !(e is Label l && l.Text == label)).OfType<Entry>().First();
            Assert.False(After("Account Name").IsPassword);
            Assert.True(After("Password").IsPassword);
            Assert.Contains(shown, e => e is Button button && button.Text == "Sign In");
        }

        [Fact]
        public void CoreAppsPlatformServices_AreTheAndroidHeads()
        {
            Assert.IsType<EnvironmentHelper>(DependencyService.Get<IEnvironmentHelper>());
            Assert.IsType<MobileFileSystemService>(DependencyService.Get<IMobileFileSystemService>());
            Assert.IsType<NativePlatform>(DependencyService.Get<INativePlatform>());
            Assert.IsType<AndroidNativeSupport>(DependencyService.Get<INativeSupport>());
            Assert.IsType<AndroidCameraSettingsProvider>(DependencyService.Get<ICameraSettingsProvider>());
            Assert.IsType<AlertMessageAndroid>(DependencyService.Get<IAlertMessage>());
            Assert.IsType<ReplacePhotoAndroid>(DependencyService.Get<IReplacePhoto>());
            Assert.IsType<AndroidBitmapService>(DependencyService.Get<IBitmapService>());
            Assert.IsType<AudioServiceAndroid>(DependencyService.Get<IAudioService>());
            Assert.IsType<GetCameraSettingsAndroid>(DependencyService.Get<IGetCameraSettings>());
        }

        /// <summary>
        /// The camera screens shoot on the volume keys and ask for the screen to turn; the activity
        /// is what links them to the device.
        /// </summary>
        [Fact]
        public void MainActivity_PublishesTheVolumeKeysAndTurnsTheScreenAsAsked()
        {
            var events = Mvx.IoCProvider.Resolve<IEventService>();
            var received = new List<Message>();
            events.Subscribe<VolumeUpMessage>(received, received.Add);
            events.Subscribe<VolumeDownMessage>(received, received.Add);
            try
            {
                Assert.True(ActivityHost.SendKey(Keycode.VolumeUp));
                Assert.True(ActivityHost.SendKey(Keycode.VolumeDown));
                Assert.IsType<VolumeUpMessage>(received[0]);
                Assert.IsType<VolumeDownMessage>(received[1]);

                events.Publish(new RequestOrientationMessage(this, RequestOrientationMessage.OrientationOption.Landscape));
                ActivityHost.WaitForIdle(TimeSpan.FromSeconds(5));
                Assert.Equal(ScreenOrientation.Landscape, ActivityHost.Run(() => ActivityHost.CurrentActivity.RequestedOrientation));
                events.Publish(new RequestOrientationMessage(this, RequestOrientationMessage.OrientationOption.Unspecified));
                ActivityHost.WaitForIdle(TimeSpan.FromSeconds(5));
                Assert.Equal(ScreenOrientation.Unspecified, ActivityHost.Run(() => ActivityHost.CurrentActivity.RequestedOrientation));
            }
            finally
            {
                events.Unsubscribe(received);
            }
        }

        private static IEnumerable<Element> Shown(Element element)
        {
            yield return element;
            foreach (var child in ActivityHost.ShownChildren(element))
            {
                foreach (var shown in Shown(child))
                {
                    yield return shown;
                }
            }
        }
    }
}
