/*
 * Contract for a batch of mirror jobs: Add takes jobs, MirrorAsync runs them and returns a bool,
 * Cancel stops them, and events report status and progress.
 */
using System;
using System.Threading.Tasks;

namespace Pribevel.Sync {

	public interface IMirrorManager: IDisposable, IProgressReporter {

		#region Events
		/// <summary>
		/// Subscribe to overall job events.
		/// </summary>
		event MirrorJobStatusChanged OnJobStatusChanged;
		#endregion

		#region Public Properties
		bool IsRunning { get; }
		#endregion

		#region Public Functions
		Task<bool> MirrorAsync();
		void Add(IMirrorJob job);
		void Cancel();
		#endregion
	}
}
