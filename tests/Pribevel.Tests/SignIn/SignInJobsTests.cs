/*
 * Drives the running Android app through AppDriver to check sign-in, sign-out, automatic sign-in
 * on the next start, and the support package from the login page. Services and view properties are
 * read inside ActivityHost.Run by resolving them from the MvvmCross IoC container. DisposeAsync
 * signs out whenever a page other than the login page is shown, so the next test on the shared app
 * begins signed out. Restart finishes the current activity and starts SplashScreen again, which
 * makes the app start run with whatever global settings a test stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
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

namespace Pribevel.Tests.SignIn
{
    /// <summary>
    /// Sign in, the mirror at sign-in, offline sign-in, sign in again on the next start, sign
    /// out, and the support package from the login page, each through the started app.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SignInJobsTests : IAsyncLifetime
    {
        /// <summary>
        /// The account comes from the cloud fixture, so the app signs in to the same account the
        /// other cloud tests use.
        /// </summary>
        private const string User = CloudFixture.UserName;
        private const string Password = CloudFixture.Password;

        private readonly AppDriver _app;

        public SignInJobsTests(AppDriver app)
        {
            _app = app;
        }

        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Each test leaves the app signed out at the login page, also when it fails half way.
        /// </summary>
        public async Task DisposeAsync()
        {
            // Checks the shown page rather than tracking state, so a test that already signed out
            // or never left the login page is not signed out again.
            if (!(_app.ShownPage is LoginPage))
                await _app.SignOut();
        }

        [Fact]
        public async Task SignIn_ShowsTheHomeWithTheMenuAndTheDetail()
        {
            await _app.SignIn(User, Password);

            Assert.IsType<MainDetailPage>(_app.ShownPage);
            await _app.OpenMenu();
            Assert.IsType<MenuPage>(_app.ShownPage);
            await _app.Find(User);
            // The menu must show the active profile's name, which is read from the profile service
            // after sign-in.
            await _app.Find(ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IProfileService>().ActiveProfile.Name));
            await _app.Find("Version " + ApplicationHelper.GetCurrentVersionString());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task LoginPage_SignInWaitsForBothFields_EyeShowsThePassword_WrongPasswordStays()
        {
            await _app.WaitUntil(() => _app.ShownPage is LoginPage);
            var signIn = await _app.Find("Sign In");
            var password = (Entry)await _app.EntryAfter("Password");
            // Clearing both fields first makes the Sign In button start disabled, whatever an
            // earlier test typed.
            await _app.Type("Account Name", "");
            await _app.Type("Password", "");
            Assert.False(ActivityHost.Run(() => signIn.IsEnabled));
            await _app.Type("Account Name", User);
            Assert.False(ActivityHost.Run(() => signIn.IsEnabled));
            // Any non-empty password enables the button. A wrong one is used so that the tap below
            // fails.
            await _app.Type("Password", "not-" + Password);
            Assert.True(ActivityHost.Run(() => signIn.IsEnabled));

            Assert.True(ActivityHost.Run(() => password.IsPassword));
            // The eye must be the only ImageButton on the page. Single fails if there are none or
            // several.
            var eye = _app.Shown().OfType<ImageButton>().Single();
            await _app.Tap(eye);
            Assert.False(ActivityHost.Run(() => password.IsPassword));
            await _app.Tap(eye);
            Assert.True(ActivityHost.Run(() => password.IsPassword));

            // The result is discarded, so the later TakeToasts is checked only against toasts
            // produced by this tap.
            _app.TakeToasts();
            await _app.Tap(signIn);
            await _app.Find("Error Signing In.");
            Assert.IsType<LoginPage>(_app.ShownPage);
            Assert.Contains("Error Signing In.", _app.TakeToasts());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task SignIn_MirrorsTheCloudProfilesAndTheUserContextIntoTheStore()
        {
            await _app.SignIn(User, Password);

            // Builds one string per stored profile and per local store entry, so a single list can
            // be checked against both the profile service and the store.
            var found = await ActivityHost.Run(async () =>
            {
                var names = new List<string>();
                foreach (var profile in await Mvx.IoCProvider.Resolve<IProfileService>().Manager.GetAllAsync(MobileProfileSerializer.Current))
                    names.Add("profile " + profile.Name + (profile.ReadOnly ? " (read-only)" : ""));
                var store = Mvx.IoCProvider.Resolve<IStoreProvider>().Store;
                foreach (var workspace in await store.GetLocalWorkspacesAsync())
                {
                    foreach (var station in await store.GetLocalSurveyStationsAsync(workspace.Id))
                        names.Add($"station {workspace.Name}/{station.Name}");
                    // Walks workspace, dataset, imagery type and image type, naming each image
                    // type by its slash-joined path. An imagery type with no image types adds
                    // nothing.
                    foreach (var dataset in await store.GetLocalDatasetsAsync(workspace.Id))
                        foreach (var imageryType in await store.GetLocalImageryTypesAsync(dataset.Id))
                            foreach (var imageType in await store.GetLocalImageTypesAsync(imageryType.Id))
                                names.Add($"{workspace.Name}/{dataset.Name}/{imageryType.Name}/{imageType.Name}");
                }
                return names;
            });

            // Only the mirrored profile is checked by name. The other profile strings are dropped
            // below by the prefix filter.
            Assert.Contains("profile Core logging (read-only)", found);
            // Ordinal sorting fixes the expected order. 'E' (69) sorts before 's' (115), so every
            // Exploration path comes before the station entries. Within them, Core Photos sorts
            // before Field Photos.
            Assert.Equal(new[]
            {
                "Exploration/Drilling/Core Photos/Dry", "Exploration/Drilling/Core Photos/Lithology Map", "Exploration/Drilling/Core Photos/Wet", "Exploration/Drilling/Field Photos/Outcrop",
                "station Exploration/SS-01", "station Exploration/SS-02"
            }, found.Where(n => !n.StartsWith("profile ")).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// The cloud goes away by pointing the app's own host setting (AppConfiguration.ApiHost, which
        /// PRIBEVEL_API_HOST fills at start and each sign-in reads) at a port nobody listens on.
        /// </summary>
        [Fact]
        public async Task SignIn_WhileTheCloudCannotBeReached_UsesTheStoredPassword()
        {
            await _app.SignIn(User, Password);
            await _app.SignOut();
            // The cast gives access to the settable ApiHost on the configuration instance the app
            // itself reads.
            var configuration = ActivityHost.Run(() => (AppConfiguration)Mvx.IoCProvider.Resolve<IAppConfiguration>());
            var host = configuration.ApiHost;
            // With the cloud unreachable, the two sign-ins below take the offline path. A wrong
            // password is still refused, while the password from the earlier online sign-in is
            // accepted.
            configuration.ApiHost = ClosedPortUrl();
            try
            {
                await _app.Type("Account Name", User);
                await _app.Type("Password", "not-" + Password);
                await _app.Tap("Sign In");
                await _app.Find("Error Signing In.");
                Assert.IsType<LoginPage>(_app.ShownPage);

                await _app.Type("Password", Password);
                await _app.Tap("Sign In");
                await _app.WaitUntil(() => _app.AtHomePage);
                // The user context stored with the user validates the profiles as online.
                Assert.All(await ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IProfileService>().Manager.GetAllAsync(MobileProfileSerializer.Current)), profile => Assert.True(profile.IsValid));
                await _app.SignOut();
            }
            finally
            {
                // Restored in finally even when an assert fails, because the configuration object
                // is shared with every later test in the collection.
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
        public async Task NextStart_SignsInWithTheLastLogin_UnlessSignedOut()
        {
            await _app.SignIn(User, Password);
            // Waits up to 60 seconds, because the home page appears only after both the app start
            // and its automatic sign-in have finished.
            Restart();
            await _app.WaitUntil(() => _app.AtHomePage, TimeSpan.FromSeconds(60));
            // The automatic sign-in made the fixture's user active again without any typing.
            Assert.Equal(CloudFixture.UserId, ActiveUserId());

            await _app.SignOut();
            Restart();
            await _app.WaitUntil(() => _app.ShownPage is LoginPage);
            // The fixed delay and Settle give any sign-in started by the app start time to change
            // the page. The login page and the absence of the error text then show that none ran.
            await Task.Delay(1000);
            await _app.Settle();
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
            await _app.SignIn(User, Password);
            // NetworkCredential turns the string into a SecureString. The stored password then
            // differs from the one the cloud accepts, so the next start signs in with credentials
            // the cloud refuses.
            var old = new NetworkCredential("", "old-" + Password).SecurePassword;
            // Users is keyed by account name, and Credentials holds the protected form that the
            // sign-in at the next start reads back.
            await ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IProfileService>().SaveGlobalSettings(settings =>
                settings.Users[User].Credentials = Mvx.IoCProvider.Resolve<IDataProtectionService>().Protect(old)));

            Restart();

            await _app.Find("Error Signing In.");
            Assert.IsType<LoginPage>(_app.ShownPage);
            // Guid.Empty as the active user id means nobody is signed in after the refused
            // automatic sign-in.
            Assert.Equal(Guid.Empty, ActiveUserId());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task SignOut_ReturnsToTheLoginPageAndDropsTheUser()
        {
            await _app.SignIn(User, Password);
            await _app.OpenMenu();
            await _app.Tap("Sign Out");

            await _app.WaitUntil(() => _app.ShownPage is LoginPage);
            Assert.Equal(Guid.Empty, ActiveUserId());
            // Once signed out, the store provider holds no store.
            Assert.Null(ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IStoreProvider>().Store));
            _app.AssertNoErrors();
        }

        /// <summary>
        /// Six taps on the logo, each within 1.5 s of the last, write the package to the pictures folder
        /// and hand it to the share sheet; five do nothing. A failed sign-in before leaves credentials
        /// the package's details sign in with again.
        /// </summary>
        [Fact]
        public async Task SixTapsOnTheLogo_WriteTheSupportPackageAndShareIt()
        {
            await _app.WaitUntil(() => _app.ShownPage is LoginPage);
            await _app.Type("Account Name", User);
            await _app.Type("Password", "not-" + Password);
            await _app.Tap("Sign In");
            await _app.Find("Error Signing In.");
            // Writes a log file in the data folder's logs directory, so the zip is checked to
            // include it under logs/.
            var log = Path.Combine(_app.DataFolder, "logs", "mobile_capture-0.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "capture");
            var package = Path.Combine(ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IEnvironmentHelper>().DirectoryPictures), "PribevelSupportPackage.zip");
            // Removes any package left by an earlier run, so a File.Exists of false after five
            // taps proves those taps wrote nothing.
            File.Delete(package);
            // The logo is the single Image with a gesture recognizer. Single fails if none or
            // several have one.
            var logo = _app.Shown().OfType<Image>().Single(i => ActivityHost.Run(() => i.GestureRecognizers.Any()));
            var shared = new Shared();
            // Added to the global Trace listeners to catch the share request. It is removed in
            // finally so later tests do not write into it.
            Trace.Listeners.Add(shared);
            try
            {
                _app.TakeToasts();
                // Five taps are one short of the six needed. Settle lets any work they started
                // finish before the file check.
                for (var tap = 0; tap < 5; tap++)
                    await _app.Tap(logo);
                await _app.Settle();
                Assert.False(File.Exists(package));

                await _app.Tap(logo);
                // Waits for the traced share line rather than the file, since the share is
                // requested after the package is written.
                await _app.WaitUntil(() => shared.Lines.Any());
            }
            finally
            {
                Trace.Listeners.Remove(shared);
            }

            Assert.Contains("Support Packaged Saved", _app.TakeToasts());
            // Single also checks that the share was requested exactly once, naming the package
            // path.
            Assert.Equal("Share: Send Support Package: " + package, shared.Lines.Single());
            using (var zip = ZipFile.OpenRead(package))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                // Database files sit under db/ with a suffix the test does not fix, so only their
                // prefixes are matched.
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

        /// <summary>
        /// Reads the global settings afresh on every call, so it reflects the state after a restart
        /// or sign-out.
        /// </summary>
        private static Guid ActiveUserId() => ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IProfileService>().GlobalSettings.ActiveUserId);

        private void Restart()
        {
            // Finishing the current activity first matches the user leaving the app. Starting
            // SplashScreen then runs the app start again.
            ActivityHost.Run(() => ActivityHost.CurrentActivity.Finish());
            ActivityHost.Start<SplashScreen>();
        }

        private static string ClosedPortUrl()
        {
            return $"http://127.0.0.1:{CloudFixture.FreePort()}/";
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
                // Keeps only lines starting with "Share: ". The lock guards the list because the
                // test's wait loop reads it while trace writes arrive.
                if (message.StartsWith("Share: "))
                    lock (Lines)
                        Lines.Add(message);
            }
        }
    }
}
