/*
 * Describes a collection cache lookup by workspace, dataset and collection name, and turns it into
 * a cache key joined with underscores and prefixed by the user id.
 */
namespace Pribevel.Utils.Caching
{
	public class CollectionCacheQuery
	{
		public const string Wildcard = "*";

		public string WorkspaceName { get; set; }

		public string DatasetName { get; set; }

		/// <summary>
		/// Defaults to the wildcard, so an unset name produces a key ending in "_*".
		/// </summary>
		public string Name { get; set; } = Wildcard;

		public static string ToKey(System.Guid userId, string workspaceName, string datasetName, string collectionName)
		{
			return string.Format("{0}_{1}_{2}_{3}", userId, workspaceName, datasetName, collectionName);
		}

		public static string ToKey(System.Guid userId, CollectionCacheQuery query)
		{
			return ToKey(userId, query.WorkspaceName, query.DatasetName, query.Name);
		}
	}
}
