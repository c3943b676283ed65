/*
 * Mutable record of one item's upload state, progress, timing and error details, carried by
 * state-change event arguments.
 */
using System;
using Pribevel.Sync;

namespace Pribevel.Store.Uploading
{
	public class ItemUploadStatus
	{
		public UploadingStatus CurrentState { get; set; }
		public UploadingError CurrentErrorCode { get; set; }
		public int UploadProgress { get; set; }
		public DateTimeOffset? UploadStartedTimestamp { get; set; }
		public DateTimeOffset? UploadFinishedTimestamp { get; set; }
		public string Message { get; set; }
	}
}
