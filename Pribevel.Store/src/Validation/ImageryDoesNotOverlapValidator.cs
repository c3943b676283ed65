/*
 * Checks whether local imagery depth ranges conflict with each other, or optionally also with
 * cloud imagery from the cache. All ranges go into one list and DetectOverlapsAndGaps runs once.
 * The dictionary it returns, keyed by imagery Id, is then looked up for each local record, so only
 * local records get results. Cancellation is checked before and between stages and once per
 * record. Any exception, cancellation included, is returned in the result rather than thrown.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Measurement;
using Pribevel.Utils.Services;
using System;
using Ensure = Pribevel.Utils.Ensure;

namespace Pribevel.Store.Validation
{
    public class ImageryDoesNotOverlapValidatorOptions
    {
        public string ImageryTypeName { get; set; }

        public string WorkspaceName { get; set; }

        public string DatasetName { get; set; }

        public string CollectionName { get; set; }
        
        /// <summary>
        /// Used to determine if this validator should just use the Local Imagery when validating, or also check
        /// against the cloud imagery.
        /// </summary>
        public bool ValidateAgainstCloud { get; set; }

        public LocalImageryModel[] LocalImagery { get; set; }

        /// <summary>
        /// Only the cache query names are required. DoValidation reads LocalImagery twice, so a
        /// null array fails there and comes back as an error result.
        /// </summary>
        public void ThrowOnMissingProperties()
        {
            Ensure.String.IsNotNullOrWhiteSpace(WorkspaceName, nameof(WorkspaceName));
            Ensure.String.IsNotNullOrWhiteSpace(DatasetName, nameof(DatasetName));
            Ensure.String.IsNotNullOrWhiteSpace(CollectionName, nameof(CollectionName));
            Ensure.String.IsNotNullOrWhiteSpace(ImageryTypeName, nameof(ImageryTypeName));
        }
    }

    public class ImageryDoesNotOverlapValidatorResult : IValidatorResult
    {
        public bool IsValid { get; set; }

        public bool HasError => Exception != null;

        public Exception Exception { get; set; }

        public ImageryDepthResult[] ImageryResults { get; set; } = Array.Empty<ImageryDepthResult>();
    }

    /// <summary>
    /// A helper class that determines whether any of the local imagery intervals overlap or contain
    /// each other, or optionally the cloud imagery intervals.
    ///
    /// Will return ImageryResults, which tell where precisely each local imagery
    /// interval overlaps the other intervals.
    /// </summary>
    public class ImageryDoesNotOverlapValidator : IValidator<ImageryDoesNotOverlapValidatorResult>
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly ImageryDoesNotOverlapValidatorOptions _options;

        /// <summary>
        /// Tolerance passed to DetectOverlapsAndGaps, the same 0.001 used by the target validator.
        /// </summary>
        private readonly Tolerance _tolerance = new Tolerance(0.001m);

        public ImageryDoesNotOverlapValidator(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider,
            ImageryDoesNotOverlapValidatorOptions options)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            _options.ThrowOnMissingProperties();
        }


        public async Task<ImageryDoesNotOverlapValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                // An already cancelled token ends here, before any mapping or cache query, and
                // yields a result holding the OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();

                return await DoValidation(cancellationToken);
            }
            catch (Exception exception)
            {
                return new ImageryDoesNotOverlapValidatorResult
                {
                    Exception = exception
                };
            }
        }

        private async Task<ImageryDoesNotOverlapValidatorResult> DoValidation(CancellationToken cancellationToken)
        {
            var ranges = ImageryDepthValidationHelper.Map(_options.LocalImagery);

            // Cloud ranges join detection only when the option is set and the client reports being
            // online and signed in.
            if (_options.ValidateAgainstCloud && await _clientProvider.IsOnlineAndSignedIn(false))
            {
                var cloudRanges = await GetRangesForCloudImagery(cancellationToken);

                ranges.AddRange(cloudRanges);

                cancellationToken.ThrowIfCancellationRequested();
            }

            // The dictionary maps imagery Ids to their ranges. Each local record is looked up in
            // it by its own Id.
            var errors = RangeWithId.DetectOverlapsAndGaps(ranges, _tolerance);

            cancellationToken.ThrowIfCancellationRequested();

            var imageryResults = new List<ImageryDepthResult>();
            var isValid = true;

            // The loop walks the original options rather than ranges. Cloud ranges never get their
            // own results, and local records Map dropped for missing depths were never part of
            // detection.
            foreach (var localImage in _options.LocalImagery)
            {
                // Cancel if requested during the foreach loop
                cancellationToken.ThrowIfCancellationRequested();

                // Records with no entry are skipped, so ImageryResults can be shorter than
                // LocalImagery.
                if (errors.TryGetValue(localImage.Id, out var targetImagery))
                {
                    var imageryIssues = ImageryDepthValidationHelper.ConvertToDepthResult(targetImagery);

                    // Once any record has an issue, isValid stays false. A result is still added
                    // for every record found, including records with no issues.
                    if (isValid && imageryIssues.HasIssues)
                    {
                        isValid = false;
                    }

                    imageryResults.Add(imageryIssues);
                }
            }

            return new ImageryDoesNotOverlapValidatorResult
            {
                ImageryResults = imageryResults.ToArray(),
                IsValid = isValid
            };
        }

        private async Task<IEnumerable<RangeWithId>> GetRangesForCloudImagery(CancellationToken cancellationToken)
        {
            // Same cache query as the target validator. The mapped ranges carry the cloud tag so
            // issues against them get IsCloud.
            var cloudImagery = await _cacheProvider.Cache.SearchForImagery(new ImageryCacheQuery
            {
                WorkspaceName = _options.WorkspaceName,
                DatasetName = _options.DatasetName,
                CollectionName = _options.CollectionName,
                ImageryTypeName = _options.ImageryTypeName
            }, cancellationToken);

            return ImageryDepthValidationHelper.Map(cloudImagery);
        }

        private void LogEvent(string name)
        {
            var eventData = new Dictionary<string, string>()
            {
                {"Validator", nameof(ImageryDoesNotOverlapValidator)},
                {"Workspace", _options.WorkspaceName},
                {"Dataset", _options.DatasetName},
                {"Collection", _options.CollectionName},
                {"ImageryType", _options.ImageryTypeName},
                {"Tolerance", _tolerance.ToString()},
            };

            TelemetryLogger.Instance?.LogEvent(name, eventData);
        }
    }
}
