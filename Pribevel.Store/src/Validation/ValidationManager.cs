/*
 * Runs a full validation pass over the local store in three sequential phases: collections exist
 * in the cloud, imagery grouped per collection and imagery type, and images absent from the cloud.
 * Each phase loads all entities of its kind and keeps those matching the shared filter service and
 * the eligibility test. It then runs one job per entity or group and continues after failures, so
 * every eligible item gets a status. The pass succeeds only if all three phases succeed, and
 * cancellation between jobs or phases yields false.
 */
using Pribevel.Store.Models;
using Pribevel.Store.Models.Filters;
using Pribevel.Store.Services;
using Pribevel.Store.Validation.Jobs;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Diagnostics;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation
{
    public class ValidationManager : IValidationManager
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;

        public ValidationManager(IStoreProvider storeProvider, IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IUserContextProvider userContextProvider)
        {
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
        }

        /// <summary>
        /// Timing wraps the whole pass; StopwatchHelper's callback supplies the elapsed time for
        /// the stopped event.
        /// </summary>
        public async Task<bool> ValidateAsync(ValidationManagerOptions options, CancellationToken cancellationToken)
        {
            LogEvent("Validation.Started", options);

            return await StopwatchHelper.MeasureAsync(async () =>
            {
                return await DoValidationAsync(options, cancellationToken);

            }, executionTime =>
            {
                LogEvent("Validation.Stopped", options, executionTime);
            });
        }

        private async Task<bool> DoValidationAsync(ValidationManagerOptions options, CancellationToken cancellationToken)
        {
            // If cancelled before starting, this returns false without setting the filter or
            // touching any status.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                var filterService = new StoreFilterService(_storeProvider);
                // SetFilter is awaited before any phase, because every phase's ApplyFilter depends
                // on it.
                await filterService.SetFilter(options.Filter);

                var collectionsAreValid = await StopwatchHelper.MeasureAsync(async () =>
                {
                    return await ValidateCollectionsExist(filterService, options, cancellationToken);

                }, executionTime =>
                {
                    LogEvent("Validation.Collections.Complete", options, executionTime);
                });

                // Throwing between phases makes a cancellation skip the remaining phases; the
                // catch below turns it into false.
                cancellationToken.ThrowIfCancellationRequested();

                var imageryAreValid = await StopwatchHelper.MeasureAsync(async () =>
                {
                    return await ValidateImagery(filterService, options, cancellationToken);

                }, executionTime =>
                {
                    LogEvent("Validation.OverlappingImagery.Complete", options, executionTime);
                });

                cancellationToken.ThrowIfCancellationRequested();

                var imagesAreValid = await StopwatchHelper.MeasureAsync(async () =>
                {
                    return await ValidateImagesDoNotExist(filterService, options, cancellationToken);

                }, executionTime =>
                {
                    LogEvent("Validation.DuplicateImages.Complete", options, executionTime);
                });

                // All three phases have already run before this combination, so a failed
                // collection phase does not prevent imagery or image validation.
                return collectionsAreValid && imageryAreValid && imagesAreValid;
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; other exceptions from SetFilter or the store
                // loads propagate to the caller.
                return false;
            }
        }

        private async Task<bool> ValidateCollectionsExist(IStoreFilterService filterService, ValidationManagerOptions options, CancellationToken cancellationToken)
        {
            bool allCollectionsAreValid = true;

            var collections = (await _storeProvider.Store.GetAllLocalCollectionsAsync()).Where(x => filterService.ApplyFilter(x));
            // This eligibility test matches the one inside CloudCollectionExistsValidationJob, so
            // jobs are started only for collections the job would act on.
            foreach (var collection in collections.Where(x => x.UploadStatus.AwaitingValidation() || x.HasValidationError(UploadingError.ImageryOverlapsExisting)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Only AllowCollectionUpload forces a collection valid, so a collection missing
                // online fails unless the upload may create it.
                var validator = new CloudCollectionExistsValidationJob(_clientProvider, _cacheProvider, _storeProvider)
                {
                    ForceAsValid = options.AllowCollectionUpload,
                    CollectionId = collection.Id
                };

                if (!await validator.RunAsync(cancellationToken))
                {
                    // A failure is recorded, but the loop continues so the later collections still
                    // get validated.
                    allCollectionsAreValid = false;
                }
            }

            return allCollectionsAreValid;
        }

        private async Task<bool> ValidateImagery(IStoreFilterService filterService, ValidationManagerOptions options, CancellationToken cancellationToken)
        {
            bool allImageriesAreValid = true;

            // ToGroupedDictionary nests the eligible imagery by CollectionId and then by
            // ImageryTypeId, and one job runs per pair; for example, two collections with three
            // imagery types each give six jobs.
            var imageries = (await _storeProvider.Store.GetAllLocalImageriesAsync())
                .Where(x => filterService.ApplyFilter(x))
                .Where(x => x.UploadStatus.AwaitingValidation() || x.HasValidationError(UploadingError.ImageryOverlapsExisting))
                .ToGroupedDictionary(x => x.CollectionId, x => x.ImageryTypeId);

            foreach (var collection in imageries)
            {
                foreach (var imageryType in collection.Value)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The Allow options are inverted into check flags: for example,
                    // AllowOverlapExistingImageries false gives CheckForOverlap true.
                    var validator = new ImageryValidationJob(_clientProvider, _cacheProvider, _storeProvider, new ImageryValidationJobOptions()
                    {
                        ForceAsValid = options.ForceAsValid,
                        ValidateAgainstCloud = options.ValidateAgainstCloud,
                        CollectionId = collection.Key,
                        ImageryTypeId = imageryType.Key,
                        CheckForOverlap = !options.AllowOverlapExistingImageries,
                        RequireCoreBoundary = !options.AllowUploadWithoutBoundary,
                        RequireCoreRow = !options.AllowUploadWithoutCoreRows,
                        RequiredImageTypes = options.RequiredImageTypes
                    });

                    if (!await validator.RunAsync(cancellationToken))
                    {
                        allImageriesAreValid = false;
                    }
                }
            }

            return allImageriesAreValid;
        }

        private async Task<bool> ValidateImagesDoNotExist(IStoreFilterService filterService, ValidationManagerOptions options, CancellationToken cancellationToken)
        {
            bool allImagesAreValid = true;

            var images = (await _storeProvider.Store.GetAllLocalImagesAsync()).Where(x => filterService.ApplyFilter(x));
            // Eligible images are those awaiting validation or already failed with
            // ImageExistsInCloud, matching the job's own test.
            foreach (var image in images.Where(x => x.UploadStatus.AwaitingValidation() || x.HasValidationError(UploadingError.ImageExistsInCloud)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Either the global ForceAsValid or AllowOverwriteExistingImages makes the job
                // mark the image valid without an online check; each image gets its own job
                // instance.
                var validator = new CloudImagesDoNotExistValidationJob(_clientProvider, _cacheProvider, _userContextProvider, _storeProvider)
                {
                    ImageId = image.ImageId,
                    ForceAsValid = options.ForceAsValid || options.AllowOverwriteExistingImages
                };

                if (!await validator.RunAsync(cancellationToken))
                {
                    allImagesAreValid = false;
                }
            }

            return allImagesAreValid;
        }

        /// <summary>
        /// Collects the option flags as strings, plus ExecutionTime when a duration is supplied;
        /// Filter and RequiredImageTypes are not included.
        /// </summary>
        private void LogEvent(string name, ValidationManagerOptions options, TimeSpan? executionTime = null)
        {
            var properties = new Dictionary<string, string>()
            {
                { "AllowCollectionUpload", options.AllowCollectionUpload.ToString() },
                { "AllowOverlapExistingImageries", options.AllowOverlapExistingImageries.ToString() },
                { "AllowOverwriteExistingImages", options.AllowOverwriteExistingImages.ToString() },
                { "ValidateAgainstCloud", options.ValidateAgainstCloud.ToString() },
                { "ForceAsValid", options.ForceAsValid.ToString() },
            };

            if (executionTime.HasValue)
            {
                properties.Add("ExecutionTime", executionTime.Value.ToString());
            }
        }
    }

    /// <summary>
    /// By default every flag is false, the filter is empty and no image types are required. As a
    /// result, imagery jobs check overlap, boundaries and core rows, while collections and images
    /// are checked against the cloud.
    /// </summary>
    public class ValidationManagerOptions
    {
        public bool ForceAsValid { get; set; } = false;
        public bool ValidateAgainstCloud { get; set; } = false;
        public bool AllowCollectionUpload { get; set; } = false;
        public bool AllowOverwriteExistingImages { get; set; } = false;
        public bool AllowOverlapExistingImageries { get; set; } = false;
        public bool AllowUploadWithoutBoundary { get; set; } = false;
        public bool AllowUploadWithoutCoreRows { get; set; } = false;
        public StoreFilterOptions Filter { get; set; } = StoreFilterOptions.Empty();
        public string[] RequiredImageTypes { get; set; } = Array.Empty<string>();
    }
}
