/*
 * Copies the collection list of one cloud workspace and dataset into a local dataset and reports
 * progress only through the OnJobStatusChanged event. RunAsync first checks that the client is
 * online and signed in, then raises Running and searches the cache for collections matching the
 * context's names. It hands the results to the store to create local collections under the
 * context's local dataset Id, then raises Completed. Failures from this work are caught and raised
 * as a Failed status with an error kind rather than rethrown, so callers must listen to the event
 * to learn the outcome.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Services;

namespace Pribevel.Store.Mirror
{
    /// <summary>
    /// Pairs the cloud workspace and dataset names used for the cache search with the Id of the
    /// local dataset that receives the created collections.
    /// </summary>
    public class CollectionMirrorJobContext
    {
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public Guid LocalDatasetId { get; set; }
    }

    public class CollectionsMirrorJob : IMirrorJob, IAsyncJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeManager;
        private readonly ICacheProvider _cacheProvider;
        private readonly CollectionMirrorJobContext _context;

        /// <summary>
        /// A new Id is generated for each instance, so two jobs for the same dataset still have
        /// distinct Ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public event MirrorJobStatusChanged? OnJobStatusChanged;

        public CollectionsMirrorJob(
            IPribevelClientProvider clientProvider,
            ICacheProvider cacheProvider,
            IStoreProvider storeManager,
            CollectionMirrorJobContext context)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _storeManager = storeManager ?? throw new ArgumentNullException(nameof(storeManager));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                // When this check fails, the job skips the Running status and goes straight to the
                // InternetOffline failure through the first catch.
                if (!await _clientProvider.IsOnlineAndSignedIn(true))
                {
                    throw new PribevelOfflineException();
                }

                // Cancellation is checked once here, before Running is raised; after this only the
                // cache search receives the token, and the store call does not.
                cancellationToken.ThrowIfCancellationRequested();
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Running));
                var cloudCollections = await _cacheProvider.Cache.SearchForCollections(
                    new CollectionCacheQuery
                    {
                        WorkspaceName = _context.WorkspaceName,
                        DatasetName = _context.DatasetName
                    },
                    cancellationToken);

                // ToList materializes the search result before it is passed to the store.
                await _storeManager.Store.CreateLocalCollectionsFromCloudAsync(
                    _context.LocalDatasetId,
                    cloudCollections.ToList());
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Completed));
            }
            catch (PribevelOfflineException)
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.InternetOffline,
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation observed by ThrowIfCancellationRequested or by the cache search
                // ends up here and is reported as Cancelled, not Unknown.
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Cancelled,
                });
            }
            catch (Exception exception)
            {
                // Any other exception is reported as Unknown, carrying only its message text.
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Unknown,
                    Message = exception.Message
                });
            }
        }
    }
}
