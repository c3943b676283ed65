/*
 * Validates one local collection against the cloud and records the outcome on the collection and
 * on its imagery and images. RunAsync checks that CollectionId is set and reloads the collection.
 * It acts only when the collection is awaiting validation or carries an ImageryOverlapsExisting
 * error, and ForceAsValid skips the cloud check. Validate asks CloudCollectionExistsValidator
 * whether the named collection exists online. SetCollectionStatus then writes the result, first to
 * the collection's descendants and then to the collection itself. Exceptions are logged and
 * reported as false.
 */
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation.Jobs
{
    /// <summary>
    /// Callers set CollectionId, and optionally ForceAsValid, through the object initializer before
    /// calling RunAsync; each instance handles one collection.
    /// </summary>
    public class CloudCollectionExistsValidationJob : IValidationJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IStoreProvider _storeProvider;

        public Guid CollectionId { get; set; }
        /// <summary>
        /// When true, an eligible collection is marked ValidatedValid with no sign-in check and no
        /// cloud call; ValidationManager sets this from AllowCollectionUpload.
        /// </summary>
        public bool ForceAsValid { get; set; } = false;

        public CloudCollectionExistsValidationJob(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IStoreProvider storeProvider)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
        }

        public async Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                // If Ensure rejects an unset CollectionId, the exception is caught below, so the
                // caller gets a logged false rather than an exception.
                ThrowIfMissingProperties();

                //// If validation for this collection has been cancelled
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked only here, before any store access; after this point
                    // the token is only handed on to the validator.
                    return false;
                }

                var localCollection = await _storeProvider.Store.GetLocalCollectionByIdAsync(CollectionId);
                // A collection that is already validated, or invalid for another reason, is left
                // untouched and yields false; an ImageryOverlapsExisting error makes the
                // collection eligible to be checked again.
                if (localCollection.UploadStatus.AwaitingValidation() || localCollection.HasValidationError(UploadingError.ImageryOverlapsExisting))
                {
                    if (ForceAsValid)
                    {
                        // The forced path stores ValidatedValid, whereas a successful cloud check
                        // in Validate stores Validated.
                        await SetCollectionStatus(localCollection, UploadingStatus.ValidatedValid, UploadingError.None);
                        return true;
                    }

                    return await Validate(localCollection, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the store, the validator or the status writes ends here: it
                // is logged when a telemetry logger instance exists, and the job reports false.
                TelemetryLogger.Instance?.LogException(ex);
            }

            return false;
        }

        private void ThrowIfMissingProperties()
        {
            Ensure.IsNotDefault(CollectionId, nameof(CollectionId));
        }

        private async Task<bool> Validate(LocalCollectionModel collection, CancellationToken cancellationToken)
        {
            // When offline or signed out, nothing is written, so the collection keeps its current
            // status and the job returns false.
            if (await _clientProvider.IsOnlineAndSignedIn(false))
            {
                // The validator identifies the collection by names rather than ids: the collection
                // name, its dataset's name and the lookup text for the dataset's WorkspaceId.
                var dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(collection.DatasetId);

                var validator = new CloudCollectionExistsValidator(_clientProvider, _cacheProvider, new CloudCollectionExistsValidatorOptions()
                {
                    CollectionName = collection.Name,
                    DatasetName = dataset.Name,
                    WorkspaceName = _storeProvider.Store.Lookups.Get(dataset.WorkspaceId, string.Empty).Text
                });

                var validationResult = await validator.ValidateAsync(cancellationToken);

                // A specific error from the validator takes precedence over IsValid and is stored
                // on the collection together with ValidatedInvalid.
                if (validationResult.TryGetError(out UploadingError validationError))
                {
                    await SetCollectionStatus(collection, UploadingStatus.ValidatedInvalid, validationError);
                    return false;
                }

                if (validationResult.IsValid)
                {
                    await SetCollectionStatus(collection, UploadingStatus.Validated, UploadingError.None);
                    return true;
                }

                // A result with neither an error nor IsValid is treated as the collection missing
                // from the cloud.
                await SetCollectionStatus(collection, UploadingStatus.ValidatedInvalid, UploadingError.CollectionDoesNotExistInCloud);
            }

            return false;
        }

        /// <summary>
        /// Both queries select by CollectionTargetId, so they return the imagery and images whose
        /// target is this collection.
        /// </summary>
        private Task<IEnumerable<LocalImageryModel>> GetImageryForCollection()
        {
            return _storeProvider.Store.GetLocalImageriesByTargetAsync(new ImageryTarget() { CollectionTargetId = CollectionId });
        }

        private Task<IEnumerable<LocalImageModel>> GetImagesForCollection()
        {
            return _storeProvider.Store.GetLocalImagesByTargetAsync(new ImageryTarget() { CollectionTargetId = CollectionId });
        }

        /// <summary>
        /// Descendants are updated before the collection row. Any non-None error, including one
        /// reported by the validator, marks the descendants with CollectionDoesNotExistInCloud
        /// rather than with that error.
        /// </summary>
        private async Task SetCollectionStatus(LocalCollectionModel collection, UploadingStatus status, UploadingError error)
        {
            if (error == UploadingError.None)
            {
                await ClearValidationErrorsOnCollectionDescendants();
            }
            else
            {
                await SetValidationErrorOnCollectionDescendants();
            }

            await _storeProvider.Store.UpdateCollectionStatusAsync(collection.Id, status, error);
        }

        private async Task ClearValidationErrorsOnCollectionDescendants()
        {
            //// Clear for Imagery

            var imageries = await GetImageryForCollection();
            // Only descendants whose ancestor error is CollectionDoesNotExistInCloud are reset to
            // Pending, so errors of other kinds stay in place.
            foreach (var imagery in imageries.Where(x => x.AncestorHasValidationError(UploadingError.CollectionDoesNotExistInCloud)))
            {
                await _storeProvider.Store.UpdateImageryStatusAsync(imagery.Id, UploadingStatus.Pending, UploadingError.None);
            }

            //// Clear for Images

            var images = await GetImagesForCollection();
            foreach (var image in images.Where(x => x.AncestorHasValidationError(UploadingError.CollectionDoesNotExistInCloud)))
            {
                // The in-memory model is updated with the image-specific enums, while the store
                // call takes the shared UploadingStatus and UploadingError.
                image.UploadStatus = ImageUploadingStatus.Pending;
                image.UploadError = ImageUploadingError.None;
                await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Pending, UploadingError.None);
            }
        }

        private async Task SetValidationErrorOnCollectionDescendants()
        {
            //// Set status for Imagery

            var imageries = await GetImageryForCollection();
            // CanSetValidationError decides which descendants may be overwritten; any it rejects
            // keep their current status.
            foreach (var imagery in imageries.Where(x => x.CanSetValidationError()))
            {
                await _storeProvider.Store.UpdateImageryStatusAsync(imagery.Id, UploadingStatus.AncestorInvalid, UploadingError.CollectionDoesNotExistInCloud);
            }

            //// Set status for Images

            var images = await GetImagesForCollection();
            foreach (var image in images.Where(x => x.CanSetValidationError()))
            {
                await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.AncestorInvalid, UploadingError.CollectionDoesNotExistInCloud);
            }
        }
    }
}
