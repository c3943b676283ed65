using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Shared.IO.Classes;
using Pribevel.Utils.Exceptions;

namespace Pribevel.Utils.Caching
{
    /// <summary>
    /// The CacheClient is a cache layer for the cloud. It can be changed how long the cached items should
    /// be kept in the cache. Note, to save memory it is important to call the <see cref="Dispose()"/> method
    /// when not in use.
    /// </summary>
	public class CacheClient : ICacheClient, IDisposable
	{
        /// <summary>
        /// The <see cref="_clientProvider"/> is used to know if the cloud is availble before requesting
        /// new data.
        /// </summary>
        readonly IPribevelClientProvider _clientProvider;

        /// <summary>
        /// Is set to true if already called the Dispose Method.
        /// </summary>
        bool _disposedValue;

        /// <summary>
        /// The cache item.
        /// </summary>
        readonly MemoryCache _cache = new MemoryCache();

        /// <summary>
		/// Gets or sets how long the cached items are kept in the cache.
		/// </summary>
		/// <value>The time a cached item is kept.</value>
        public TimeSpan TimeToKeep { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Creates a new instance og the <see cref="CacheClient"/> class.
        /// </summary>
        /// <param name="clientProvider">An instance of <see cref="IPribevelClientProvider"/></param>
        public CacheClient(IPribevelClientProvider clientProvider)
		{
            // clientProvider must not be null, because every search reads its UserId.
            _clientProvider = clientProvider;
        }

        /// <summary>
        /// Clear all the cached items.
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Searches in the cloud for a collection.
        /// </summary>
        /// <param name="query">The search query. For example workspace name, dataset name and survey name.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="timeout">An optional timeout.</param>
        /// <returns>A task with a list of collections.</returns>
        /// <exception cref="PribevelClientException">Something went wrong internally.</exception>
        /// <exception cref="PribevelInvalidResponseException">Something went wrong.</exception>
        /// <see cref="CollectionCacheQuery"/>
        /// <remarks>Only collections that matches the exact given names will be returned, unless the name is "*".</remarks>
        public async Task<IEnumerable<Collection>> SearchForCollections(
            CollectionCacheQuery query, CancellationToken ct, TimeSpan? timeout = null)
		{
            // Every search checks for disposal first, before touching the cache or the cloud.
            ThrowIfDisposed();

            // Returned as-is when there is no cache hit and the user is offline or signed out.
            IEnumerable<Collection> result = new List<Collection>();
            // The key includes the user id, so one user's cached results are never returned for
            // another user.
            var key = CollectionCacheQuery.ToKey(_clientProvider.UserId, query);
            // A cache hit is returned before the online check, so cached results are still served
            // while offline.
            if (_cache.Get(key) is IEnumerable<Collection> cachedValue)
            {
                result = cachedValue;
            }
            else if (await _clientProvider.IsOnlineAndSignedIn(false))
            {
                try
                {
                    // "*" searches with "like"; any other name must match exactly.
                    var queryResult = await
                        _clientProvider.Client.SearchForCollection(
                            new Shared.IO.Client.CollectionQueryParameters
                            {
                                workspacename = query.WorkspaceName,
                                datasetname = query.DatasetName,
                                name = query.Name,
                                match = query.Name == "*" ? "like" : "equals",
                            }, ct, timeout);

                    // A null response is reported with DecodeError, and a non-success response
                    // with its own error code.
                    if (queryResult == null || queryResult.Code != Shared.IO.ResultCode.Success)
                    {
                        throw new PribevelInvalidResponseException(queryResult?.Error ?? Shared.IO.ApiErrorCodes.DecodeError);
                    }
                    result = queryResult.Value;
                    // Only successful results are cached, so a failed call asks the cloud again
                    // next time. The TimeToKeep in effect at this moment applies to the entry.
                    _cache.Set(key, result, TimeToKeep);
                }
                catch (PribevelInvalidResponseException)
				{
                    throw;
				}
                catch (Exception ex)
                {
                    throw new PribevelClientException(ex);
                }
            }
            return result;
		}

        /// <summary>
        /// Searches in the cloud for an imagery.
        /// </summary>
        /// <param name="query">The search query. For example workspace name, dataset name, collection name and imagery type.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="timeout">An optional timeout.</param>
        /// <returns>A task with a list of imagery.</returns>
        /// <exception cref="PribevelClientException">Something went wrong internally.</exception>
        /// <exception cref="PribevelInvalidResponseException">Something went wrong.</exception>
        /// <see cref="ImageryCacheQuery"/>
        public async Task<IEnumerable<Imagery>> SearchForImagery(
                ImageryCacheQuery query, CancellationToken ct, TimeSpan? timeout = null)
        {
            ThrowIfDisposed();

            IEnumerable<Imagery> result = new List<Imagery>();
            var key = ImageryCacheItem.ToKey(_clientProvider.UserId, query);
            // An entry of any other type under this key counts as a miss.
            if (_cache.Get(key) is ImageryCacheItem cachedValue)
            {
                result = cachedValue.Result;
            }
            else if (await _clientProvider.IsOnlineAndSignedIn(false))
            {
                try
                {
                    var queryResult = await
                        _clientProvider.Client.SearchForImagery(
                            new Shared.IO.Client.ImageryQueryParameters
                            {
                                workspaceName = query.WorkspaceName,
                                datasetName = query.DatasetName,
                                collectionName = query.CollectionName,
                                imageryTypeName = query.ImageryTypeName

                            }, ct, timeout);

                    if (queryResult == null || queryResult.Code != Shared.IO.ResultCode.Success)
                    {
                        throw new PribevelInvalidResponseException(queryResult?.Error ?? Shared.IO.ApiErrorCodes.DecodeError);
                    }
                    var cacheItem = new ImageryCacheItem
                    {
                        WorkspaceName = query.WorkspaceName,
                        DatasetName = query.DatasetName,
                        CollectionName = query.CollectionName,
                        ImageryTypeName = query.ImageryTypeName,
                        Result = queryResult.Value
                    };
                    _cache.Set(key, cacheItem, TimeToKeep);
                    result = cacheItem.Result;
                }
                catch (PribevelInvalidResponseException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new PribevelClientException(ex);
                }
            }

            // The depth filter runs after the cache lookup, so the cached item keeps the full
            // cloud result. Both bounds must be set, and they must match exactly; a single bound
            // is ignored.
            if (query.StartDepth != null && query.EndDepth != null)
            {
                result = result.Where(x => x.StartDepth == query.StartDepth && x.EndDepth == query.EndDepth);
            }

            // The result is copied to a new array, so the deferred depth filter runs once, and
            // callers never receive the cached list itself.
            return result.ToArray();
        }

        /// <summary>
        /// Searches in the cloud for an survey station or a underwater positioning unit.
        /// </summary>
        /// <param name="query">The search query. For example workspace name and category.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <param name="timeout">An optional timeout.</param>
        /// <returns>A task with a list of survey stations.</returns>
        /// <exception cref="PribevelInvalidResponseException">Something went wrong.</exception>
        /// <see cref="SurveyStationCacheQuery"/>
        public async Task<IEnumerable<SurveyStation>> SearchForSurveyStations(SurveyStationCacheQuery query, CancellationToken ct, TimeSpan? timeout = null)
        {
            ThrowIfDisposed();

            IEnumerable<SurveyStation> result = new List<SurveyStation>();
            var key = SurveyStationCacheItem.ToKey(_clientProvider.UserId, query);
            if (_cache.Get(key) is SurveyStationCacheItem cachedValue)
            {
                result = cachedValue.Result;
            }
            else if (await _clientProvider.IsOnlineAndSignedIn(false))
            {
                // This call has no try/catch, so failures from the client propagate as they are,
                // unlike the collection and imagery searches, which wrap them in
                // PribevelClientException.
                var queryResult = await
                    _clientProvider.Client.SearchForSurveyStation(
                        new Shared.IO.Client.SurveyStationQueryParameters
                        {
                            workspacename = query.WorkspaceName,
                            category = query.Category
                        }, ct, timeout);

                if (queryResult == null || queryResult.Code != Shared.IO.ResultCode.Success)
                {
                    throw new PribevelInvalidResponseException(queryResult?.Error ?? Shared.IO.ApiErrorCodes.DecodeError);
                }
                var cacheItem = new SurveyStationCacheItem
                {
                    WorkspaceName = query.WorkspaceName,
                    Category = query.Category,
                    Result = queryResult.Value
                };
                _cache.Set(key, cacheItem, TimeToKeep);
                result = cacheItem.Result;
            }
            return result.ToArray();
		}

        string BuildUserContextKey(Guid userId)
        {
            return $"{userId}\tUserContext";
        }

		void ThrowIfDisposed() {
			if (_disposedValue) {
                throw new ObjectDisposedException("CacheClient");
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Releases all the resources used by <see cref="CacheClient"/>
        /// If this instance is disposed multiple times, this method does nothing the second time.
        /// Any methods called after this method is called will throw a <see cref="ObjectDisposedException"/>.
        /// </summary>
        /// <param name="disposing">
        /// If set to <c>true</c > dispose.
        /// </param>
        /// <seealso cref="ObjectDisposedException"/>
        protected virtual void Dispose(bool disposing) {
			// A second call does nothing.
			if (!_disposedValue) {
				if (disposing) {
                    // The cache is released only on the disposing path.
                    _cache.Dispose();
				}

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Releases all the resources used by <see cref="CacheClient"/>
        /// If this instance is disposed multiple times, this method does nothing the second time.
        /// Any methods called after this method is called will throw a <see cref="ObjectDisposedException"/>.
        /// </summary>
        /// <seealso cref="ObjectDisposedException"/>
        public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
        #endregion
    }
}
