/*
 * Records the status and error of one imagery upload, without the percentage that image events
 * carry.
 */
using System;
using Pribevel.Sync;

namespace Pribevel.Store.Events
{
    public class ImageryUploadEvent
    {
        public UploadingStatus Status { get; }

        public UploadingError Error { get; }

        public Guid Id { get; }

        public ImageryUploadEvent(Guid id, IUploadJobStatus jobStatus)
        {
            Id = id;
            Status = jobStatus.Status;
            Error = jobStatus.ErrorCode;
        }
    }
}
