using System;
using System.Threading.Tasks;
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Xunit;

namespace Pribevel.Tests.Cloud
{
    /// <summary>
    /// Sign-in as LoginService does it: through PribevelClientProvider and its Client, against
    /// the stand-in cloud.
    /// </summary>
    [Collection("cloud")]
    public class ClientSignInTests
    {
        private readonly CloudFixture _cloud;

        public ClientSignInTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // xunit makes a new instance for each test, so this assignment runs before every test.
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        [Fact]
        public async Task SignIn_WithTheSeededPassword_GivesThatUsersId()
        {
            var provider = new PribevelClientProvider(new OnlineNativeSupport());

            // BaseUrl already ends in "/", the form HostName takes here.
            Assert.True(await provider.SignIn(Credentials(_cloud.BaseUrl, CloudFixture.Password)));
            Assert.Equal(CloudFixture.UserId, provider.UserId);
            Assert.True(await provider.IsSignedIn());
        }

        [Fact]
        public async Task SignIn_ToAHostNobodyListensOn_GivesServerUnreachable()
        {
            // FreePort returns a port that was free a moment ago; nothing is started on it, so the
            // connection is refused.
            var port = CloudFixture.FreePort();
            var provider = new PribevelClientProvider(new OnlineNativeSupport());

            Assert.False(await provider.SignIn(Credentials($"http://127.0.0.1:{port}/", CloudFixture.Password)));
            Assert.Equal(ResultCode.ServerUnreachable, provider.LastSignInResultCode);
        }

        private static Credentials Credentials(string host, string password) => new Credentials
        {
            UserName = CloudFixture.UserName,
            Password = password,
            Product = "imagomobile",
            HostName = host
        };
    }
}
