/*
 * Estimates, packages and cancels remote uploads: estimating and packaging take
 * RemoteUploadOptions, cancelling takes collection Guids, and the last two accept cancellation
 * tokens.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Services
{
    public interface IRemoteUploadService
    {
        Task<RemoteUploadEstimate> GenerateEstimate(RemoteUploadOptions options);
        Task<bool> CreateUploadPackage(RemoteUploadOptions options, CancellationToken cancellationToken);
        Task<bool> CancelRemoteUploads(IEnumerable<Guid> collections, CancellationToken cancellationToken);
    }
}
