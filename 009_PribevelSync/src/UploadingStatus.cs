namespace Pribevel.Sync {

	/// <summary>
	/// Mixes transfer states with validation states; Pending is 0 and is the default for a new
	/// UploadJobStatus.
	/// </summary>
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
		Remote
	}
}
