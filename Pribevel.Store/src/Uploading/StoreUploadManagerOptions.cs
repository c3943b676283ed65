using Pribevel.Store.Models.Filters;

namespace Pribevel.Store.Uploading
{
	public class StoreUploadManagerOptions
	{
		/// <summary>
		/// Limit uploading scope by store filter options.
		/// </summary>
		public StoreFilterOptions Filter { get; set; } = StoreFilterOptions.Empty();

		/// <summary>
		/// Globally enable/disable uploading. If this options.AllowUpload is set to false -> every single uploading queue request will be ignored.
		/// </summary>
		public bool AllowUpload { get; set; } = true;
		/// <summary>
		/// Check for IsUploaded flag using API to discard uploading redundant files
		/// </summary>
		public bool CheckForRemoteUploadedImages { get; set; }
	}
}
