/*
 * Pairs a cached survey-station result with its workspace and category. It builds a tab-separated
 * key from the user id, workspace and category, and a null part formats as empty text.
 */
namespace Pribevel.Utils.Caching
{
	using System;
	using System.Collections.Generic;
	using Pribevel.Shared.IO.Classes;

	public class SurveyStationCacheItem
	{
		public string WorkspaceName { get; set; }

		public string Category { get; set; }

		public IEnumerable<SurveyStation> Result { get; set; }

		private static string ToKey(Guid userId, string workspace, string category)
		{
			return string.Format("{0}\t{1}\t{2}", userId, workspace, category);
		}

		public static string ToKey(Guid userId, SurveyStationCacheQuery query)
		{
			return ToKey(userId, query.WorkspaceName, query.Category);
		}
	}
}
