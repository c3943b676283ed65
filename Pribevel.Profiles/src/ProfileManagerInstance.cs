/*
 * Creates profile managers over a per-application SQLite file and keeps copies of that file. The
 * file name is derived from the static BaseName, and the database object comes from the shared
 * path cache. A rolling, date-stamped backup is taken each time a manager is created. A separate
 * version-based backup copies the file when two version strings differ.
 */
using System;
using System.IO;
using System.Linq;
using Pribevel.Telemetry;
using Pribevel.Utils;

namespace Pribevel.Profiles
{
    /// <summary>
    /// The profile instance wrapper is a generator to create profile managers. It is configured with several properties and can create profile
    /// managers for the explicit application with the specified profile overlays.
    /// </summary>
    public class ProfileManagerInstance<G, U>
        where G : BaseProfile, new()
        where U : BaseUserProfile, new()
    {
        /// <summary>
        /// Static in a generic class, so each G, U pairing keeps its own BaseName.
        /// </summary>
        public static string BaseName { get; set; } = "default";
        /// <summary>
        /// With the default base name this gives PribevelProfiles-default.db3; a null BaseName also
        /// falls back to default.
        /// </summary>
        public static string DatabaseFileName => "PribevelProfiles-" + (ProfileManagerInstance<G, U>.BaseName ?? "default") + ".db3";

        /// <summary>
        /// Gets the profile manager instance.
        /// </summary>
        /// <returns>The profile manager.</returns>
        /// <param name="destFolder">Folder that holds the database</param>
        /// <param name="appConfiguration">Configuration for the rolling backups</param>
        /// <param name="createDefaultProfiles"></param>
        public static IProfileManager<G, U> CreateDatabaseInstance(string destFolder, IAppConfiguration appConfiguration, bool createDefaultProfiles, string defaultProfileName = "General")
        {
            // The same folder and file name return the same cached database object, compared
            // without regard to case.
            var fileName = Path.Combine(destFolder, DatabaseFileName);
            var profileManager = new ProfileManager<G, U>(
                ThreadSafeSQLiteProfileDatabases.GetSQLiteProfileDatabase(fileName), createDefaultProfiles, defaultProfileName);

            if(profileManager != null)
                CreateRollingBackup(fileName, appConfiguration);

            return profileManager;
        }

        /// <summary>
        /// Creates the versioned machine backup.
        /// </summary>
        /// <returns><c>true</c>, if backup was created, <c>false</c> otherwise.</returns>
        /// <param name="oldVersion">Old version.</param>
        /// <param name="newVersion">New version.</param>
        /// <param name="dbPath">Database path.</param>
        public static bool CreateBackup(string oldVersion, string newVersion, string dbPath = null, string backupLocation = null)
        {
            // Null versions count as empty, so two nulls are equal and nothing is copied.
            oldVersion = oldVersion ?? "";
            newVersion = newVersion ?? "";
            if (!oldVersion.Equals(newVersion))
            {
                // Versions A and B give PribevelProfiles-default-A-B.db3 in dbPath's backups
                // folder unless backupLocation is given. Each name clash appends -copy, so a
                // second backup becomes PribevelProfiles-default-A-B-copy.db3.
                var fileName = DatabaseFileName.Replace(".db3", "");
                var dbLocation = Path.Combine(dbPath, fileName + ".db3");
                if (File.Exists(dbLocation))
                {
                    if (String.IsNullOrWhiteSpace(backupLocation))
                    {
                        backupLocation = Path.Combine(dbPath, "backups");
                    }
                    if (!Directory.Exists(backupLocation))
                    {
                        Directory.CreateDirectory(backupLocation);
                    }
                    var backupFileName = Path.Combine(backupLocation, fileName + "-" + oldVersion + "-" + newVersion);
                    while (File.Exists(backupFileName + ".db3")) backupFileName += "-copy";
                    File.Copy(dbLocation, backupFileName + ".db3");
                    return true;
                }
            }
            // False when the versions match or no database file exists at dbPath.
            return false;
        }

        public static void CreateRollingBackup(string dbPath, IAppConfiguration appConfiguration)
        {
            try
            {
                // Rolling backups are off when no folder is configured.
                if (String.IsNullOrWhiteSpace(appConfiguration.RollingBackupsFolder))
                {
                    return;
                }

                // This exception is caught below and only logged, so CreateDatabaseInstance still
                // returns its manager.
                if (appConfiguration.RollingBackupsFolder.Equals(Path.GetFullPath(dbPath)))
                {
                    throw new ArgumentException("Backups folder can not be directly inside data folder.");
                }


                // Keeps the text after the last backslash and drops the extension, giving
                // PribevelProfiles-default for the default name.
                var fileName = Path.GetFileNameWithoutExtension(dbPath.Substring(dbPath.LastIndexOf('\\') + 1));

                if (!Directory.Exists(appConfiguration.RollingBackupsFolder))
                {
                    Directory.CreateDirectory(appConfiguration.RollingBackupsFolder);
                }

                var dir = new DirectoryInfo(appConfiguration.RollingBackupsFolder);
                // Matches earlier rolling copies named name-YYYY-MM-DD.N.db3 and orders them
                // oldest first by creation time.
                var backupFiles = dir.GetFiles(fileName + "-????-??-??.*.db3");
                backupFiles = backupFiles.OrderBy(x => x.CreationTimeUtc).ToArray();
                // Deletes the oldest copies so that BackupNumber files remain after the new copy.
                // For example, 5 existing copies with BackupNumber 3 give i = 0, 1, 2, deleting
                // three and leaving two; with 2 existing, nothing is deleted.
                for (int i = 0; i <= backupFiles.Count() - appConfiguration.BackupNumber; ++i)
                {
                    backupFiles[i].Delete();
                }

                // Uses the local date. N starts at 1 and takes the first unused number for that
                // day, so two backups on one day end in .1.db3 and .2.db3.
                var now = DateTime.Now;
                var backupFileName = Path.Combine(appConfiguration.RollingBackupsFolder, fileName);
                backupFileName += String.Format("-{0}-{1}-{2}", now.Year, now.Month.ToString("00"), now.Day.ToString("00"));
                int i2 = 1;
                while (File.Exists(backupFileName + String.Format(".{0}.db3", i2))) ++i2;
                backupFileName += String.Format(".{0}.db3", i2);
                File.Copy(dbPath, backupFileName);
            }
            catch (Exception ex)
            {
                // Any failure, including the folder check above, is logged rather than rethrown.
                TelemetryLogger.Instance.LogException(ex);
            }
        }
    }
}
