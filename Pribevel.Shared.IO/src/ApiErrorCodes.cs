namespace Pribevel.Shared.IO
{
    /// <summary>
    /// Errors reported by the server. None and Success are one value. Names shared with
    /// Pribevel.Sync.UploadingError map to it by name.
    /// </summary>
    public enum ApiErrorCodes
    {
        None = 0,
        Success = None,
        Other,
        Unknown,
        UnknownApiError,
        GenericFailure,
        DecodeError,
        NotExists,
        UploadFailed,
        PhotoUploadAlreadyProcessed,
        ImageryTypeForUserNotFound,
        ImageryForUserNotFound,
        NotSignedIn,
        NoPermissions,
        NoWorkspaceFound,
        NoDatasetFound,
        NoCollectionFound,
        NoImageryTypeFound,
        NoImageTypeFound,
        NoImageryFound,
        NoImageFound
    }
}
