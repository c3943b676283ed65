using System.Threading.Tasks;

namespace Pribevel.Utils
{
    /// <summary>
    /// Platform services: connectivity, file deletion, thumbnails and the online timer.
    /// </summary>
    public interface INativeSupport
    {
        bool IsOnline { get; }

        bool IsOnlineWithWifi { get; }

        /// <summary>
        /// When set, the app is treated as offline even if a network is present.
        /// </summary>
        bool ForceOffline { get; set; }

        void ToggleForceOffline();

        void DeleteFile(string filePath);

        /// <summary>
        /// Returns the path of the thumbnail it creates.
        /// </summary>
        Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename);

        /// <summary>
        /// Duplicate of Pribevel.Data.Interfaces.INativeSupport.EmptyTombstone().
        /// Because this library doesn't have a reference to Pribevel.Data and we don't want a circular reference.
        /// </summary>
        long EmptyTombstone();

	    Task<bool> IsOnlineAsync();

	    /// <summary>
	    /// The start and stop calls should be used as a pair.
	    /// </summary>
	    Task StartOnlineTimerAsync();

	    Task StopOnlineTimerAsync();

	}
}
