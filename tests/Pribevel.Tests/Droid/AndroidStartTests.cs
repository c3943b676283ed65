using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
using Pribevel.Tests.App;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Droid
{
    [Collection(AppCollection.Name)]
    public class AndroidStartTests
    {
        private readonly AppDriver _app;

        public AndroidStartTests(AppDriver app)
        {
            _app = app;
        }

        [Fact]
        public async Task SplashScreen_ShowsTheLoginPage()
        {
            var page = _app.ShownPage;
            Assert.True(page is LoginPage, "shown: " + _app.Describe());
            Assert.IsType<MainActivity>(ActivityHost.CurrentActivity);

            Assert.False(((Entry)await _app.EntryAfter("Account Name")).IsPassword);
            Assert.True(((Entry)await _app.EntryAfter("Password")).IsPassword);
            Assert.IsType<Button>(await _app.Find("Sign In"));
            _app.AssertNoErrors();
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
    }
}
