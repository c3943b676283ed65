/*
 * Holds the names and nullable depth bounds that select imagery for a cache search.
 */
namespace Pribevel.Utils.Caching
{
	public class ImageryCacheQuery
	{
		public string ImageryTypeName { get; set; }

		public string WorkspaceName { get; set; }

		public string DatasetName { get; set; }

		public string CollectionName { get; set; }

		public double? StartDepth { get; set; }

		public double? EndDepth { get; set; }
	}
}
