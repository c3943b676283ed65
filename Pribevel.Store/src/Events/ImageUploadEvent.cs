/*
 * Records the upload state of one image, copied from an upload job status when the event is built.
 */
using System;
using Pribevel.Sync;

namespace Pribevel.Store.Events
{
    public class ImageUploadEvent
    {
        public double UploadPercent { get; }

        public UploadingStatus Status { get; }

        public UploadingError Error { get; }

        public Guid Id { get; }

        /// <summary>
        /// The values are read when the event is created, so later changes to jobStatus do not
        /// change this event.
        /// </summary>
        public ImageUploadEvent(Guid id, IUploadJobStatus jobStatus)
        {
            Id = id;
            Status = jobStatus.Status;
            Error = jobStatus.ErrorCode;
            UploadPercent = jobStatus.UploadPercent;
        }
    }
}
