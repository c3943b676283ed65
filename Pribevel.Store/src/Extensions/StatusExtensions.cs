/*
 * Converts between the store's image-upload enums and the sync layer's upload enums by matching
 * member names. It also maps API error codes to upload errors.
 */
using Pribevel.Shared.IO;
using Pribevel.Store.Models;
using Pribevel.Sync;
using System;

namespace Pribevel.Store.Extensions
{
    public static class StatusExtensions
    {
        public static ImageUploadingStatus ToImageUploadStatus(this UploadingStatus status)
        {
            // Enum.TryParse compares names case-sensitively. When the target enum has no member of
            // that name, it sets the result to the default (zero) value, and the four name-based
            // conversions return that value in such cases.
            Enum.TryParse(status.ToString(), out ImageUploadingStatus imageUploadingStatus);
            return imageUploadingStatus;
        }

        public static ImageUploadingError ToImageUploadError(this UploadingError Error)
        {
            Enum.TryParse(Error.ToString(), out ImageUploadingError imageUploadingStatus);
            return imageUploadingStatus;
        }

        public static UploadingStatus ToSyncStatus(this ImageUploadingStatus status)
        {
            Enum.TryParse(status.ToString(), out UploadingStatus syncStatus);
            return syncStatus;
        }

        public static UploadingError ToSyncError(this ImageUploadingError error)
        {
            Enum.TryParse(error.ToString(), out UploadingError syncStatus);
            return syncStatus;
        }

        public static UploadingError ToUploadError(this ApiErrorCodes error)
        {
            // Two codes are mapped explicitly before any name matching. Any other code with no
            // same-named UploadingError falls back to UploadFailed rather than the enum's zero
            // value.
            switch (error)
            {
                case ApiErrorCodes.ImageryTypeForUserNotFound:
                    return UploadingError.UploadFailed;
                case ApiErrorCodes.ImageryForUserNotFound:
                    return UploadingError.ImageryForUserNotFound;
                default:
                    {
                        if (Enum.TryParse(error.ToString(), out UploadingError erro))
                        {
                            return erro;
                        }
                        return UploadingError.UploadFailed;
                    }
            }
        }
    }

}
