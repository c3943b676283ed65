/*
 * Checks that an imagery record has at least one image of every required image type. It loads all
 * images for the imagery Id from the store and turns each image's type id into its lookup text. It
 * collects the distinct texts and requires every name in RequiredImageTypes to be among them. A
 * failure is logged to telemetry when a logger instance exists, and is returned in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Models;
using Pribevel.Telemetry;

namespace Pribevel.Store.Validation
{
    public class ImageryHasRequiredImagesValidatorResult: IValidatorResult
    {
        public bool IsValid { get; set; }
        public bool HasError => Exception != null;
        public Exception Exception { get; set; }
    }

    public class ImageryHasRequiredImagesValidatorOptions
    {
        public Guid ImageryId { get; set; }
        
        /// <summary>
        /// Defaults to empty. All over an empty array is true, so with no required types any
        /// imagery passes, even one with no images.
        /// </summary>
        public string[] RequiredImageTypes { get; set; } = Array.Empty<string>();
    }
    
    public class ImageryHasRequiredImagesValidator : IValidator<ImageryHasRequiredImagesValidatorResult>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly ImageryHasRequiredImagesValidatorOptions _options;

        public ImageryHasRequiredImagesValidator(IStoreProvider storeProvider, ImageryHasRequiredImagesValidatorOptions options)
        {
            _storeProvider = storeProvider;
            _options = options;
        }

        public async Task<ImageryHasRequiredImagesValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                // get a list of the present imageTypes
                var imageTypes = new HashSet<string>();
                
                var  imageStore = _storeProvider.Store;

                var images = await imageStore
                    .GetAllImagesAsync(new ImageQueryModel
                    {
                        ImageryId = _options.ImageryId
                    });

                foreach (var image in images)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Types are compared by their lookup text, using the HashSet's default string
                    // comparer, so matching against RequiredImageTypes is exact and
                    // case-sensitive.
                    var imageType = _storeProvider.Store.Lookups.Get(image.ImageTypeId).Text;
					
                    imageTypes.Add(imageType);
                }

                // make sure the required are in the list
                var allRequiredAreInList = _options.RequiredImageTypes.All(x => imageTypes.Contains(x));

                return new ImageryHasRequiredImagesValidatorResult
                {
                    IsValid = allRequiredAreInList
                };
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e);
            
                return new ImageryHasRequiredImagesValidatorResult
                {
                    Exception = e
                };
            }
        }
    }
}
