/*
 * Progress snapshot holding a percentage and an optional message, with checks for start, stop and
 * message presence.
 */
namespace Pribevel.Sync {

	public class ProgressEvent {

		#region Public Properties

		public int Progress { get; }

		public string Message { get; private set; }

		public bool HasMessage => !string.IsNullOrEmpty(Message);

		/// <summary>
		/// Progress is not clamped, so a negative value also counts as starting, and anything above
		/// 100 counts as stopped.
		/// </summary>
		public bool IsStarting => Progress <= 0;

		public bool IsStopped => Progress >= 100;

		#endregion

		#region Constructors

		public ProgressEvent(int progress = 0) {
			Progress = progress;
		}

		public ProgressEvent(string message, int progress = 0) {
			Progress = progress;
			Message = message;
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Gives progress 100 with no message, so IsStopped is true and HasMessage is false.
		/// </summary>
		public static ProgressEvent Completed() {
			return new ProgressEvent(100);
		}

		#endregion
	}
}
