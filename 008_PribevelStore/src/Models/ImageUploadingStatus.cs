namespace Pribevel.Store.Models
{
    public enum ImageUploadingStatus
    {
        Pending,
        Started,
        Syncing,
        Failed,
        Completed,
        Mirrored,
        
        /// <summary>
        /// Used in validation.
        /// </summary>
        Valid,

        /// <summary>
        /// Used in validation.
        /// </summary>
        Invalid,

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
        Remote
    }
}
