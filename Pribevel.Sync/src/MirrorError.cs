/*
 * Mirror error codes with aliases; each alias shares its target's value, so Cancellation equals
 * JobCancelled.
 */
namespace Pribevel.Sync {

	public enum MirrorError {
		None,
		JobCancelled,
		Offline,
		UnknownError,
		Cancelled = JobCancelled,
		Cancellation = JobCancelled,
		InternetOffline = Offline,
		PribevelOffline = Offline,
		Exception = UnknownError,
		Unknown = UnknownError
	}
}
