using System;
using System.IO;
using MvvmCross;
using Pribevel.Cameras;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Core.Services;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Core
{
    /// <summary>
    /// The app's container, event hub and Application.Current are process-wide, so these tests
    /// run one at a time, on one app started once by CoreApp.Initialize on a temporary data
    /// folder.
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

        public CoreAppFixture()
        {
            MockPlatformServices.Install();
            // A profile asks the platform for the internal camera's settings when it is built.
            DependencyService.Register<IGetCameraSettings, TestCameraSettings>();

            // The app keeps its data in the user's documents folder, which follows HOME.
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);

            new CoreApp().Initialize();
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

        public class TestCameraSettings : IGetCameraSettings
        {
            public CameraSettings InternalCameraNoPrompt() => new CameraSettings();
        }
    }
}
