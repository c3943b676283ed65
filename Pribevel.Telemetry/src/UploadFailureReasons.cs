/*
 * Reasons an upload can fail, as string constants whose values equal their identifiers, so the
 * recorded text matches the name in code exactly.
 */
namespace Pribevel.Telemetry
{
    public static class UploadFailureReasons
    {
        /// <summary>
        /// UnknownError has the same value as TelemetryErrors.UnknownError, and the value is what
        /// gets recorded, so the two can't be told apart once sent.
        /// </summary>
        public const string Offline = "Offline",
                            LocalCollectionNotFound = "LocalCollectionNotFound",
                            LocalImageryNotFound = "LocalImageryNotFound",
                            LocalImageNotFound = "LocalImageNotFound",
                            StatusError = "StatusError",
                            ApiError = "ApiError",
                            Cancelled = "Cancelled",
                            NoPermissions = "NoPermissions",
                            MissingData = "MissingData",
                            WorkspaceNotFound = "WorkspaceNotFound",
                            DatasetNotFound = "DatasetNotFound",
                            CollectionNotFound = "CollectionNotFound",
                            ImageryTypeNotFound = "ImageryTypeNotFound",
                            ImageTypeNotFound = "ImageTypeNotFound",
                            ImageryNotFound = "ImageryNotFound",
                            VerficationFailed = "VerficationFailed",
                            ExifUploadError = "ExifUploadError",
                            UnknownError = "UnknownError";
    }
}
