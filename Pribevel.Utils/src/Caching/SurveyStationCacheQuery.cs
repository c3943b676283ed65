/*
 * Selects cached survey stations by workspace name and by category.
 */
namespace Pribevel.Utils.Caching
{
	public class SurveyStationCacheQuery
	{
		public string WorkspaceName { get; set; }

		public string Category { get; set; }
	}
}
