/*
 * Read-only view of a mirror job's state, error code and message.
 */
namespace Pribevel.Sync {

	public interface IMirrorJobStatus {

		#region Public Properties
		MirrorStatus Status { get; }

		MirrorError Error { get; }

		string Message { get; }
		#endregion
	}
}
