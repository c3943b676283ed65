/*
 * Exposes application settings: the API host, the sync interval in minutes, the cleanup attempt
 * limit, image retention defaults, data and backup folders, and progress-event toggles. Some of
 * them can be set at runtime.
 */
namespace Pribevel.Utils
{
	public interface IAppConfiguration
	{
		string ApiHost { get; }

		int SyncFrequencyInMinutes { get; }

		int MaxCleanupAttempts { get; set; }

		int DefaultMaxNumberOfImagesToKeep { get; set; }

		int DefaultNumberOfImagesIncrementSize { get; set; }

		string DataFolder { get; set; }

		string UserDataFolder { get; set; }

		bool UseRelativeFilePaths { get; }

		string RollingBackupsFolder { get; }

		int BackupNumber { get; }

		bool UseImageUploadProgressEvents { get; }
	}
}
