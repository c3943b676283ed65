/*
 * Defines a disposable cache client that searches cached collections, imagery and survey stations,
 * each with its own query type. Each search is asynchronous, can be cancelled and takes an
 * optional timeout. The client also has a retention period and a Clear operation.
 */
namespace Pribevel.Utils.Caching
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Pribevel.Shared.IO.Classes;

	public interface ICacheClient : IDisposable
	{
		TimeSpan TimeToKeep { get; set; }

		void Clear();

		Task<IEnumerable<Collection>> SearchForCollections(CollectionCacheQuery query, CancellationToken ct, TimeSpan? timeout = null);

		Task<IEnumerable<Imagery>> SearchForImagery(ImageryCacheQuery query, CancellationToken ct, TimeSpan? timeout = null);

		Task<IEnumerable<SurveyStation>> SearchForSurveyStations(SurveyStationCacheQuery query, CancellationToken ct, TimeSpan? timeout = null);
	}
}
