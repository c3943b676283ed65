/*
 * Declares mirror jobs: async jobs with a Guid Id that raise status changes passing both job and
 * status.
 */
using System;
using Pribevel.Utils;

namespace Pribevel.Sync {

	public delegate void MirrorJobStatusChanged(IMirrorJob job, IMirrorJobStatus status);

	public interface IMirrorJob: IAsyncJob {

		#region Public Properties
		Guid Id { get; }
		#endregion

		#region Events
		event MirrorJobStatusChanged OnJobStatusChanged;
		#endregion
	}
}
