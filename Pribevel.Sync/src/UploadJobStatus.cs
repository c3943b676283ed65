/*
 * Settable upload state holder; new instances start at Pending, 0 percent and a null message.
 */
namespace Pribevel.Sync {

	public class UploadJobStatus: IUploadJobStatus {

		#region Public Properties

		public UploadingStatus Status { get; set; }

		public double UploadPercent { get; set; }

		public UploadingError ErrorCode { get; set; }

		public string Message { get; set; }

		#endregion
	}
}
