using System;
using Pribevel.Utils;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Services
{
    public class AppConfiguration : IAppConfiguration
    {
        /// <summary>
        /// Default is ten minutes between syncs.
        /// </summary>
        public int SyncFrequencyInMinutes { get; set; } = 10;
        public string ApiHost { get; set; } = Environment.GetEnvironmentVariable("PRIBEVEL_API_HOST") ?? "https://cloud.example";
        public string RollingBackupsFolder => string.Empty;
        public int MaxCleanupAttempts { get; set; } = 5;
        public int BackupNumber => 0;
        public int DefaultMaxNumberOfImagesToKeep { get; set; } = 5000;
        public int DefaultNumberOfImagesIncrementSize { get; set; } = 100;
        /// <summary>
        /// Both branches of the platform check resolve to the same MyDocuments folder, so every
        /// platform gets the same data location. The PRIBEVEL_DATA_FOLDER setting, when given, is
        /// used instead.
        /// </summary>
        public string DataFolder { get; set; } = Environment.GetEnvironmentVariable("PRIBEVEL_DATA_FOLDER") ?? (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        public string UserDataFolder { get; set; } = string.Empty;
        /// <summary>
        /// Relative file paths are used only when running on iOS; every other platform gets false.
        /// </summary>
        public bool UseRelativeFilePaths => Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;
        public bool UseImageUploadProgressEvents => false;
    }
}
