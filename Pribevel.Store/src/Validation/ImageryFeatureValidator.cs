/*
 * Checks whether a set of local features includes a core crop image feature and a core crop row
 * feature, each only when the options require it. DoValidation scans the features once, notes
 * which of the two types appear and sets one flag per requirement. IsValid is true only when both
 * flags are. An exception, including cancellation during the scan, comes back in the result with
 * both flags false, so the result reports invalid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;

namespace Pribevel.Store.Validation
{
    public class ImageryFeaturesValidatorResult : IValidatorResult
    {
        public bool CoreBoundaryValid { get; set; }
        public bool CoreRowValid { get; set; }
        public bool IsValid => CoreBoundaryValid && CoreRowValid;
        public bool HasError => Exception != null;
        public Exception Exception { get; set; }
    }

    public class ImageryFeatureValidatorOptions
    {
        public System.Collections.Generic.IEnumerable<LocalFeatureModel> Features { get; set; }

        public bool RequireCoreBoundary { get; set; }

        public bool RequireCoreRow { get; set; }
    }

    /// <summary>
    /// A helper class that determines if the imagery features contains the required features.
    /// Currently only takes core_boundaries and core_row as required feature collections
    /// </summary>
    public class ImageryFeaturesValidator : IValidator<ImageryFeaturesValidatorResult>
    {
        private readonly ImageryFeatureValidatorOptions _options;

        public ImageryFeaturesValidator(ImageryFeatureValidatorOptions options)
        {
            // Options aren't null-checked. A null options object throws when DoValidation reads
            // it, and ValidateAsync turns that into an error result.
            _options = options;
        }

        public async Task<ImageryFeaturesValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await DoValidation(cancellationToken);
            }
            catch (Exception exception)
            {
                return new ImageryFeaturesValidatorResult
                {
                    Exception = exception
                };
            }
        }

        private Task<ImageryFeaturesValidatorResult> DoValidation(CancellationToken cancellationToken)
        {
            // Both flags start false, and a null Features list skips the scan. So no features fail
            // any requirement that is set, and pass when neither is required.
            var containsCoreBoundary = false;
            var containsCoreRow = false;

            // Determine if the list contains the required collections
            if (_options.Features != null)
            {
                foreach (var feature in _options.Features)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The || keeps a flag true once a matching feature has been seen. For example,
                    // features [CoreCropRow, CoreCropImage] leave both flags true after the second
                    // item.
                    containsCoreBoundary = containsCoreBoundary ||
                                           feature.FeatureTypeId == CoreTrayFeatureTypes.CoreCropImage;

                    containsCoreRow = containsCoreRow ||
                                      feature.FeatureTypeId == CoreTrayFeatureTypes.CoreCropRow;
                }
            }

            // A requirement that is switched off makes its flag true whatever features were found.
            return Task.FromResult(new ImageryFeaturesValidatorResult
            {
                CoreBoundaryValid = !_options.RequireCoreBoundary || containsCoreBoundary,
                CoreRowValid = !_options.RequireCoreRow || containsCoreRow
            });
        }

        private void LogEvent(string name)
        {
            var eventData = new System.Collections.Generic.Dictionary<string, string>()
            {
                {"Validator", nameof(ImageryFeaturesValidator)},
            };

            TelemetryLogger.Instance?.LogEvent(name, eventData);
        }
    }
}
