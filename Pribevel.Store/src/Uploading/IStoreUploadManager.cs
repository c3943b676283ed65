/*
 * Runs store uploads and reports job status through an event; the options-taking UploadAsync
 * replaces the obsolete parameterless one.
 */
using Pribevel.Sync;
using System;
using System.Threading.Tasks;

namespace Pribevel.Store.Uploading
{
    public interface IStoreUploadManager : IDisposable
    {
        event UploadJobStatusChanged OnJobStatusChanged;
        bool IsRunning { get; }
        void Cancel();
        [Obsolete("Use the StoreUploadManagerOptions variant.")]
        Task<bool> UploadAsync();
        Task<bool> UploadAsync(StoreUploadManagerOptions options);
    }
}
