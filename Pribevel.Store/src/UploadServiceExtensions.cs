/*
 * Turns the settings of an upload service into option objects for the validation manager and the
 * store upload manager, giving both the same FilterOptions.
 */
using Pribevel.Store.Uploading;
using Pribevel.Store.Validation;
using System.Linq;

namespace Pribevel.Store
{
    public static class UploadServiceExtensions
    {
        public static ValidationManagerOptions BuilValidationOptions(this IUploadService uploadService)
        {
            // ForceAsValid is the inverse of PreventUploadIfInvalid, and a null RequiredImageTypes
            // becomes an empty array, so the options never hold null there.
            return new ValidationManagerOptions()
            {
                ForceAsValid = !uploadService.PreventUploadIfInvalid,
                AllowCollectionUpload = uploadService.CreateCloudCollections,
                ValidateAgainstCloud = uploadService.ValidateAgainstCloud,
                AllowUploadWithoutBoundary = uploadService.AllowUploadWithoutBoundary,
                AllowUploadWithoutCoreRows = uploadService.AllowUploadWithoutCoreRows,
                RequiredImageTypes = uploadService.RequiredImageTypes?.ToArray() ?? System.Array.Empty<string>(),
                Filter = uploadService.FilterOptions
            };
        }

        /// <summary>
        /// Only the remote upload check flag and the filter are carried over into the upload
        /// manager options.
        /// </summary>
        public static StoreUploadManagerOptions BuildUploadOptions(this IUploadService uploadService)
        {
            return new StoreUploadManagerOptions()
            {
                CheckForRemoteUploadedImages = uploadService.AllowRemoteUploadChecks,
                Filter = uploadService.FilterOptions
            };
        }
    }
}
