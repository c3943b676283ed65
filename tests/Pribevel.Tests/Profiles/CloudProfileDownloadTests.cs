/*
 * Checks downloading cloud profiles into a local profile database. Each test creates a database in
 * its own temp folder, makes the fixture's user active, and signs a client in against the
 * fixture's base URL. It then calls DownloadCloudProfiles with that client. The first test expects
 * the single seeded profile to be returned, stored and marked read-only. The second test signs the
 * client out first and expects nothing to be returned or stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Profiles;
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Tests.Cloud;
using Pribevel.Tests.Store;
using Pribevel.Utils;
using Xunit;

namespace Pribevel.Tests.Profiles
{
    /// <summary>
    /// Profiles downloaded as CloudProfileMirrorService does it: through the signed-in client of
    /// PribevelClientProvider, filtered by the mobile profile version.
    /// </summary>
    [Collection("cloud")]
    public class CloudProfileDownloadTests : IDisposable
    {
        /// <summary>
        /// Id the download test expects on the one profile the cloud returns for the filter string.
        /// </summary>
        static readonly Guid SeededProfileId = new Guid("9b83d7cc-4f37-4ed0-8233-426e2519a9c5");

        readonly CloudFixture _cloud;
        /// <summary>
        /// Holds a new Guid per class instance. xUnit creates one instance per test, so no two
        /// tests share a database folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid());
        readonly ProfileDefaultSerializer<CloudProfile> _serializer = new ProfileDefaultSerializer<CloudProfile>();

        public CloudProfileDownloadTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // Sets the process-wide telemetry logger before any manager is created, so every test
            // in the class runs with the same logger.
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        async Task<(IProfileManager<ProfileManagerTests.Global, ProfileManagerTests.User>, IClient)> SignedIn()
        {
            var manager = ProfileManagerInstance<ProfileManagerTests.Global, ProfileManagerTests.User>.CreateDatabaseInstance(_folder, new TestAppConfiguration { BackupNumber = 3 }, false);
            await manager.SetActiveUserAsync(CloudFixture.UserId, _serializer);
            var provider = new PribevelClientProvider(new OnlineNativeSupport());
            // Sign-in must succeed here. Otherwise a failed sign-in would only show up later as an
            // empty download.
            Assert.True(await provider.SignIn(new Credentials { UserName = CloudFixture.UserName, Password = CloudFixture.Password, Product = "imagomobile", HostName = _cloud.BaseUrl }));
            return (manager, provider.Client);
        }

        [Fact]
        public async Task DownloadCloudProfilesStoresTheSeededProfilesReadOnly()
        {
            var (manager, client) = await SignedIn();

            var downloaded = (await manager.DownloadCloudProfiles(client, _serializer, "pribevel-mobile")).ToList();

            // One tuple compares the id, the name, the subclass field IncrementLength and the
            // ReadOnly flag together. Single throws if the download returned zero profiles or more
            // than one.
            Assert.Equal((SeededProfileId, "Core logging", 1.5, true), (downloaded.Single().Id, downloaded.Single().Name, downloaded.Single().IncrementLength, downloaded.Single().ReadOnly));
            var stored = await manager.GetProfileByIdAsync(SeededProfileId, _serializer);
            Assert.Equal(("Core logging", true), (stored.Name, stored.ReadOnly));
            // A downloaded read-only profile cannot be deleted, so DeleteProfileAsync returns
            // false.
            Assert.False(await manager.DeleteProfileAsync(SeededProfileId));
            await manager.DisposeAsync();
        }

        [Fact]
        public async Task DownloadWithAnEndedSessionStoresNothing()
        {
            var (manager, client) = await SignedIn();
            // Signing out leaves the client with an ended session. The download then returns an
            // empty sequence instead of throwing, and the null lookup below shows nothing was
            // stored.
            await client.SignOut();

            Assert.Empty(await manager.DownloadCloudProfiles(client, _serializer, "pribevel-mobile"));
            Assert.Null(await manager.GetProfileByIdAsync(SeededProfileId, _serializer));
            await manager.DisposeAsync();
        }

        /// <summary>
        /// A profile type with one extra numeric field, so the test also checks that subclass
        /// properties are filled from the downloaded definition.
        /// </summary>
        public class CloudProfile : BaseProfile
        {
            public double IncrementLength { get; set; }
        }
    }
}
