/*
 * Checks whether a target depth interval from the options conflicts with local imagery. When asked
 * to, and when the client is online and signed in, it also checks cloud imagery found through the
 * cache. The constructor checks the required names. DoValidation puts every range into one list,
 * adds the target as a new range, runs detection across the list and keeps only the target's
 * issues. Any exception raised during validation, cancellation included, is returned in the result
 * with IsValid left false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Measurement;
using Pribevel.Utils.Services;
using Ensure = Pribevel.Utils.Ensure;

namespace Pribevel.Store.Validation
{
    public class ImageryDoesNotOverlapTargetValidatorOptions
    {
        /// <summary>
        /// Used to determine if this validator should just use the Local Imagery when validating, or also check
        /// against the cloud imagery.
        /// </summary>
        public bool ValidateAgainstCloud { get; set; }

        public string ImageryTypeName { get; set; }

        public string WorkspaceName { get; set; }

        public string DatasetName { get; set; }

        public string CollectionName { get; set; }

        public double StartDepth { get; set; }
        public double EndDepth { get; set; }
        public LocalImageryModel[] LocalImagery { get; set; }


        /// <summary>
        /// Only the four names used in the cache query are checked. A null LocalImagery isn't
        /// caught here; it fails later inside Map, during ValidateAsync.
        /// </summary>
        public void ThrowOnMissingProperties()
        {
            Ensure.String.IsNotNullOrWhiteSpace(WorkspaceName, nameof(WorkspaceName));
            Ensure.String.IsNotNullOrWhiteSpace(DatasetName, nameof(DatasetName));
            Ensure.String.IsNotNullOrWhiteSpace(CollectionName, nameof(CollectionName));
            Ensure.String.IsNotNullOrWhiteSpace(ImageryTypeName, nameof(ImageryTypeName));
        }
    }

    public class ImageryDoesNotOverlapTargetValidatorResult : IValidatorResult
    {
        public ImageryDepthResult TargetImageryResult { get; set; }

        public bool IsValid { get; set; }

        public bool HasError => Exception != null;

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// A helper class that takes a target imagery and a collection of imagery and determines whether
    /// the target interval overlaps or contains any of the other collection's intervals.
    ///
    /// Will return an error that gives a TargetImageryResult, which tells where precisely the
    /// target interval overlaps the other collection's intervals.
    /// </summary>
    public class ImageryDoesNotOverlapTargetValidator : IValidator<ImageryDoesNotOverlapTargetValidatorResult>
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly ImageryDoesNotOverlapTargetValidatorOptions _options;

        /// <summary>
        /// Passed to RangeWithId.DetectOverlapsAndGaps and included as text in LogEvent's data.
        /// </summary>
        private readonly Tolerance _tolerance = new Tolerance(0.001m);

        public ImageryDoesNotOverlapTargetValidator(
            IPribevelClientProvider clientProvider,
            ICacheProvider cacheProvider,
            ImageryDoesNotOverlapTargetValidatorOptions options)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            // Because this check runs in the constructor, outside ValidateAsync's try/catch,
            // missing names throw straight to whoever creates the validator.
            _options.ThrowOnMissingProperties();
        }


        public async Task<ImageryDoesNotOverlapTargetValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Awaiting inside the try is what lets exceptions from the async DoValidation be
                // caught and returned as a result.
                return await DoValidation(cancellationToken);
            }
            catch (Exception exception)
            {
                return new ImageryDoesNotOverlapTargetValidatorResult
                {
                    Exception = exception
                };
            }
        }

        private async Task<ImageryDoesNotOverlapTargetValidatorResult> DoValidation(CancellationToken cancellationToken)
        {
            var ranges = ImageryDepthValidationHelper.Map(_options.LocalImagery);

            // Cloud ranges are added only when the option is set and IsOnlineAndSignedIn returns
            // true. Otherwise only local imagery is compared.
            if (_options.ValidateAgainstCloud && await _clientProvider.IsOnlineAndSignedIn(false))
            {
                var cloudRanges = await GetRangesForCloudImagery(cancellationToken);

                ranges.AddRange(cloudRanges);
            }

            // A new Guid keeps the target's Id distinct from the Ids of the imagery it is compared
            // with.
            var currentImagery = new RangeWithId
            {
                Id = Guid.NewGuid(),
                Start = _options.StartDepth,
                End = _options.EndDepth
            };

            ranges.Add(currentImagery);

            // The returned dictionary is ignored. ConvertToIssues below reads the issues recorded
            // on currentImagery itself, so detection must run before it.
            RangeWithId.DetectOverlapsAndGaps(ranges, _tolerance);

            var result = new ImageryDepthResult(currentImagery.Id,
                ImageryDepthValidationHelper.ConvertToIssues(currentImagery));

            // An issue of any RangeIssueType on the target makes it invalid.
            var isValid = !result.HasIssues;

            return new ImageryDoesNotOverlapTargetValidatorResult
            {
                TargetImageryResult = result,
                IsValid = isValid
            };
        }

        private async Task<IEnumerable<RangeWithId>> GetRangesForCloudImagery(CancellationToken cancellationToken)
        {
            // Cloud imagery is filtered by workspace, dataset, collection and imagery type. Map
            // then gives each range the cloud tag.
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
                {"Validator", nameof(ImageryDoesNotOverlapTargetValidator)},
                {"Workspace", _options.WorkspaceName},
                {"Dataset", _options.DatasetName},
                {"Collection", _options.CollectionName},
                {"ImageryType", _options.ImageryTypeName},
                {"StartDepth", _options.StartDepth.ToString()},
                {"EndDepth", _options.EndDepth.ToString()},
                {"Tolerance", _tolerance.ToString()},
            };

            TelemetryLogger.Instance?.LogEvent(name, eventData);
        }
    }
}
