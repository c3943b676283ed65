/*
 * Upload states are numbered implicitly, from Pending as 0 up to CouldNotValidate as 29, with no
 * aliases. Similar names such as Completed and Uploaded are distinct values, and inserting a
 * member mid-list renumbers every member after it.
 */
namespace Pribevel.Sync {

	public enum UploadingStatus {
		Pending,
		Started,
		Syncing,
		Failed,
		Completed,
		Mirrored,
		Valid,
		Invalid,
		AncestorInvalid,
		ValidationErrorSuppressed,
		Remote,
		Complete,
		Error,
		InProgress,
		NotUploaded,
		Uploading,
		Succeeded,
		Processing,
		SuccessfulUpload,
		Uploaded,
		UploadFailed,
		Created,
		Updated,
		Local,
		Validated,
		ValidatedValid,
		ValidatedInvalid,
		ValidationError,
		WaitingForUpload,
		CouldNotValidate
	}
}
