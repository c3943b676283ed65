using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Views;
using Pribevel.Mobile.Droid;
using Pribevel.Store;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Jobs9
{
    /// <summary>
    /// Issue 9: sign in, the mirror at sign-in, offline sign-in, sign in again on the next start, sign
    /// out, and the support package from the login page, each through the started app.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SignInJobsTests : IDisposable
    {
        private const string User = CloudFixture.UserName;
        private const string Password = CloudFixture.Password;

        private readonly AppDriver _app;

        public SignInJobsTests(AppDriver app)
        {
            _app = app;
        }

        /// <summary>
        /// Each test leaves the app signed out at the login page, also when it fails half way.
        /// </summary>
        public void Dispose()
        {
            if (!(_app.ShownPage is LoginPage))
                _app.SignOut();
        }

        [Fact]
        public void SignIn_ShowsTheHomeWithTheMenuAndTheDetail()
        {
            _app.SignIn(User, Password);

            Assert.IsType<MainDetailPage>(_app.ShownPage);
            _app.OpenMenu();
            Assert.IsType<MenuPage>(_app.ShownPage);
            _app.Find(User);
            _app.Find(Mvx.IoCProvider.Resolve<IProfileService>().ActiveProfile.Name);
            _app.Find("Version " + ApplicationHelper.GetCurrentVersionString());
            _app.AssertNoErrors();
        }

        [Fact]
        public void LoginPage_SignInWaitsForBothFields_EyeShowsThePassword_WrongPasswordStays()
        {
            _app.WaitUntil(() => _app.ShownPage is LoginPage);
            var signIn = _app.Find("Sign In");
            var password = (Entry)_app.EntryAfter("Password");
            _app.Type("Account Name", "");
            _app.Type("Password", "");
            Assert.False(ActivityHost.Run(() => signIn.IsEnabled));
            _app.Type("Account Name", User);
            Assert.False(ActivityHost.Run(() => signIn.IsEnabled));
            _app.Type("Password", "not-" + Password);
            Assert.True(ActivityHost.Run(() => signIn.IsEnabled));

            Assert.True(ActivityHost.Run(() => password.IsPassword));
            var eye = _app.Shown().OfType<ImageButton>().Single();
            _app.Tap(eye);
            Assert.False(ActivityHost.Run(() => password.IsPassword));
            _app.Tap(eye);
            Assert.True(ActivityHost.Run(() => password.IsPassword));

            _app.TakeToasts();
            _app.Tap(signIn);
            _app.Find("Error Signing In.");
            Assert.IsType<LoginPage>(_app.ShownPage);
            Assert.Contains("Error Signing In.", _app.TakeToasts());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task SignIn_MirrorsTheCloudProfilesAndTheUserContextIntoTheStore()
        {
            _app.SignIn(User, Password);

            var profiles = await Mvx.IoCProvider.Resolve<IProfileService>().Manager.GetAllAsync(MobileProfileSerializer.Current);
            Assert.True(profiles.Single(p => p.Name == "Core logging").ReadOnly);

            var store = Mvx.IoCProvider.Resolve<IStoreProvider>().Store;
            var workspace = Assert.Single(await store.GetLocalWorkspacesAsync());
            Assert.Equal("Exploration", workspace.Name);
            var dataset = Assert.Single(await store.GetLocalDatasetsAsync(workspace.Id));
            Assert.Equal("Drilling", dataset.Name);
            var imageTypes = new List<string>();
            foreach (var imageryType in await store.GetLocalImageryTypesAsync(dataset.Id))
                imageTypes.AddRange((await store.GetLocalImageTypesAsync(imageryType.Id)).Select(t => imageryType.Name + "/" + t.Name));
            Assert.Equal(new[] { "Core Photos/Dry", "Core Photos/Wet", "Field Photos/Outcrop" }, imageTypes.OrderBy(n => n));
            Assert.Equal(new[] { "SS-01", "SS-02" }, (await store.GetLocalSurveyStationsAsync(workspace.Id)).Select(s => s.Name).OrderBy(n => n));
        }

        /// <summary>
        /// The cloud goes away by pointing the app's own host setting (AppConfiguration.ApiHost, which
        /// PRIBEVEL_API_HOST fills at start and each sign-in reads) at a port nobody listens on.
        /// </summary>
        [Fact]
        public void SignIn_WhileTheCloudCannotBeReached_UsesTheStoredPassword()
        {
            _app.SignIn(User, Password);
            _app.SignOut();
            var configuration = (AppConfiguration)Mvx.IoCProvider.Resolve<IAppConfiguration>();
            var host = configuration.ApiHost;
            configuration.ApiHost = ClosedPortUrl();
            try
            {
                _app.Type("Account Name", User);
                _app.Type("Password", "not-" + Password);
                _app.Tap("Sign In");
                _app.Find("Error Signing In.");
                Assert.IsType<LoginPage>(_app.ShownPage);

                _app.Type("Password", Password);
                _app.Tap("Sign In");
                _app.WaitUntil(() => _app.AtHomePage);
                _app.SignOut();
            }
            finally
            {
                configuration.ApiHost = host;
            }
            _app.AssertNoErrors();
        }

        /// <summary>
        /// The next start is the launcher starting SplashScreen again after the user left the app
        /// (its activity finished) without signing out: the app start shows the login page, whose
        /// ViewAppearing signs in with the last login. After a sign-out the next start stays there.
        /// </summary>
        [Fact]
        public void NextStart_SignsInWithTheLastLogin_UnlessSignedOut()
        {
            _app.SignIn(User, Password);
            Restart();
            _app.WaitUntil(() => _app.AtHomePage, TimeSpan.FromSeconds(60));
            Assert.Equal(CloudFixture.UserId, Mvx.IoCProvider.Resolve<IProfileService>().GlobalSettings.ActiveUserId);

            _app.SignOut();
            Restart();
            _app.WaitUntil(() => _app.ShownPage is LoginPage);
            _app.Settle();
            System.Threading.Thread.Sleep(1000);
            Assert.IsType<LoginPage>(_app.ShownPage);
            Assert.Null(_app.TryFind("Error Signing In."));
            _app.AssertNoErrors();
        }

        /// <summary>
        /// The cloud no longer takes the stored password (it was changed since): the sign-in at the next
        /// start fails and leaves the login page with its error, signed out.
        /// </summary>
        [Fact]
        public async Task NextStart_WithAStoredPasswordTheCloudRefuses_StaysAtTheLoginPage()
        {
            _app.SignIn(User, Password);
            var profileService = Mvx.IoCProvider.Resolve<IProfileService>();
            var old = Mvx.IoCProvider.Resolve<IDataProtectionService>().Protect(new NetworkCredential("", "old-" + Password).SecurePassword);
            await profileService.SaveGlobalSettings(settings => settings.Users[User].Credentials = old);

            Restart();

            _app.Find("Error Signing In.");
            Assert.IsType<LoginPage>(_app.ShownPage);
            Assert.Equal(Guid.Empty, profileService.GlobalSettings.ActiveUserId);
            _app.AssertNoErrors();
        }

        [Fact]
        public void SignOut_ReturnsToTheLoginPageAndDropsTheUser()
        {
            _app.SignIn(User, Password);
            _app.OpenMenu();
            _app.Tap("Sign Out");

            _app.WaitUntil(() => _app.ShownPage is LoginPage);
            Assert.Equal(Guid.Empty, Mvx.IoCProvider.Resolve<IProfileService>().GlobalSettings.ActiveUserId);
            Assert.Null(Mvx.IoCProvider.Resolve<IStoreProvider>().Store);
            _app.AssertNoErrors();
        }

        /// <summary>
        /// Six taps on the logo, each within 1.5 s of the last, write the package to the pictures folder
        /// and hand it to the share sheet; five do nothing.
        /// </summary>
        [Fact]
        public void SixTapsOnTheLogo_WriteTheSupportPackageAndShareIt()
        {
            _app.WaitUntil(() => _app.ShownPage is LoginPage);
            var log = Path.Combine(_app.DataFolder, "logs", "mobile_capture-0.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "capture");
            var package = Path.Combine(Mvx.IoCProvider.Resolve<IEnvironmentHelper>().DirectoryPictures, "PribevelSupportPackage.zip");
            File.Delete(package);
            var logo = _app.Shown().OfType<Image>().Single(i => ActivityHost.Run(() => i.GestureRecognizers.Any()));
            var shared = new Shared();
            Trace.Listeners.Add(shared);
            try
            {
                _app.TakeToasts();
                for (var tap = 0; tap < 5; tap++)
                    _app.Tap(logo);
                _app.Settle();
                Assert.False(File.Exists(package));

                _app.Tap(logo);
                _app.WaitUntil(() => shared.Lines.Any());
            }
            finally
            {
                Trace.Listeners.Remove(shared);
            }

            Assert.Contains("Support Packaged Saved", _app.TakeToasts());
            Assert.Equal("Share: Send Support Package: " + package, shared.Lines.Single());
            using (var zip = ZipFile.OpenRead(package))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains(names, n => n.StartsWith("db/PribevelProfiles-"));
                Assert.Contains(names, n => n.StartsWith("db/PribevelStorage-"));
                Assert.Contains("logs/mobile_capture-0.log", names);
                using (var details = new StreamReader(zip.GetEntry("details.txt").Open()))
                {
                    var text = details.ReadToEnd();
                    Assert.Contains("#LoginScreen", text);
                    Assert.Contains("Total Storage: ", text);
                }
            }
            _app.AssertNoErrors();
        }

        private void Restart()
        {
            ActivityHost.Run(() => ActivityHost.CurrentActivity.Finish());
            ActivityHost.Start<SplashScreen>();
        }

        private static string ClosedPortUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// The lines the share sheet stand-in writes to the trace log.
        /// </summary>
        private class Shared : TraceListener
        {
            public List<string> Lines { get; } = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                if (message.StartsWith("Share: "))
                    lock (Lines)
                        Lines.Add(message);
            }
        }
    }
}
