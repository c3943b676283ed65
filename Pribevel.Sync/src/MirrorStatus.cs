/*
 * Mirror job states; Running and Done are aliases equal to Started and Completed.
 */
namespace Pribevel.Sync {

	public enum MirrorStatus {
		Pending,
		Started,
		Failed,
		Completed,
		Running = Started,
		Done = Completed
	}
}
