/*
 * Holds a cached imagery result together with the workspace, dataset, collection and imagery type
 * it belongs to. It builds tab-separated cache keys from a user id and an imagery query.
 */
namespace Pribevel.Utils.Caching
{
	using System;
	using System.Collections.Generic;
	using Pribevel.Shared.IO.Classes;

	public class ImageryCacheItem
	{
		public string ImageryTypeName { get; set; }

		public string WorkspaceName { get; set; }

		public string DatasetName { get; set; }

		public string CollectionName { get; set; }

		public IEnumerable<Imagery> Result { get; set; }

		private static string ToKey(Guid userId, string workspace, string dataset, string collection, string imageryType)
		{
			return string.Format("{0}\t{1}\t{2}\t{3}\t{4}", userId, workspace, dataset, collection, imageryType);
		}

		/// <summary>
		/// The key leaves out the query's StartDepth and EndDepth, so queries that differ only in
		/// depth give the same key.
		/// </summary>
		public static string ToKey(Guid userId, ImageryCacheQuery query)
		{
			return ToKey(userId, query.WorkspaceName, query.DatasetName, query.CollectionName, query.ImageryTypeName);
		}
	}
}
