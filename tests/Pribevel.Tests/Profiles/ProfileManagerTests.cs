/*
 * Exercises the profile manager against a database file in a per-test temp folder. Open always
 * uses the same folder and configuration. Disposing one manager and opening another therefore
 * checks what was persisted: global and user settings, saved profiles, and the selected profile
 * for each type. SetActiveUserAsync comes before any user settings or profiles are used. Each test
 * disposes its manager before Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Profiles;
using Pribevel.Profiles.Exceptions;
using Pribevel.Telemetry;
using Pribevel.Tests.Store;
using Xunit;

namespace Pribevel.Tests.Profiles
{
    public class ProfileManagerTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid());
        readonly Guid _user = Guid.NewGuid();
        readonly ProfileDefaultSerializer<CaptureProfile> _captureSerializer = new ProfileDefaultSerializer<CaptureProfile>();

        public ProfileManagerTests()
        {
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        IProfileManager<Global, User> Open()
        {
            // The true argument, together with RollingBackupsFolder, is the configuration under
            // which creation leaves a backup in the rolling folder, as the first test checks.
            return ProfileManagerInstance<Global, User>.CreateDatabaseInstance(_folder, new TestAppConfiguration { RollingBackupsFolder = Path.Combine(_folder, "rolling"), BackupNumber = 3 }, true);
        }

        [Fact]
        public async Task CreateDatabaseInstanceMakesTheDatabaseAndARollingBackup()
        {
            var manager = Open();
            await manager.DisposeAsync();

            Assert.True(File.Exists(Path.Combine(_folder, "PribevelProfiles-default.db3")));
            // Assert.Single requires exactly one backup file matching the pattern after a single
            // open and dispose.
            Assert.Single(Directory.GetFiles(Path.Combine(_folder, "rolling"), "PribevelProfiles-default-????-??-??.1.db3"));
        }

        [Fact]
        public async Task SettingsAndProfilesAreReadBackAfterReopening()
        {
            var manager = Open();
            await manager.SetActiveUserAsync(_user, _captureSerializer);
            await manager.ChangeGlobalSettings(g => g.LastUsername = "alice");
            await manager.ChangeUserSettings(u => u.Note = "north pit");
            var saved = await manager.SaveProfileAsync(new CaptureProfile { Id = Guid.NewGuid(), Name = "Core", Colour = "red" });
            await manager.DisposeAsync();

            var reopened = Open();
            await reopened.SetActiveUserAsync(_user, _captureSerializer);
            Assert.Equal("alice", (await reopened.GetGlobalSettingsAsync()).LastUsername);
            Assert.Equal("north pit", (await reopened.GetUserSettingsAsync()).Note);
            var read = await reopened.GetProfileByIdAsync<CaptureProfile>(saved.Id);
            Assert.Equal(("Core", "red"), (read.Name, read.Colour));
            // A second profile named General is present even though only Core was saved. Sorting
            // the names makes the comparison independent of storage order.
            Assert.Equal(new[] { "Core", "General" }, (await reopened.GetAllAsync(_captureSerializer)).Select(p => p.Name).OrderBy(n => n));
            await reopened.DisposeAsync();
        }

        [Fact]
        public async Task ProfileSelectedForOneTypePersistsForTheUser()
        {
            var manager = Open();
            // SetActiveUserAsync returns the profile active for the serializer's type. Before
            // anything is selected that is a different profile from the one chosen below, as the
            // NotEqual check confirms.
            var general = await manager.SetActiveUserAsync(_user, _captureSerializer);
            var chosen = await manager.SaveProfileAsync(new CaptureProfile { Id = Guid.NewGuid(), Name = "Chosen" });
            await manager.SelectProfileByIdAsync(chosen.Id, _captureSerializer);
            // Activating the same user with a different profile type gets its own active profile.
            // It does not disturb the capture selection made just before.
            var other = await manager.SetActiveUserAsync(_user, new ProfileDefaultSerializer<DeviceProfile>());
            await manager.DisposeAsync();

            var reopened = Open();
            Assert.Equal(chosen.Id, (await reopened.SetActiveUserAsync(_user, _captureSerializer)).Id);
            Assert.Equal(other.Id, (await reopened.SetActiveUserAsync(_user, new ProfileDefaultSerializer<DeviceProfile>())).Id);
            Assert.Equal(chosen.Id, reopened.SelectedProfile<CaptureProfile>().Id);
            Assert.NotEqual(general.Id, chosen.Id);
            var selected = (await reopened.GetUserSettingsAsync()).SelectedProfiles;
            // SelectedProfiles is keyed by the short class name of each profile type, one entry
            // per type.
            Assert.Equal((chosen.Id, other.Id), (selected["CaptureProfile"], selected["DeviceProfile"]));
            await reopened.DisposeAsync();
        }

        [Fact]
        public async Task ProfilesAddedReadOnlyCannotBeChangedOrDeleted()
        {
            var manager = Open();
            await manager.SetActiveUserAsync(_user, _captureSerializer);
            var id = Guid.NewGuid();

            // The JSON holds a profiles array whose entries carry id, name and a definition
            // object. The definition's Colour fills the CaptureProfile property. The final true
            // stores the profiles read-only.
            var added = await manager.AddJsonProfilesToStore("{\"profiles\":[{\"id\":\"" + id + "\",\"name\":\"Shared\",\"definition\":{\"Colour\":\"blue\"}}]}", _captureSerializer, true);

            var stored = await manager.GetProfileByIdAsync(id, _captureSerializer);
            Assert.Equal(("Shared", "blue", true), (stored.Name, stored.Colour, stored.ReadOnly));
            Assert.Equal(id, added.Single().Id);
            // Saving a read-only profile throws ProfileException and deleting it returns false, so
            // neither path can change it.
            await Assert.ThrowsAsync<ProfileException>(() => manager.SaveProfileAsync(stored));
            Assert.False(await manager.DeleteProfileAsync(id));
            await manager.DisposeAsync();
        }

        /// <summary>
        /// Two profile types let selection be checked per type. Global and User are the settings
        /// types the manager is generic over.
        /// </summary>
        public class CaptureProfile : BaseProfile
        {
            public string Colour { get; set; }
        }

        public class DeviceProfile : BaseProfile
        {
        }

        public class Global : BaseProfile
        {
            public string LastUsername { get; set; }
        }

        public class User : BaseUserProfile
        {
            public string Note { get; set; }
        }
    }
}
