/*
 * Declares an upload run configured through settable flags, required image types and filter
 * options before UploadAsync is awaited; IsUploading reports a run in progress, Cancel asks it to
 * stop, and the instance must be disposed.
 */
using Pribevel.Store.Models.Filters;
using Pribevel.Sync;
using System;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    public interface IUploadService : IDisposable
    {
        bool AllowRemoteUploadChecks { get; set; }
        bool CreateCloudCollections { get; set; }
        bool IsUploading { get; }
        bool PreventUploadIfInvalid { get; set; }
        bool ValidateAgainstCloud { get; set; }
        bool AllowUploadWithoutBoundary { get; set; }
        bool AllowUploadWithoutCoreRows { get; set; }

        string[] RequiredImageTypes { get; set; }
        StoreFilterOptions FilterOptions { get; set; }

        Task<bool> UploadAsync();

        void Cancel();
    }
}
