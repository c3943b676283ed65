/*
 * Shared contract for anything that reports progress as ProgressEvent values through one event.
 */
using System;

namespace Pribevel.Sync {

	public interface IProgressReporter {
		#region Events
		event EventHandler<ProgressEvent> OnProgressChanged;
		#endregion
	}
}
