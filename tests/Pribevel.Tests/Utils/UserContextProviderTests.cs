using System;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Tests.Cloud;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using Xunit;

namespace Pribevel.Tests.Utils
{
    [Collection("cloud")]
    public class UserContextProviderTests
    {
        private readonly CloudFixture _cloud;

        public UserContextProviderTests(CloudFixture cloud)
        {
            _cloud = cloud;
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        [Fact]
        public async Task SignedInUserGetsTheSeededTreeAndTheStoreKeepsIt()
        {
            var clientProvider = new PribevelClientProvider(new OnlineNativeSupport());
            Assert.True(await clientProvider.SignIn(new Credentials
            {
                UserName = CloudFixture.UserName,
                Password = CloudFixture.Password,
                HostName = _cloud.BaseUrl
            }));
            var store = new MemoryUserContextStore();

            var context = await new UserContextProvider(clientProvider, store).GetUserContext();

            var workspace = Assert.Single(context.Workspaces);
            Assert.Equal("Exploration", workspace.Name);
            var dataset = Assert.Single(workspace.Datasets);
            Assert.Equal("Drilling", dataset.Name);
            Assert.Equal(new[] { "Core Photos", "Field Photos" }, dataset.ImageryTypes.Select(x => x.Name).OrderBy(x => x));
            var core = dataset.ImageryTypes.Single(x => x.Name == "Core Photos");
            Assert.Equal(new Guid("dddcf792-4dd4-4a57-b81c-92389aec8cec"), core.Id);
            Assert.Equal(new[] { "Dry", "Lithology Map", "Wet" }, core.ImageTypes.Select(x => x.Name).OrderBy(x => x));
            Assert.Same(context, await store.GetUserContext());
        }
    }
}
