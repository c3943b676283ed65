/*
 * Holds the base addresses of the live and staging API hosts.
 */
namespace Pribevel.Utils.Helpers
{
	public static class ApiClientConstants
	{
		public const string LIVE_API = "https://io.service.example";
		public const string STAGING_API = "https://qaapi.service.example";
	}
}
