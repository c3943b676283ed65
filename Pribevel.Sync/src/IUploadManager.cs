/*
 * Upload counterpart of the mirror manager contract: Add takes upload jobs, UploadAsync runs them
 * and returns a bool, Cancel stops them, and events report status and progress.
 */
using System;
using System.Threading.Tasks;

namespace Pribevel.Sync {

	public interface IUploadManager: IDisposable, IProgressReporter {

		#region Events
		/// <summary>
		/// Subscribe to overall job events.
		/// </summary>
		event UploadJobStatusChanged OnJobStatusChanged;
		#endregion

		#region Public Properties
		bool IsRunning { get; }
		#endregion Public Properties

		#region Public Functions
		Task<bool> UploadAsync();
		void Add(IUploadJob job);
		void Cancel();
		#endregion Public Functions
	}
}
