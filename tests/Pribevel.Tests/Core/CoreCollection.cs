using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Forms.Core;
using MvvmCross.ViewModels;
using Pribevel.Cameras;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Pribevel.Store;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Core
{
    /// <summary>
    /// The app's container, event hub and Application.Current are process-wide, so these tests
    /// run one at a time, on one app started once, as the Android setup starts it, on a temporary
    /// data folder.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CoreCollection : ICollectionFixture<CoreAppFixture>
    {
        public const string Name = "Core";
    }

    public class CoreAppFixture : IDisposable
    {
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pribevel-core-" + Guid.NewGuid().ToString("N"));

        public Guid UserId { get; } = Guid.NewGuid();

        public CoreAppFixture()
        {
            MockPlatformServices.Install();
            // Two of the services the Android head supplies: a profile asks for the internal
            // camera's settings when it is built, and the store's sync parts need connectivity.
            DependencyService.Register<IGetCameraSettings, TestCameraSettings>();
            DependencyService.Register<INativeSupport, OfflineNativeSupport>();

            // The app keeps its data in the user's documents folder, which follows HOME.
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Folder);

            new TestSetup().Initialize();
            SignInAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// What a successful sign-in leaves behind: the active user in the global settings, that
        /// user's store loaded and profile selected.
        /// </summary>
        private async Task SignInAsync()
        {
            var profileService = Mvx.IoCProvider.Resolve<IProfileService>();
            var configuration = Mvx.IoCProvider.Resolve<IAppConfiguration>();
            await profileService.Manager.ChangeGlobalSettings<GlobalSettings, UserSettings>(settings =>
            {
                settings.ActiveUserId = UserId;
                settings.ActiveUsername = "tester";
            });
            Mvx.IoCProvider.Resolve<IStoreProvider>().LoadStoreForUser(UserId, configuration.DataFolder, null, configuration.UseRelativeFilePaths);
            await profileService.Manager.SetActiveUserAsync(UserId, MobileProfileSerializer.Current);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _home);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private class TestSetup : MvxFormsSetup
        {
            protected override IMvxApplication CreateApp() => new CoreApp();

            protected override Application CreateFormsApplication() => new App();
        }

        public class TestCameraSettings : IGetCameraSettings
        {
            public CameraSettings InternalCameraNoPrompt() => new CameraSettings();
        }

        public class OfflineNativeSupport : INativeSupport
        {
            public bool IsOnline => false;

            public bool IsOnlineWithWifi => false;

            public bool ForceOffline { get; set; } = true;

            public void ToggleForceOffline() => ForceOffline = !ForceOffline;

            public void DeleteFile(string filePath) => File.Delete(filePath);

            public Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename) => Task.FromResult<string>(null);

            public long EmptyTombstone() => 0;

            public Task<bool> IsOnlineAsync() => Task.FromResult(false);

            public Task StartOnlineTimerAsync() => Task.CompletedTask;

            public Task StopOnlineTimerAsync() => Task.CompletedTask;
        }
    }
}
