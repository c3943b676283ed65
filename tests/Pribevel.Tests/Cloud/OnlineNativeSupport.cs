/*
 * Acts as an INativeSupport that always reports itself online with Wi-Fi. The connectivity checks
 * and the timer calls complete at once, and the file, thumbnail, tombstone and offline-toggle
 * operations throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Utils;

namespace Pribevel.Tests.Cloud
{
    /// <summary>
    /// Always online, for the PribevelClientProvider of the tests that sign in to the stand-in cloud.
    /// </summary>
    public class OnlineNativeSupport : INativeSupport
    {
        public bool IsOnline => true;
        public bool IsOnlineWithWifi => true;
        public bool ForceOffline { get; set; }
        public void ToggleForceOffline() => throw new NotSupportedException();
        public void DeleteFile(string filePath) => throw new NotSupportedException();
        public Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename) => throw new NotSupportedException();
        public long EmptyTombstone() => throw new NotSupportedException();
        /// <summary>
        /// Returns an already completed true, so any caller that awaits a connectivity check goes
        /// on without waiting.
        /// </summary>
        public Task<bool> IsOnlineAsync() => Task.FromResult(true);
        public Task StartOnlineTimerAsync() => Task.CompletedTask;
        public Task StopOnlineTimerAsync() => Task.CompletedTask;
    }
}
