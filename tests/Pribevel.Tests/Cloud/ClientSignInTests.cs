using System;
using System.Net;
using System.Net.Sockets;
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
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        [Fact]
        public async Task SignIn_WithTheSeededPassword_GivesThatUsersId()
        {
            var provider = new PribevelClientProvider(new OnlineNativeSupport());

            Assert.True(await provider.SignIn(Credentials(_cloud.BaseUrl, CloudFixture.Password)));
            Assert.Equal(CloudFixture.UserId, provider.UserId);
            Assert.True(await provider.IsSignedIn());
        }

        [Fact]
        public async Task SignIn_WithAWrongPassword_IsRefusedButNotAsUnreachable()
        {
            var provider = new PribevelClientProvider(new OnlineNativeSupport());

            Assert.False(await provider.SignIn(Credentials(_cloud.BaseUrl, "wrong-password")));
            Assert.Equal(Guid.Empty, provider.UserId);
            // LoginService tries the offline sign-in unless the server was unreachable.
            Assert.NotEqual(ResultCode.ServerUnreachable, provider.LastSignInResultCode);
        }

        [Fact]
        public async Task SignIn_ToAHostNobodyListensOn_GivesServerUnreachable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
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

        private class OnlineNativeSupport : INativeSupport
        {
            public bool IsOnline => true;
            public bool IsOnlineWithWifi => true;
            public bool ForceOffline { get; set; }
            public void ToggleForceOffline() => throw new NotSupportedException();
            public void DeleteFile(string filePath) => throw new NotSupportedException();
            public Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename) => throw new NotSupportedException();
            public long EmptyTombstone() => throw new NotSupportedException();
            public Task<bool> IsOnlineAsync() => Task.FromResult(true);
            public Task StartOnlineTimerAsync() => Task.CompletedTask;
            public Task StopOnlineTimerAsync() => Task.CompletedTask;
        }
    }
}
