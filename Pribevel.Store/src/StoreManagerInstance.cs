using Pribevel.Telemetry;
using Pribevel.Utils;
using System;
using System.IO;
using System.Linq;

namespace Pribevel.Store
{
    /// <summary>
    /// Opens per-user stores, moves the pre-v2 database file to the v2 name and makes versioned and
    /// dated rolling backup copies.
    /// </summary>
    public class StoreManagerInstance
    {
        private const string DefaultBaseName = "default";

        public static string BaseName { get; set; } = DefaultBaseName;

        /// <summary>
        ///  Get's a store for a given user with dbPath as the daabase file location and storagePath where the uploaded files should be stored. Create on is store does not yet exist.
        /// </summary>
        [Obsolete]
        public static IStoreManager GetStoreForUser(Guid userId,
                                                    INativeSupport nativeSupport,
                                                    string dbPath = null,
                                                    string storagePath = null,
                                                    bool relativePathing = false)
        {
            // An empty user id gives no store at all, so callers must handle a null result.
            if (userId == Guid.Empty) { return null; }

            if (string.IsNullOrWhiteSpace(dbPath))
            {
                dbPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            if (string.IsNullOrWhiteSpace(storagePath))
            {
                // With no storage path given, uploaded files share the database folder.
                storagePath = dbPath;
            }

            string dbFilePath = GetDbPath(dbPath);
            return new StoreManager(dbFilePath, storagePath, userId, nativeSupport, relativePathing);
        }

        /// <summary>
        ///  Get's a store for a given user with dbPath as the daabase file location and appConfiguration where upload settings, like data path and rolling backups are determined. Create on is store does not yet exist.
        /// </summary>
        public static IStoreManager GetStoreForUser(Guid userId,
                                                    INativeSupport nativeSupport,
                                                    IAppConfiguration appConfiguration,
                                                    string dbPath = null,
                                                    bool relativePathing = false)
        {
            if (userId == Guid.Empty) { return null; }

            if (string.IsNullOrWhiteSpace(dbPath)) { dbPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
            // This writes the fallback back into the shared configuration, so later readers of
            // DataFolder see the database folder too.
            if (string.IsNullOrWhiteSpace(appConfiguration.DataFolder)) { appConfiguration.DataFolder = dbPath; }

            string dbFilePath = GetDbPath(dbPath);
            var manager = new StoreManager(dbFilePath, appConfiguration.DataFolder, userId, nativeSupport, relativePathing);
            // The rolling backup is taken on every open, after the move to the v2 file name, so it
            // copies the current-format file.
            if (manager != null) { CreateRollingBackup(dbFilePath, appConfiguration); }
            return manager;
        }

        private static string GetDbPath(string directory)
        {
            // With BaseName "default" these are "PribevelStorage-default.db3" and
            // "PribevelStorage-default-v2.db3"; a null BaseName falls back to "default".
            string oldVersion = Path.Combine(directory, "PribevelStorage-" + (BaseName ?? DefaultBaseName) + ".db3");
            string newVersion = Path.Combine(directory, "PribevelStorage-" + (BaseName ?? DefaultBaseName) + "-v2.db3");

            //If the database path exists move to the new verion
            if (File.Exists(oldVersion) && !File.Exists(newVersion))
            {
                // File.Move throws if the target exists, so the old-format file is only moved
                // when no v2 file is present yet.
                File.Move(oldVersion, newVersion);
            }

            return newVersion;
        }

        /// <summary>
        /// Creates a backup of the current database file if the versions are-not equal
        /// </summary>
        /// <param name="backupLocation">The folder to put the backup in.  If null will be dbPath plus "/backups"</param>
        public static bool CreateBackup(string oldVersion, string newVersion, string dbPath = null, string backupLocation = null)
        {
            // Null versions are treated as empty so Equals can run; null and empty count as the
            // same version.
            if (oldVersion == null) { oldVersion = ""; }
            if (newVersion == null) { newVersion = ""; }

            if (!oldVersion.Equals(newVersion))
            {
                string baseFile = "PribevelStorage-" + (BaseName ?? DefaultBaseName) + "-v2";
                string databaseFilePath = Path.Combine(dbPath, baseFile + ".db3");
                if (File.Exists(databaseFilePath))
                {
                    if (string.IsNullOrWhiteSpace(backupLocation))
                    {
                        backupLocation = Path.Combine(dbPath, "backups");
                    }

                    if (!Directory.Exists(backupLocation))
                    {
                        Directory.CreateDirectory(backupLocation);
                    }

                    // For versions "1.2" and "1.3" the name ends "-v2-1.2-1.3"; "-copy" is
                    // appended until the name is free, so earlier backups are never overwritten.
                    string backupFile = Path.Combine(backupLocation, baseFile + "-" + oldVersion + "-" + newVersion);
                    while (File.Exists(backupFile + ".db3"))
                    {
                        backupFile += "-copy";
                    }

                    File.Copy(databaseFilePath, backupFile + ".db3");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any failure here is logged and swallowed, so opening a store never fails because of a
        /// backup.
        /// </summary>
        public static void CreateRollingBackup(string dbPath, IAppConfiguration appConfiguration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(appConfiguration.RollingBackupsFolder)) { return; }
                // dbPath is the database file path, so this comparison only matches when the
                // backups folder equals that full file path.
                if (appConfiguration.RollingBackupsFolder.Equals(Path.GetFullPath(dbPath))) { throw new ArgumentException("Backups folder can not be directly inside data folder."); }

                // Only a backslash is taken as separator before the extension is stripped, e.g.
                // "C:\data\PribevelStorage-default-v2.db3" gives "PribevelStorage-default-v2".
                var storeFileName = Path.GetFileNameWithoutExtension(dbPath.Substring(dbPath.LastIndexOf('\\') + 1));
                if (!Directory.Exists(appConfiguration.RollingBackupsFolder))
                {
                    Directory.CreateDirectory(appConfiguration.RollingBackupsFolder);
                }

                // order files by creation date, oldest first.
                var di = new DirectoryInfo(appConfiguration.RollingBackupsFolder);
                // Matches names like "PribevelStorage-default-v2-2024-05-01.3.db3", the pattern
                // written below.
                var filesToDelete = di.GetFiles(storeFileName + "-????-??-??.*.db3");
                filesToDelete = filesToDelete.OrderBy(x => x.CreationTimeUtc).ToArray();

                // delete over number of saved old ones.
                for (int i = 0; i <= filesToDelete.Count() - appConfiguration.BackupNumber; i++)
                {
                    filesToDelete[i].Delete();
                }

                // save backup file
                DateTime backupTime = DateTime.Now;
                storeFileName = Path.Combine(appConfiguration.RollingBackupsFolder, storeFileName);
                // Month and day are zero-padded so the names fit the "????-??-??" search pattern
                // above.
                storeFileName += string.Format("-{0}-{1}-{2}", backupTime.Year, backupTime.Month.ToString("00"), backupTime.Day.ToString("00"));
                // Get next freenumber in order of day/month/year
                int attempt = 1;
                while (File.Exists(storeFileName + string.Format(".{0}.db3", attempt))) attempt++;
                storeFileName += string.Format(".{0}.db3", attempt);

                File.Copy(dbPath, storeFileName);
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance.LogException(e);
            }
        }
    }
}
