/*
 * Checks that one local image is not already in the cloud and records the result on that image
 * only. RunAsync requires ImageId, reloads the image and acts only when it is awaiting validation
 * or already has an ImageExistsInCloud error. ForceAsValid marks the image valid directly.
 * Otherwise, Validate builds a CloudImagesDoNotExistValidator query from the image's imagery
 * (workspace, dataset, collection, imagery type, depth range and this image's type) and stores
 * ValidatedValid or ValidatedInvalid from the answer. Exceptions are logged and give false.
 */
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation.Jobs
{
    public class CloudImagesDoNotExistValidationJob : IValidationJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;
        private readonly IStoreProvider _storeProvider;

        public Guid ImageId { get; set; }
        /// <summary>
        /// ValidationManager sets this from ForceAsValid or AllowOverwriteExistingImages; when
        /// true, the online check and the sign-in check are skipped.
        /// </summary>
        public bool ForceAsValid { get; set; } = false;

        public CloudImagesDoNotExistValidationJob(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IUserContextProvider userContextProvider, IStoreProvider storeProvider)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
        }

        public async Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                ThrowIfMissingProperties();

                //// If validation for this image has been cancelled
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var localImage = await _storeProvider.Store.GetLocalImageByIdAsync(ImageId);
                // An image that is not awaiting validation and has no ImageExistsInCloud error is
                // skipped and reported as false.
                if (localImage.UploadStatus.AwaitingValidation() || localImage.HasValidationError(UploadingError.ImageExistsInCloud))
                {
                    if (ForceAsValid)
                    {
                        await MarkImageAsValid(localImage);
                        return true;
                    }

                    return await Validate(localImage, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                TelemetryLogger.Instance?.LogException(ex);
            }

            return false;
        }

        private void ThrowIfMissingProperties()
        {
            Ensure.IsNotDefault(ImageId, nameof(ImageId));
        }

        /// <summary>
        /// The forced path and a successful cloud check both store ValidatedValid through this
        /// method.
        /// </summary>
        private async Task MarkImageAsValid(LocalImageModel image)
        {
            await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.ValidatedValid, UploadingError.None);
        }

        private async Task<bool> Validate(LocalImageModel image, CancellationToken cancellationToken)
        {
            // When offline or signed out, no status is written and false is returned.
            if (await _clientProvider.IsOnlineAndSignedIn(false))
            {
                // image.Imagery is dereferenced here and in the options below; if it is null, the
                // resulting exception ends in the catch of RunAsync.
                var dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(image.Imagery.DatasetId);

                var validator = new CloudImagesDoNotExistValidator(_clientProvider, _cacheProvider, _userContextProvider, new CloudImagesDoNotExistValidatorOptions()
                {
                    WorkspaceName = _storeProvider.Store.Lookups.Get(dataset.WorkspaceId, string.Empty).Text,
                    DatasetName = dataset.Name,
                    CollectionName = _storeProvider.Store.Lookups.Get(image.Imagery.CollectionId, string.Empty).Text,
                    ImageryTypeName = _storeProvider.Store.Lookups.Get(image.Imagery.ImageryTypeId, string.Empty).Text,
                    StartDepth = image.Imagery.StartDepth,
                    EndDepth = image.Imagery.EndDepth,
                    ImageTypes = new string[] { _storeProvider.Store.Lookups.Get(image.ImageTypeId, string.Empty).Text }
                });

                var validationResult = await validator.ValidateAsync(cancellationToken);

                // A reported error takes precedence over IsValid and is stored as it is.
                if (validationResult.TryGetError(out UploadingError validationError))
                {
                    await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.ValidatedInvalid, validationError);
                    return false;
                }

                if (validationResult.IsValid)
                {
                    await MarkImageAsValid(image);
                    return true;
                }

                // A result with neither an error nor IsValid counts as the image already existing
                // in the cloud.
                await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.ValidatedInvalid, UploadingError.ImageExistsInCloud);
            }

            return false;
        }
    }
}
