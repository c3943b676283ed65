namespace Pribevel.Store.Models
{
    // The members follow Pribevel.Sync.UploadingStatus, so that StatusExtensions can convert every
    // status the jobs write by name. A name that means the same as another member is that member
    // and is declared right after it, so the first name is the one stored and converted.
    public enum ImageUploadingStatus
    {
        Pending,

        /// <summary>
        /// The app's and the jobs' names for a record waiting to be uploaded (again).
        /// </summary>
        WaitingForApproval = Pending,
        Queued = Pending,
        NotUploaded = Pending,

        Started,
        Syncing,
        Failed,
        Completed,
        Mirrored,
        
        /// <summary>
        /// Used in validation.
        /// </summary>
        Valid,
        Validated = Valid,
        ValidatedValid = Valid,

        /// <summary>
        /// Used in validation.
        /// </summary>
        Invalid,
        ValidatedInvalid = Invalid,
        ValidationError = Invalid,

        /// <summary>
        /// Used in validation.
        /// </summary>
        AncestorInvalid,

        /// <summary>
        /// Used in validation.
        /// </summary>
        ValidationErrorSuppressed,

        /// <summary>
        /// Used to mark a collection as remote. Can only be unmarked in the cloud.
        /// </summary>
        Remote,

        /// <summary>
        /// The upload jobs' names for a finished upload.
        /// </summary>
        Uploaded,
        Complete = Uploaded,
        Succeeded = Uploaded,
        SuccessfulUpload = Uploaded,

        Uploading,
        InProgress = Uploading,

        UploadFailed,
        Error = UploadFailed,

        Created,
        Updated,
        Local,
        Processing,
        WaitingForUpload,
        CouldNotValidate
    }
}
