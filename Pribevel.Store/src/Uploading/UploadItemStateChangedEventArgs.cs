/*
 * Event data pairing an item's id with its upload status; the id is fixed, the status can be
 * replaced.
 */
using System;

namespace Pribevel.Store.Uploading
{
	public class UploadItemStateChangedEventArgs : EventArgs
	{
		public UploadItemStateChangedEventArgs(Guid itemId, ItemUploadStatus status)
		{
			ItemId = itemId;
			ItemStatus = status;
		}

		public Guid ItemId { get; }
		public ItemUploadStatus ItemStatus { get; set; }
	}
}
