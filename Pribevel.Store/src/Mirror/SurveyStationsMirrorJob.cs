/*
 * Copies a workspace's survey stations from the cache into the local store and reports progress
 * through OnJobStatusChanged. A run first requires being online and signed in, then checks for
 * cancellation, then raises Running. It then searches the cache by the context's workspace name
 * and category and creates local stations under the context's local workspace id. Any failure
 * raises one Failed status and ends the run; Completed is raised only after both steps succeed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Services;

namespace Pribevel.Store.Mirror
{
    public class SurveyStationsMirrorJob : IMirrorJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly SurveyStationsMirrorJobContext _context;

        public Guid Id { get; } = Guid.NewGuid();

        public SurveyStationsMirrorJob(IPribevelClientProvider clientProvider, 
            ICacheProvider cacheProvider,
            IStoreProvider storeProvider,
            SurveyStationsMirrorJobContext context)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public event MirrorJobStatusChanged OnJobStatusChanged;

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Being offline or cancelled before the start fails the run before Running is raised,
            // so listeners can receive Failed without a preceding Running.
            if (!await _clientProvider.IsOnlineAndSignedIn(true))
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.PribevelOffline
                });

                return;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Cancellation
                });

                return;
            }

            OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Running));

            try
            {
                // The token reaches the search but not the store call, and cancellation is not
                // checked again before the write.
                var surveyStations = await _cacheProvider.Cache.SearchForSurveyStations(new SurveyStationCacheQuery()
                {
                    WorkspaceName = _context.WorkspaceName,
                    Category = _context.Category,
                }, cancellationToken);

                // ToList materializes the search result before it is handed to the store.
                await _storeProvider.Store.CreateLocalSurveyStationsFromCloudAsync(_context.LocalWorkspaceId,
                    surveyStations.ToList());
            }
            catch (Exception e)
            {
                // Every exception here, including a cancellation thrown by the search, is reported
                // as MirrorError.Exception with its message, not as Cancellation.
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Exception,
                    Message = e.Message
                });

                return;
            }

            OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Completed));
        }
    }
}
