/*
 * Declares sync, mirror and cleanup runs with their progress flags; the side menu calls
 * Sync(false, true) and refreshes the pending count.
 */
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public interface ISyncService
    {
        bool CleanupInProgress { get; }
        bool SyncInProgress { get; }

        Task Sync(bool automated, bool runCleanup);
        Task UpdatePendingImageryUploadCountAsync();
        Task MirrorAsync(bool includeCollections);
        Task Cleanup();
    }
}
