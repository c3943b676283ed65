/*
 * Checks whether an image file on disk meets the minimum file size and resolution cut-offs given
 * in the constructor's options. ValidateAsync does all its work synchronously and wraps the
 * outcome in a completed task. A missing file, or any other exception, comes back in the result's
 * Exception rather than being thrown. If the metadata can't be read, the image is reported valid
 * with no dimensions.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Utils;
using Pribevel.Utils.Exceptions;

namespace Pribevel.Store.Validation
{
    public class ImageResolutionValidator : IValidator<ImageResolutionValidatorResult>
    {
        private readonly ImageResolutionValidatorOptions _options;

        public ImageResolutionValidator(ImageResolutionValidatorOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public Task<ImageResolutionValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (!File.Exists(_options.FileName))
                {
                    throw new PribevelImageNotFoundException();
                }

                // I'll returns true if we couldn't get the metadata - if we didn't fail that step, there is likely a valid image.
                var md = new ImageDescription(null, null, null, _options.FileName, 0);

                if (!md.ReadMetadata())
                {
                    return Task.FromResult(new ImageResolutionValidatorResult {IsValid = true});
                }

                // Failing any one cut-off makes the image too low. For example, with LowResCutOff
                // 1000, a 1200 by 800 image fails on height even if its size passes. The
                // comparisons are strict, so a value equal to a cut-off passes.
                var isTooLow = md.FileSize < _options.LowSizeCutOff ||
                               md.ImageDimensions.Width < _options.LowResCutOff ||
                               md.ImageDimensions.Height < _options.LowResCutOff;

                return Task.FromResult(new ImageResolutionValidatorResult
                {
                    IsValid = !isTooLow,
                    ActualHeight = md.ImageDimensions.Height,
                    ActualWidth = md.ImageDimensions.Width
                });
            }
            catch (Exception ex)
            {
                return Task.FromResult(new ImageResolutionValidatorResult
                {
                    Exception = ex
                });
            }
        }
    }
}
