/*
 * Validates the local imagery of one collection and imagery-type target and writes the outcome
 * back to the store. RunAsync loads every imagery for the target and collects the ids awaiting
 * validation. It then either marks those imagery valid directly, when ForceAsValid is set or no
 * condition is configured, or runs the checks the options select: features, required image types,
 * then depth overlap. Each check receives the full imagery list, the set of ids to validate and a
 * shared error dictionary, and an id keeps the first error recorded for it. Each awaiting imagery
 * is then written as Validated or ValidationError, with its images cleared or flagged. The result
 * is true only when no errors were recorded; cancellation and other exceptions give false.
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
    public class ImageryValidationJob : IValidationJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IStoreProvider _storeProvider;
        /// <summary>
        /// Carries the target collection and imagery type ids plus the flags that decide which
        /// checks run.
        /// </summary>
        private readonly ImageryValidationJobOptions _options;
        
        public ImageryValidationJob(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IStoreProvider storeProvider, ImageryValidationJobOptions options)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            // Incomplete options make the constructor throw, instead of letting the failure
            // surface later inside RunAsync.
            _options.ThrowIfMissingProperties();
        }

        public async Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The full list includes imagery that is not awaiting validation, so the overlap
                // check can compare new imagery against existing imagery in the same group.
                var imagery = await GetImageryForCollection();
                // Every check and the final update loop act only on ids in this set; imagery
                // already in another state is read but never rewritten.
                var imageryToValidate = new HashSet<Guid>(imagery.Where(x => x.UploadStatus.AwaitingValidation()).Select(x => x.Id));
                // Maps imagery id to the first error found by any check; an id absent from it at
                // the end counts as valid.
                var invalidImagery = new Dictionary<Guid, UploadingError>();

                cancellationToken.ThrowIfCancellationRequested();

                //mark all imagery as valid if we don't have any conditions or we have been told to
                if (_options.ForceAsValid || !_options.HasValidationCondition)
                {
                    // Only imagery awaiting validation is marked here, as in the update loop
                    // further down.
                    return await MarkAsValid(imagery.Where(x => x.UploadStatus.AwaitingValidation()), cancellationToken);
                }

                // All checks share one signature so they can be queued according to the options
                // and run uniformly in the order they are added.
                var validations = new List<Func<IEnumerable<LocalImageryModel>, HashSet<Guid>, Dictionary<Guid, UploadingError>, CancellationToken, Task<bool>>>();

                //do we need to validate the features here?
                if (_options.RequireCoreBoundary || _options.RequireCoreRow)
                {
                    // One feature check covers both the core boundary flag and the core row flag,
                    // and both flags are passed to the validator.
                    validations.Add(ValidateFeatures);
                }

                //do we need to validate required image types
                if (_options.RequiredImageTypes?.Length > 0)
                {
                    validations.Add(ValidateRequiredImageTypes);
                }

                //do we need to validate depths
                if (_options.CheckForOverlap)
                {
                    validations.Add(ValidateDepths);
                }

                foreach (var validationFunc in validations)
                {
                    // Checks run one after another, not in parallel, because they all add to the
                    // same dictionary, and the earlier check's error for an id takes precedence.
                    await validationFunc(imagery, imageryToValidate, invalidImagery, cancellationToken);
                }

                //update all the effected imagery
                foreach (var image in imagery.Where(x => imageryToValidate.Contains(x.Id)))
                {
                    // For an invalid imagery, its images are flagged first and then the imagery
                    // itself is set to ValidationError with the recorded error.
                    if (invalidImagery.TryGetValue(image.Id, out UploadingError error))
                    {
                        await SetValidationErrorOnImageryDescendants(image.Id);
                        await _storeProvider.Store.UpdateImageryStatusAsync(image.Id, UploadingStatus.ValidationError, error);
                        continue;
                    }

                    // An imagery with no recorded error is marked Validated, which also resets
                    // images that carry the ancestor errors.
                    await MarkImageryAsValid(image.Id);
                }

                //return true if we don't have any errors
                return invalidImagery.Count == 0;
            }
            catch (OperationCanceledException)
            {
                //stop validating if we've been canceled. should leave it in the validating state so it can be validated again
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e);
            }
               
            return false;
        }

        /// <summary>
        /// Cancellation is checked before each imagery, so a cancel part way leaves the earlier
        /// ones Validated and the rest untouched; the method returns true if it finishes the loop.
        /// </summary>
        private async Task<bool> MarkAsValid(IEnumerable<LocalImageryModel> imagery, CancellationToken cancellationToken)
        {
            foreach (var image in imagery)
            {
                cancellationToken.ThrowIfCancellationRequested();

                await MarkImageryAsValid(image.Id);
            }

            return true;
        }

        //marks imagery as valid and makes sure we clear any validation errors that are down the tree
        private async Task MarkImageryAsValid(Guid imageryId)
        {
            //make sure we clear any error on the images
            await ClearValidationErrorsOnImageryDescendants(imageryId);

            // The images are reset before the imagery status is written, so a cancel or failure in
            // between leaves the imagery in its previous state.
            await _storeProvider.Store.UpdateImageryStatusAsync(imageryId, UploadingStatus.Validated, UploadingError.None);
        }

        private async Task<IEnumerable<LocalImageryModel>> GetImageryForCollection()
        {
            var target = new ImageryTarget()
            {
                CollectionTargetId = _options.CollectionId,
                ImageryTypeTargetId = _options.ImageryTypeId
            };

            // The list is materialised once, so RunAsync can enumerate it several times without
            // querying the store again.
            return (await _storeProvider.Store.GetLocalImageriesByTargetAsync(target)).ToList();
        }

        private async Task<bool> ValidateDepths(IEnumerable<LocalImageryModel> imageries, HashSet<Guid> imageryToValidate, Dictionary<Guid, UploadingError> invalidImagery, CancellationToken cancellationToken)
        {
            // Workspace, dataset and collection names are resolved once, because the overlap
            // validator identifies imagery by names rather than ids.
            var collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(_options.CollectionId);
            var dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(collection.DatasetId);

            // Each imagery type group is checked for overlap separately, with its own imagery type
            // name.
            foreach (var imageryGrouping in imageries.GroupBy(x => x.ImageryTypeId))
            {
                //we only check overlap here
                cancellationToken.ThrowIfCancellationRequested();

                var options = new ImageryDoesNotOverlapValidatorOptions()
                {
                    WorkspaceName = _storeProvider.Store.Lookups.Get(dataset.WorkspaceId).Text,
                    DatasetName = dataset.Name,
                    CollectionName = collection.Name,
                    ImageryTypeName = _storeProvider.Store.Lookups.Get(imageryGrouping.Key).Text,
                    LocalImagery = imageryGrouping.ToArray(),
                    ValidateAgainstCloud = _options.ValidateAgainstCloud
                };

                var validator = new ImageryDoesNotOverlapValidator(_clientProvider, _cacheProvider, options);
                var result = await validator.ValidateAsync(cancellationToken);

                bool allValid = true;

                // A validator-level error is applied to every reported imagery that is awaiting
                // validation, and the method returns after this group.
                if (result.TryGetError(out UploadingError error))
                {
                    foreach (var imagery in result.ImageryResults)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (imageryToValidate.Contains(imagery.ImageryId))
                        {
                            if (!invalidImagery.ContainsKey(imagery.ImageryId))
                            {
                                invalidImagery.Add(imagery.ImageryId, error);
                            }

                            allValid = false;
                        }
                    }

                    return allValid;
                }

                // Without a validator-level error, an invalid result records only the imagery that
                // carry their own error, and the method returns true after this group.
                if (!result.IsValid)
                {
                    foreach (var imagery in result.ImageryResults)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (imageryToValidate.Contains(imagery.ImageryId) && imagery.TryGetError(out error) && !invalidImagery.ContainsKey(imagery.ImageryId))
                        {
                            invalidImagery.Add(imagery.ImageryId, error);
                        }
                    }

                    return true;
                }
            }

            // Reached when every group passed, or when there was no imagery to group.
            return false;
        }

        private async Task<bool> ValidateFeatures(IEnumerable<LocalImageryModel> allImageries, HashSet<Guid> imageryToValidate, Dictionary<Guid, UploadingError> invalidImagery, CancellationToken cancellationToken)
        {
            bool allValid = true;

            foreach (var imagery in allImageries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (imageryToValidate.Contains(imagery.Id))
                {
                    // Features are loaded per imagery, and only for imagery awaiting validation.
                    var features = await _storeProvider.Store.GetLocalFeaturesByImageryAsync(imagery.Id);

                    var options = new ImageryFeatureValidatorOptions
                    {
                        Features = features,
                        RequireCoreBoundary = _options.RequireCoreBoundary,
                        RequireCoreRow = _options.RequireCoreRow
                    };

                    var featureValidator = new ImageryFeaturesValidator(options);
                    var result = await featureValidator.ValidateAsync(cancellationToken);

                    if (result.TryGetError(out UploadingError error))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!invalidImagery.ContainsKey(imagery.Id) && imageryToValidate.Contains(imagery.Id))
                        {
                            invalidImagery.Add(imagery.Id, error);
                        }

                        allValid = false;
                    }
                    else if (!result.IsValid && !invalidImagery.ContainsKey(imagery.Id))
                    {
                        // An invalid result without an explicit error is turned into a specific
                        // code: if the boundary passed, the row is reported missing; otherwise the
                        // boundary is. With both missing, CoreBoundaryValid is false, so
                        // MissingRequiredCoreBoundary is recorded.
                        var validationError = result.CoreBoundaryValid ? UploadingError.MissingRequiredCoreRow : UploadingError.MissingRequiredCoreBoundary;
                        
                        invalidImagery.Add(imagery.Id, validationError);
                        allValid = false;
                    }
                }
            }

            return allValid;
        }

        private async Task<bool> ValidateRequiredImageTypes(IEnumerable<LocalImageryModel> allImageries, HashSet<Guid> imageryToValidate, Dictionary<Guid, UploadingError> invalidImagery, CancellationToken cancellationToken)
        {
            bool allValid = true;

            foreach (var imagery in allImageries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (imageryToValidate.Contains(imagery.Id))
                {
                    // A new validator is built for each imagery, with the store provider, so it
                    // can look up that imagery's images against the required types.
                    var validator = new ImageryHasRequiredImagesValidator(_storeProvider, new ImageryHasRequiredImagesValidatorOptions() { ImageryId = imagery.Id, RequiredImageTypes = _options.RequiredImageTypes });
                    var result = await validator.ValidateAsync(cancellationToken);

                    if (result.TryGetError(out UploadingError error))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!invalidImagery.ContainsKey(imagery.Id))
                        {
                            invalidImagery.Add(imagery.Id, error);
                        }

                        allValid = false;
                    }
                    else if (!result.IsValid && !invalidImagery.ContainsKey(imagery.Id))
                    {
                        // An invalid result with no specific error is recorded as the general
                        // MissingRequiredImages code.
                        invalidImagery.Add(imagery.Id, UploadingError.MissingRequiredImages);  
                        allValid = false;
                    } 
                }
            }

            return allValid;
        }

        private Task<IEnumerable<LocalImageModel>> GetImagesForImagery(Guid imageryId)
        {
            var query = new ImageQueryModel()
            {
                ImageryId = imageryId
            };

            return _storeProvider.Store.GetAllImagesAsync(query);
        }
        
        private async Task ClearValidationErrorsOnImageryDescendants(Guid imageryId)
        {
            var images = await GetImagesForImagery(imageryId);

            // Only images flagged with one of the two ancestor errors are reset to
            // WaitingForUpload; images in any other state keep their status.
            foreach (var image in images.Where(x => ImageHasAncestorError(x)))
            {
                await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.WaitingForUpload, UploadingError.None);
            }
        }

        private static bool ImageHasAncestorError(LocalImageModel image)
        {
            // Both ancestor error kinds count here, although
            // SetValidationErrorOnImageryDescendants only ever sets
            // AncestorImageryHasSameCoordinates.
            return image.AncestorHasValidationError(UploadingError.AncestorImageryExistsOnCloud) || image.AncestorHasValidationError(UploadingError.AncestorImageryHasSameCoordinates);
        }

        private async Task SetValidationErrorOnImageryDescendants(Guid imageryId)
        {
            var images = await GetImagesForImagery(imageryId);

            foreach (var image in images.Where(x => x.CanSetValidationError()))
            {
                // Every image that CanSetValidationError allows gets the same ancestor error,
                // whatever error the imagery itself received.
                await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.CouldNotValidate, UploadingError.AncestorImageryHasSameCoordinates);
            }
        }
    }
}
