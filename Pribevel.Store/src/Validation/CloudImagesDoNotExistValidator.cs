/*
 * Works out which requested image types would collide with images already in the cloud for one
 * imagery entry. The entry is found through the cache provider's imagery search by workspace,
 * dataset, collection, imagery type and optional depth range. ValidateAsync requires an online,
 * signed-in client. DoValidation then needs a user context, whose image type definitions map the
 * requested names to ids that are compared with the ids of the cloud images. The result splits the
 * requested names into conflicting and still-valid ones. Any exception, including the offline and
 * missing-context cases, is caught and returned with IsValid false.
 */
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation
{
    public class CloudImagesDoNotExistValidatorOptions
    {
        public string[] ImageTypes { get; set; }
        public string ImageryTypeName { get; set; }
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }
        /// <summary>
        /// StartDepth and EndDepth go unchanged into the imagery query and, when set, into the
        /// telemetry properties.
        /// </summary>
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }

        /// <summary>
        /// Besides the four names, ImageTypes must hold at least one entry; with a null ImageTypes,
        /// LINQ Count() throws ArgumentNullException instead of the ArgumentException below.
        /// </summary>
        public void ThrowOnMissingProperties()
        {
            Ensure.String.IsNotNullOrWhiteSpace(WorkspaceName, nameof(WorkspaceName));
            Ensure.String.IsNotNullOrWhiteSpace(DatasetName, nameof(DatasetName));
            Ensure.String.IsNotNullOrWhiteSpace(CollectionName, nameof(CollectionName));
            Ensure.String.IsNotNullOrWhiteSpace(ImageryTypeName, nameof(ImageryTypeName));

            if (ImageTypes.Count() == 0)
            {
                throw new ArgumentException("No image types provided");
            }
        }
    }

    public class CloudImagesDoNotExistValidatorResult : IValidatorResult
    {
        /// <summary>
        /// A list of all image types in cloud that conflict
        /// </summary>
        public string[] ExistingCloudImageTypes { get; set; } = Array.Empty<string>();

        /// <summary>
        /// A list of image types that do not currently exist in cloud
        /// </summary>
        public string[] ValidImageTypes { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Only the no-conflict path in DoValidation sets this true; a result with conflicts leaves
        /// it false without setting Exception.
        /// </summary>
        public bool IsValid { get; set; }
        public bool HasError => Exception != null;
        public Exception Exception { get; set; }
    }

    public class CloudImagesDoNotExistValidator : IValidator<CloudImagesDoNotExistValidatorResult>
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;
        private readonly CloudImagesDoNotExistValidatorOptions _options;

        public CloudImagesDoNotExistValidator(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IUserContextProvider userContextProvider, CloudImagesDoNotExistValidatorOptions options)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _options.ThrowOnMissingProperties();
        }

        public async Task<CloudImagesDoNotExistValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (!await _clientProvider.IsOnlineAndSignedIn(false))
                {
                    throw new PribevelOfflineException();
                }

                return await DoValidation(cancellationToken);
            }
            catch (Exception e)
            {
                // This failure result carries no names, and its ValidImageTypes and
                // ExistingCloudImageTypes keep their empty-array defaults.
                return new CloudImagesDoNotExistValidatorResult()
                {
                    Exception = e
                };
            }
        }

        private async Task<CloudImagesDoNotExistValidatorResult> DoValidation(CancellationToken cancellationToken)
        {
            var context = await _userContextProvider.GetUserContext();

            // A missing user context becomes NoUserContextException, which ValidateAsync catches
            // into the result.
            if (context == null)
            {
                throw new NoUserContextException();
            }

            var existingCloudImageryResults = await _cacheProvider.Cache.SearchForImagery(new ImageryCacheQuery()
            {
                WorkspaceName = _options.WorkspaceName,
                DatasetName = _options.DatasetName,
                CollectionName = _options.CollectionName,
                ImageryTypeName = _options.ImageryTypeName,
                StartDepth = _options.StartDepth,
                EndDepth = _options.EndDepth
            },
                cancellationToken);

            // Conflicts are only looked for when the search returns exactly one imagery entry;
            // zero matches, or more than one, fall through to the all-valid result below.
            if (existingCloudImageryResults.Count() == 1)
            {
                var conflictingImageTypesNames = GetImageTypesThatConflictWithCloud(context,
                                                              _options.WorkspaceName,
                                                              _options.DatasetName,
                                                              _options.ImageryTypeName,
                                                              _options.ImageTypes,
                                                              existingCloudImageryResults.First());

                // Example: requested types A, B and C, where the cloud imagery already has images
                // with B's id, give ExistingCloudImageTypes [B] and ValidImageTypes [A, C]; an
                // empty conflict list falls through as valid.
                if (conflictingImageTypesNames.Length > 0)
                {
                    var validLocalImageTypeNames = _options.ImageTypes
                                                      .Where(x => conflictingImageTypesNames.Contains(x) == false)
                                                      .ToArray();

                    return new CloudImagesDoNotExistValidatorResult()
                    {
                        ValidImageTypes = validLocalImageTypeNames,
                        ExistingCloudImageTypes = conflictingImageTypesNames
                    };
                }
            }

            // ValidImageTypes is the options' own ImageTypes array reference, so changing one
            // changes the other.
            return new CloudImagesDoNotExistValidatorResult()
            {
                ValidImageTypes = _options.ImageTypes,
                IsValid = true
            };
        }

        /// <summary>
        /// Resolves the requested names to (id, name) pairs for the given workspace, dataset and
        /// imagery type through UserContextQueryHelper, then keeps each name whose id appears among
        /// the image type ids of the cloud imagery's images. A name can only conflict if the helper
        /// returns an id for it.
        /// </summary>
        private static string[] GetImageTypesThatConflictWithCloud(UserContext context,
                                                                   string workspace,
                                                                   string dataset,
                                                                   string imageryType,
                                                                   string[] imageTypes,
                                                                   Shared.IO.Classes.Imagery cloudImagery)
        {
            var conflictingImageTypeNames = new List<string>();

            var localImageTypeIdAndNames = new UserContextQueryHelper(context).GetImageTypes(workspace,
                                                                                             dataset,
                                                                                             imageryType,
                                                                                             imageTypes);

            //Can't just use HashSet Contains because we want to know explicitly
            //which names are causing the conflicts
            var conflictingImageTypeIDs = new HashSet<Guid>(cloudImagery.Images.Select(x => x.ImageTypeId).Distinct());
            foreach ((var imageTypeId, var imageTypeName) in localImageTypeIdAndNames)
            {
                if (conflictingImageTypeIDs.Contains(imageTypeId))
                {
                    conflictingImageTypeNames.Add(imageTypeName);
                }
            }

            // Distinct drops repeats when several resolved pairs carry the same name.
            return conflictingImageTypeNames.Distinct().ToArray();
        }

        private void LogEvent(string name)
        {
            var properties = new Dictionary<string, string>()
            {
                { "Validator", nameof(CloudImagesDoNotExistValidator) },
                { "Workspace", _options.WorkspaceName },
                { "Dataset", _options.DatasetName },
                { "Collection", _options.CollectionName },
                { "ImageryType", _options.ImageryTypeName },
            };

            // Depth keys are added only when a bound is set, so events for queries without depth
            // bounds carry neither key.
            if (_options.StartDepth.HasValue)
            {
                properties.Add("StartDepth", _options.StartDepth.Value.ToString());
            }

            if (_options.EndDepth.HasValue)
            {
                properties.Add("EndDepth", _options.EndDepth.Value.ToString());
            }

            TelemetryLogger.Instance?.LogEvent(name, properties);
        }
    }
}
