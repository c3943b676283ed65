/*
 * Refreshes the local store from the signed-in user's context. It fetches the user context, syncs
 * the store from it with KeepUnusedCategories, then reloads all lookups. Every failure is raised
 * as an exception inside one try block and mapped by exception type to a single Failed status;
 * Completed follows only when all steps finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Extensions;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Services;

namespace Pribevel.Store.Mirror
{
    public class UserContextMirrorJob : IMirrorJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeManager;
        private readonly IUserContextProvider _userContextProvider;

        public Guid Id { get; } = Guid.NewGuid();

        public UserContextMirrorJob(IPribevelClientProvider clientProvider, IStoreProvider storeManager, IUserContextProvider userContextProvider)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _storeManager = storeManager ?? throw new ArgumentNullException(nameof(storeManager));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
        }

        public event MirrorJobStatusChanged OnJobStatusChanged;

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Being offline is signalled by throwing PribevelOfflineException so that it reaches
            // its own catch; the catch order, with specific types before Exception, decides which
            // error is reported.
            try
            {
                if (!await _clientProvider.IsOnlineAndSignedIn(true))
                    throw new PribevelOfflineException();

                // Throws OperationCanceledException, reported below as Cancellation. Cancellation
                // is checked only here and after the context fetch, because the store calls
                // receive no token.
                cancellationToken.ThrowIfCancellationRequested();

                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Running));

                var userContext = await _userContextProvider.GetUserContext();

                cancellationToken.ThrowIfCancellationRequested();

                await _storeManager.Store.SyncFromUserContextAsync(userContext, SetUserContextCategoryBehavior.KeepUnusedCategories);

                // Runs only after the sync has finished and takes the store's own Lookups
                // collection as its argument.
                await _storeManager.Store.GetAllLookups(_storeManager.Store.Lookups);

                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Completed));
            }
            catch (PribevelOfflineException)
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.PribevelOffline
                });
            }
            catch (OperationCanceledException)
            {
                // This catch also takes TaskCanceledException, a subclass of
                // OperationCanceledException, so cancelled awaits are reported as Cancellation
                // too.
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Cancellation
                });
            }
            catch (Exception e)
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Exception,
                    Message = e.Message
                });
            }
        }
    }
}
