/*
 * Mutable upload state: status, percent done, error code and message.
 */
namespace Pribevel.Sync {

	public interface IUploadJobStatus {

		UploadingStatus Status { get; set; }
		double UploadPercent { get; set; }
		UploadingError ErrorCode { get; set; }
		string Message { get; set; }
	}
}
