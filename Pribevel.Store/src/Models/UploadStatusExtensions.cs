/*
 * Classifies upload states for sync and validation decisions. Each ImageUploadingStatus overload
 * converts its value with ToSyncStatus and defers to the matching UploadingStatus overload, so the
 * actual rules live only in the UploadingStatus switches. The model helpers compare a record's
 * status and error against a given UploadingError after converting it with ToImageUploadError.
 */
using Pribevel.Store.Extensions;
using Pribevel.Sync;

namespace Pribevel.Store.Models
{
    public static class UploadStatusExtensions
    {
        public static bool IsRemote(this ImageUploadingStatus value) => value.ToSyncStatus().IsRemote();

        /// <summary>
        /// Only Remote returns true.
        /// </summary>
        public static bool IsRemote(this UploadingStatus value) => value switch
        {
            UploadingStatus.Remote => true,
            _ => false
        };

        public static bool HasError(this ImageUploadingStatus value) => value.ToSyncStatus().HasError();

        /// <summary>
        /// UploadFailed, Invalid and AncestorInvalid count as errors; this differs from IsInvalid
        /// only by UploadFailed, which is an error but not invalid.
        /// </summary>
        public static bool HasError(this UploadingStatus value) => value switch
        {
            UploadingStatus.UploadFailed => true,
            UploadingStatus.Invalid => true,
            UploadingStatus.AncestorInvalid => true,
            _ => false
        };

        public static bool IsUploadable(this ImageUploadingStatus value) => value.ToSyncStatus().IsUploadable();

        /// <summary>
        /// Only Created, Updated, Uploading, Pending and Valid (validated) can be uploaded; Local and
        /// any other status cannot.
        /// </summary>
        public static bool IsUploadable(this UploadingStatus value) => value switch
        {
            UploadingStatus.Valid => true,
            UploadingStatus.Created => true,
            UploadingStatus.Updated => true,
            UploadingStatus.Uploading => true,
            UploadingStatus.Pending => true,
            UploadingStatus.Local => false,
            _ => false
        };

        public static bool IsMirroredOrUploaded(this ImageUploadingStatus value) => value.ToSyncStatus().IsMirroredOrUploaded();

        /// <summary>
        /// True for Uploaded or Mirrored; IsCompleted and IsMirrored each accept just one of the
        /// two.
        /// </summary>
        public static bool IsMirroredOrUploaded(this UploadingStatus value) => value switch
        {
            UploadingStatus.Uploaded => true,
            UploadingStatus.Mirrored => true,
            _ => false
        };

        public static bool IsCompleted(this ImageUploadingStatus value) => value.ToSyncStatus().IsCompleted();

        /// <summary>
        /// Mirrored does not count as completed here, even though IsMirroredOrUploaded accepts it.
        /// </summary>
        public static bool IsCompleted(this UploadingStatus value) => value switch
        {
            UploadingStatus.Uploaded => true,
            _ => false
        };


        public static bool IsMirrored(this ImageUploadingStatus value) => value.ToSyncStatus().IsMirrored();

        public static bool IsMirrored(this UploadingStatus value) => value switch
        {
            UploadingStatus.Mirrored => true,
            _ => false
        };

        public static bool IsInvalid(this ImageUploadingStatus value) => value.ToSyncStatus().IsInvalid();

        /// <summary>
        /// AncestorInvalid counts as invalid here, although AwaitingValidation returns false for
        /// it.
        /// </summary>
        public static bool IsInvalid(this UploadingStatus value) => value switch
        {
            UploadingStatus.Invalid => true,
            UploadingStatus.AncestorInvalid => true,
            _ => false,
        };

        public static bool AwaitingValidation(this ImageUploadingStatus status) => status.ToSyncStatus().AwaitingValidation();

        /// <summary>
        /// The explicit false arms for AncestorInvalid and Updated give the same result as the
        /// default arm. For example, Created and Invalid are awaiting validation, while Updated,
        /// AncestorInvalid, Valid, Uploaded and Mirrored are not.
        /// </summary>
        public static bool AwaitingValidation(this UploadingStatus status) => status switch
        {
            UploadingStatus.Pending => true,
            UploadingStatus.Local => true,
            UploadingStatus.UploadFailed => true,
            UploadingStatus.Invalid => true,
            UploadingStatus.AncestorInvalid => false,
            UploadingStatus.Created => true,
            UploadingStatus.Updated => false,
            _ => false
        };

        /// <summary>
        /// Matches only a direct Invalid status with exactly the given error; collections have no
        /// ancestor variant among these helpers.
        /// </summary>
        public static bool HasValidationError(this LocalCollectionModel collection, UploadingError error) =>
            collection.UploadStatus == ImageUploadingStatus.Invalid && collection.UploadError == error.ToImageUploadError();

        public static bool HasValidationError(this LocalImageryModel imagery, UploadingError error) =>
            imagery.UploadStatus == ImageUploadingStatus.Invalid && imagery.UploadError == error.ToImageUploadError();

        public static bool HasValidationError(this LocalImageModel image, UploadingError error) =>
            image.UploadStatus == ImageUploadingStatus.Invalid && image.UploadError == error.ToImageUploadError();

        /// <summary>
        /// Counterpart for errors inherited from a parent: the status must be AncestorInvalid, and
        /// a plain Invalid with the same error returns false.
        /// </summary>
        public static bool AncestorHasValidationError(this LocalImageryModel imagery, UploadingError error) =>
            imagery.UploadStatus == ImageUploadingStatus.AncestorInvalid && imagery.UploadError == error.ToImageUploadError();

        public static bool AncestorHasValidationError(this LocalImageModel image, UploadingError error) =>
            image.UploadStatus == ImageUploadingStatus.AncestorInvalid && image.UploadError == error.ToImageUploadError();

        /// <summary>
        /// Accepts any status that is awaiting validation or already invalid. For example,
        /// AncestorInvalid fails AwaitingValidation but passes IsInvalid, so it returns true, while
        /// Updated and Valid fail both checks and return false.
        /// </summary>
        public static bool CanSetValidationError(this LocalImageryModel imagery) =>
            AwaitingValidation(imagery.UploadStatus) || IsInvalid(imagery.UploadStatus);

        public static bool CanSetValidationError(this LocalImageModel image) =>
            AwaitingValidation(image.UploadStatus) || IsInvalid(image.UploadStatus);
    }
}
