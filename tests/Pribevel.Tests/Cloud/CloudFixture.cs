using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Pribevel.Tests.Cloud
{
    /// <summary>
    /// Starts the stand-in cloud (stubs/PribevelCloud, built beside the tests through a project
    /// reference) on 127.0.0.1 on a free port with a temporary data folder, and stops it at the
    /// end. Use with [Collection("cloud")].
    /// </summary>
    public class CloudFixture : IDisposable
    {
        /// <summary>
        /// A seeded account (stubs/PribevelCloud/seed.json).
        /// </summary>
        public const string UserName = "alice";
        public const string Password = "alice-pass";
        /// <summary>
        /// The id the seeded account is expected to have; sign-in tests compare the provider's
        /// UserId with it.
        /// </summary>
        public static readonly Guid UserId = new Guid("42f010a6-3730-48f5-a6d9-35c8f276ebf0");

        private readonly Process _process;
        /// <summary>
        /// Filled from the two output handlers, which can run on different threads, so every access
        /// is under a lock on this builder.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();

        /// <summary>
        /// Base URL ending in "/", for Credentials.HostName.
        /// </summary>
        public string BaseUrl { get; }

        public string DataFolder { get; }

        public CloudFixture()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Ends with root null if the file-system root is passed without finding Pribevel.sln.
            while (root != null && !File.Exists(Path.Combine(root.FullName, "Pribevel.sln")))
            {
                root = root.Parent;
            }
            if (root == null)
            {
                throw new InvalidOperationException("Pribevel.sln not found above " + AppContext.BaseDirectory);
            }

            // The tests run from bin/<Configuration>/net10.0/; the stand-in is built with the same
            // configuration.
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            // Example: base directory .../bin/Debug/net10.0/ loses its trailing separator, so its
            // Parent is bin/Debug and the name is "Debug". The dll looked for is then
            // stubs/PribevelCloud/bin/Debug/net10.0/PribevelCloud.dll.
            var dll = Path.Combine(root.FullName, "stubs", "PribevelCloud", "bin", configuration, "net10.0", "PribevelCloud.dll");
            if (!File.Exists(dll))
            {
                throw new FileNotFoundException("The stand-in cloud is not built", dll);
            }

            var port = FreePort();

            BaseUrl = $"http://127.0.0.1:{port}/";
            DataFolder = Path.Combine(Path.GetTempPath(), "pribevel-cloud-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);

            // Uses the executable named by DOTNET_HOST_PATH when that variable is set, else
            // "dotnet" from PATH; redirecting both streams is required for the asynchronous reads
            // below.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList passes each item as its own argument, so paths with spaces need no
            // quoting.
            foreach (var argument in new[] { dll, "--urls", $"http://127.0.0.1:{port}", "--data", DataFolder })
            {
                start.ArgumentList.Add(argument);
            }
            _process = Process.Start(start);
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            // Reading both streams asynchronously keeps a full pipe from blocking the child
            // process.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            WaitUntilAnswering();
        }

        /// <summary>
        /// A port on 127.0.0.1 that nobody listens on now.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back and
            // released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void WaitUntilAnswering()
        {
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                // The loop gives up after 30 seconds, or at once if the process has exited, for
                // example because it failed to start.
                while (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    try
                    {
                        // Any answer will do: without a session the stand-in answers 401.
                        http.GetAsync(BaseUrl + "api/session").Result.Dispose();
                        return;
                    }
                    catch (AggregateException)
                    {
                        // .Result wraps both connection failures and the 2-second HttpClient
                        // timeout in AggregateException, so either one leads to another try 200 ms
                        // later.
                        Thread.Sleep(200);
                    }
                }
            }

            // A constructor that throws leaves xunit no instance to dispose, so the process and
            // folder are cleaned up here before the exception.
            Dispose();
            lock (_output)
            {
                // The message carries everything the process printed, to show why it did not
                // answer.
                throw new InvalidOperationException("The stand-in cloud did not answer at " + BaseUrl + ":\n" + _output);
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Kills child processes too, and waits for exit before the data folder is deleted.
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit();
            }
            _process.Dispose();
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
        }
    }

    /// <summary>
    /// xunit creates one CloudFixture for all test classes in the "cloud" collection, before the
    /// first one runs, and disposes it after the last.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }
}
