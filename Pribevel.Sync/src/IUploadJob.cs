/*
 * Declares upload jobs: async jobs with their own Id, a ReferenceId and a current UploadingStatus,
 * plus an event passing job and status.
 */
using System;
using Pribevel.Utils;

namespace Pribevel.Sync {

	public delegate void UploadJobStatusChanged(IUploadJob job, IUploadJobStatus status);

	public interface IUploadJob: IAsyncJob {
		#region Public Properties
		Guid Id { get; }
		Guid ReferenceId { get; }
		#endregion

		#region Events
		event UploadJobStatusChanged OnJobStatusChanged;
		#endregion

		#region Public Properties
		UploadingStatus Status { get; }
		#endregion
	}
}
