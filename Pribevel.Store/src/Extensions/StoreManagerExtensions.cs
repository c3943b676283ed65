using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store.Extensions
{
    /// <summary>
    /// Extension helpers over IStoreManager for building lookups, estimating depths and resolving
    /// targets.
    /// </summary>
    public static class StoreManagerExtensions
    {
        /// <summary>
        /// Gets all lookups (connects the 'id' to 'name').
        /// Typically used by the sync manager.
        /// </summary>
        public static async Task GetAllLookups(this IStoreManager store, NamedLookup lookup)
        {
            // Times the whole walk so the duration can be reported to telemetry.
            var sw = new Stopwatch();
            sw.Start();

            var workspaces = await store.GetLocalWorkspacesAsync();
            // Ids from every level are put into one lookup, so Set is called once for each
            // workspace, dataset, collection, imagery type, image type and survey station.
            foreach (var workspace in workspaces)
            {
                lookup.Set(workspace.Id, workspace.Name);

                var localDatasets = await store.GetLocalDatasetsAsync(workspace.Id);
                foreach (var localDataset in localDatasets)
                {
                    lookup.Set(localDataset.Id, localDataset.Name);
                    
                    var localCollections = await store.GetLocalCollectionsAsync(localDataset.Id);
                    foreach (var localCollection in localCollections)
                    {
                        lookup.Set(localCollection.Id, localCollection.Name);
                    }

                    // Image types are fetched per imagery type, so the walk costs one store call
                    // per imagery type on top of one per dataset.
                    var localImageryTypes = await store.GetLocalImageryTypesAsync(localDataset.Id);
                    foreach (var localImageryType in localImageryTypes)
                    {
                        lookup.Set(localImageryType.Id, localImageryType.Name);

                        var localImageTypes = await store.GetLocalImageTypesAsync(localImageryType.Id);
                        foreach (var localImageType in localImageTypes)
                        {
                            lookup.Set(localImageType.Id, localImageType.Name);
                        }
                    }
                }

                var localSurveyStations = await store.GetLocalSurveyStationsAsync(workspace.Id);
                foreach (var localSurveyStation in localSurveyStations)
                {
                    lookup.Set(localSurveyStation.Id, localSurveyStation.Name);
                }
            }

            sw.Stop();

            var data = new Dictionary<string, string>()
            {
                { "ExecutionTime", sw.ElapsedMilliseconds.ToString() }
            };

            // Log to telemetry service
            TelemetryLogger.Instance?.LogEvent("StoreManager.GetAllLookups", data);
        }

        /// <summary>
        /// Estimates the next depth range and imagery name for targ and writes them into it.
        /// Returns true only when targ was changed.
        /// </summary>
        public static async Task<bool> AdjustTargetToNextDepth(this IStoreManager storeManager,
            ImageryTarget targ,
            double? defaultInterval,
            ImageryTarget prevTarg = null,
            bool incrementStartAndEndDepths = true,
            bool incrementUp = true,
            bool matchImageryTypeIntervalOverDefault = false)
        {

            // Get collection settings
            if (targ != null)
            {
                var immgeryType = await storeManager.GetLocalImageryTypeByIdAsync(targ.ImageryTypeTargetId);
                var collection = await storeManager.GetLocalCollectionByIdAsync(targ.CollectionTargetId);
                var maxDepthRule = collection?.AttributeValues.GetDoubleAttribute(CollectionAttributeTypes.CollectionSettingsDefinition, CollectionAttributeTypes.MaxDepthType);

                double? nextDepthStart = null;
                double? nextDepthEnd = null;
                string nextDepthImageryName = null;

                // Works out the step size. First choice, when matchImageryTypeIntervalOverDefault
                // is set: the widest span among images of other image types in the same path whose
                // start (stepping up) or end (stepping down) equals the given depth. Next comes
                // defaultInterval, then the span between start and end. Otherwise it returns null.
                async Task<double?> getDelta(double? start, double? end)
                {
                    double? delta = null;
                    // The lookup runs only when workspace, dataset and imagery type ids are all
                    // set; an empty collection id is still passed through to the query.
                    if (matchImageryTypeIntervalOverDefault && !targ.WorkspaceTargetId.IsEmpty() && !targ.DatasetTargetId.IsEmpty() && !targ.ImageryTypeTargetId.IsEmpty())
                    {
                        var existingImagesInPath = (await storeManager.GetAllImagesAsync(new ImageQueryModel()
                        {
                            WorkspaceId = targ.WorkspaceTargetId,
                            DatasetId = targ.DatasetTargetId,
                            CollectionId = targ.CollectionTargetId,
                            ImageryTypeIds = new Guid[] { targ.ImageryTypeTargetId },
                            ImageTypeIds = null // Any image type
                        }))
                        .Where(x => x.ImageTypeId != targ.ImageTypeTargetId
                            && x.Imagery.StartDepth != null 
                            && x.Imagery.EndDepth != null 
                            && (incrementUp ? x.Imagery.StartDepth == start : x.Imagery.EndDepth == end));
                        if (existingImagesInPath.Any())
                        {
                            // Taking the largest span means mixed image types at the same depth
                            // step by the widest one. For example, spans 2 and 3 give a delta of
                            // 3.
                            delta = existingImagesInPath.Max(x => Math.Abs(x.Imagery.EndDepth.Value - x.Imagery.StartDepth.Value));
                        }
                    }

                    // Did not detect difference (no existing other ImageType) use the interval of the previous two start/end of the working path
                    if (delta is null)
                    {
                        // If an interval was not set for this image set then use the existing delta
                        if (defaultInterval is double d)
                        {
                            delta = d;
                        }
                        // If the last and current start and end depth are available - determine the interval between these two
                        else if (start != null && end != null)
                        {
                            delta = Math.Abs(end.Value - start.Value);
                        }
                        else
                        {
                            delta = null; // Make sure sync snap is used
                        }
                    }

                    return delta;
                }

                // Get the imagery with the greatest depth
                if (!targ.CollectionTargetId.IsEmpty())
                {
                    // If the intervals have changed then assume we are taking a distance based set of photos
                    if ((immgeryType?.GeometryType ?? LocalImageryTypeModel.GeometryTypes.none) == LocalImageryTypeModel.GeometryTypes.trace)
                    {
                        if (incrementUp)
                        {
                            // Get the greatest depth of imagery in this path
                            var greatestDepthImage = await GetImageWithLargestDepth(storeManager, targ);

                            // When no image exists, the start is passed as 0 and the end as null,
                            // so without a default interval getDelta returns null.
                            var delta = await getDelta(greatestDepthImage?.Imagery?.StartDepth ?? 0, greatestDepthImage?.Imagery?.EndDepth);

                            // The greatest depth exists, so the next depth just needs to be calculated
                            if (greatestDepthImage != null)
                            {
                                // Stepping up from the deepest image: with depths 4 and 6 and
                                // delta 2, the next range is 6 to 8. A null delta leaves the end
                                // null.
                                nextDepthStart = Math.Max(greatestDepthImage.Imagery.StartDepth.Value, greatestDepthImage.Imagery.EndDepth.Value);
                                nextDepthEnd = nextDepthStart + delta;
                                nextDepthImageryName = greatestDepthImage.Imagery.ImageryName;
                            }
                            // Start the depth at 0
                            else
                            {
                                // With no earlier image in this path, the range always starts at
                                // 0. The end then comes from the span of the previous target's
                                // deepest image, or else the delta.
                                nextDepthStart = 0;

                                // Use the end depth of the previous - or - use the last set interval
                                if (prevTarg != null)
                                {
                                    var prevDepthImage = await GetImageWithLargestDepth(storeManager, prevTarg);

                                    if (prevDepthImage?.Imagery?.StartDepth != null && prevDepthImage?.Imagery?.EndDepth != null)
                                    {
                                        // This uses the span of the previous image, not its end
                                        // depth. For example, with depths 3 and 5 the new range is
                                        // 0 to 2.
                                        nextDepthEnd = Math.Abs((prevDepthImage.Imagery.EndDepth.Value) - prevDepthImage.Imagery.StartDepth.Value);
                                    }
                                    else
                                    {
                                        nextDepthEnd = delta;
                                    }
                                }
                                else
                                {
                                    nextDepthEnd = delta;
                                }
                            }
                        }
                        else
                        {
                            // Note: This is really only useful for situations like underground where drones are facing up and need to step down the imagery based on distance


                            // Get the smallest depth of imagery in this path
                            var smallestDepthImage = await GetImageWithSmallestDepth(storeManager, targ);

                            // When no image exists, the end is passed as 0 and the start as null,
                            // so without a default interval getDelta returns null.
                            var delta = await getDelta(smallestDepthImage?.Imagery?.StartDepth, smallestDepthImage?.Imagery?.EndDepth ?? 0);

                            // The smallest depth exists, so the next depth just needs to be calculated
                            if (smallestDepthImage != null)
                            {
                                nextDepthEnd = Math.Min(smallestDepthImage.Imagery.StartDepth.Value, smallestDepthImage.Imagery.EndDepth.Value);
                                // Stepping down from the shallowest image: with depths 4 and 6 and
                                // delta 2, the end is 4 and the start is 2. If delta is null, the
                                // start becomes null.
                                nextDepthStart = nextDepthEnd - delta;
                                nextDepthImageryName = smallestDepthImage.Imagery.ImageryName;
                            }
                            // Start the depth at 0 and work down
                            else
                            {
                                // Note: TraceType could be starting from a previous path - which would be 0 anyways
                                nextDepthStart = 0;

                                // Use the end depth of the previous - or - use the last set interval
                                if (prevTarg != null)
                                {
                                    var prevDepthImage = await GetImageWithSmallestDepth(storeManager, prevTarg);

                                    if (prevDepthImage?.Imagery?.StartDepth != null && prevDepthImage?.Imagery?.EndDepth != null)
                                    {
                                        nextDepthEnd = Math.Abs((prevDepthImage.Imagery.EndDepth.Value) - prevDepthImage.Imagery.StartDepth.Value);
                                    }
                                    else
                                    {
                                        nextDepthEnd = delta;
                                    }
                                }
                                else
                                {
                                    nextDepthEnd = delta;
                                }
                            }
                        }
                    }
                    // Just look at imagery names on same location path / imagery type - incremental steps only
                    else
                    {
                        // Guessed depths will match the first imagery name - seemed the most logical on review
                        // One drawback can be that larger sequences will have playback with an incorrect final image name until it syncs.  Hopefully it just gets overwritten with the correct name.
                        if (!targ.WorkspaceTargetId.IsEmpty() && !targ.DatasetTargetId.IsEmpty() && !targ.ImageryTypeTargetId.IsEmpty())
                        {
                            var existingImagesInPath = (await storeManager.GetAllImagesAsync(new ImageQueryModel()
                            {
                                WorkspaceId = targ.WorkspaceTargetId,
                                DatasetId = targ.DatasetTargetId,
                                CollectionId = targ.CollectionTargetId,
                                ImageryTypeIds = new Guid[] { targ.ImageryTypeTargetId },
                                ImageTypeIds = targ.ImageTypeTargetId.IsEmpty() ? null : new Guid[] { targ.ImageTypeTargetId }
                            }));
                            // The newest capture supplies the base name, which is then
                            // auto-incremented below. If no images match, the name stays null.
                            nextDepthImageryName = existingImagesInPath.OrderByDescending(x => x.CaptureTimestampUtc).Select(i => i.Imagery.ImageryName).FirstOrDefault();
                        }
                    }
                }

                // Depths are capped at the collection's max depth rule only when stepping up. When
                // stepping down they are floored at 0 instead, and the rule is ignored. For
                // example, with rule 10, start 9.5 and delta 1 gives a range of 9.5 to 10.
                if (incrementUp && maxDepthRule.HasValue)
                {
                    if (nextDepthStart.HasValue)
                    {
                        nextDepthStart = Math.Min(nextDepthStart.Value, maxDepthRule.Value);
                    }

                    if (nextDepthEnd.HasValue)
                    {
                        nextDepthEnd = Math.Min(nextDepthEnd.Value, maxDepthRule.Value);
                    }
                }
                else if (!incrementUp)
                {
                    if (nextDepthStart.HasValue)
                    {
                        nextDepthStart = Math.Max(nextDepthStart.Value, 0);
                    }

                    if (nextDepthEnd.HasValue)
                    {
                        nextDepthEnd = Math.Max(nextDepthEnd.Value, 0);
                    }
                }

                // Blank names are left as they are, so only a real earlier name gets incremented.
                if (!string.IsNullOrWhiteSpace(nextDepthImageryName))
                {
                    nextDepthImageryName = nextDepthImageryName.AutoIncrementImageName();
                }

                // Has the depth changed at all? (If we can't detect a good estimation on the target - fallback to a sync snap)
                if (targ.StartDepth != nextDepthStart || targ.EndDepth != nextDepthEnd || targ.ImageryName != nextDepthImageryName)
                {
                    targ.StartDepth = nextDepthStart;

                    // When incrementStartAndEndDepths is false only the start is written and the
                    // end is always cleared, even if an end depth was estimated.
                    targ.EndDepth = incrementStartAndEndDepths ? nextDepthEnd : (double?)null; // Only add distance to the start unless specified.  ... helps with analysis. // Backdooring with drones / going backwards we need to sync because the start will always be the end of previous analysis

                    // Now clear sync snap if depths were detected
                    targ.X = null;
                    targ.Y = null;
                    targ.Z = null;

                    // The estimated name is always written. For example, current "A" and estimate
                    // "A" keeps "A", while current "A" and estimate "B" gives "B".
                    targ.ImageryName = nextDepthImageryName;

                    return true;
                }
                // Nothing actually changed
                else
                {
                    return false;
                }
            }

            // A null target never changes anything and reports false.
            return false;
        }

        /// <summary>
        /// Same as the overload above, with every option read from settings.
        /// </summary>
        public static async Task<bool> AdjustTargetToNextDepth(this IStoreManager storeManager, AdjustTargetDepthSettings settings)
        {
            return await storeManager.AdjustTargetToNextDepth(settings.Target, settings.DefaultInterval, settings.PrevTarget, settings.IncrementStartAndEndDepths, settings.IncrementUp, settings.MatchImageryTypeIntervalOverDefault);
        }

        /// <summary>
        /// Get the largest depth defined for this path and location
        /// </summary>
        public static async Task<LocalImageModel> GetImageWithLargestDepth(this IStoreManager storeManager, ImageryTarget targ)
        {
            // The query filters only by collection; workspace, dataset, imagery type and image
            // type are matched in memory below.
            var allImagesInPath = await storeManager.GetLocalImagesByTargetAsync(new ImageryTarget()
            {
                CollectionTargetId = targ.CollectionTargetId
                // We don't care about workspace, dataset, or immagery type - just the path (for now)
            });


            // Greatest depth in this path
            double? greatest = null;
            LocalImageModel greatestImage = null;
            foreach (var i in allImagesInPath)
            {
                // Images missing either depth are skipped, so every image returned has both depths
                // set.
                if (ImageHasSameImageryAsTarget(i, targ) && i.Imagery.StartDepth.HasValue && i.Imagery.EndDepth.HasValue)
                {
                    var max = Math.Max(i.Imagery.StartDepth.Value, i.Imagery.EndDepth.Value);
                    // A strict greater-than keeps the first image found when depths are tied.
                    if (!greatest.HasValue || max > greatest)
                    {
                        greatest = max;
                        greatestImage = i;
                    }
                }
            }

            return greatestImage;
        }


        /// <summary>
        /// Get the smallest depth defined for this path and location
        /// </summary>
        public static async Task<LocalImageModel> GetImageWithSmallestDepth(this IStoreManager storeManager, ImageryTarget targ)
        {
            var allImagesInPath = (await storeManager.GetLocalImagesByTargetAsync(new ImageryTarget()
            {
                CollectionTargetId = targ.CollectionTargetId
                // We don't care about workspace, dataset, or immagery type - just the path (for now)
            }))
            .Where(i =>
            {
                return ImageHasSameImageryAsTarget(i, targ) && i.Imagery.StartDepth.HasValue && i.Imagery.EndDepth.HasValue;
            });

            // OrderBy is a stable sort, so on ties the first matching image is kept. Returns null
            // when nothing matches.
            return allImagesInPath
            .OrderBy(i => Math.Min(i.Imagery.StartDepth.Value, i.Imagery.EndDepth.Value))
            .FirstOrDefault();
        }

        /// <summary>
        /// Verify the image has the same imagery type as the target
        /// </summary>
        private static bool ImageHasSameImageryAsTarget(LocalImageModel image, ImageryTarget targ)
        {
            // Undecided if we need the ImageType to be the same here - too strict but may prevent unintentional corruption
            return image.Imagery.WorkspaceId == targ.WorkspaceTargetId
                && image.Imagery.DatasetId == targ.DatasetTargetId
                && image.Imagery.ImageryTypeId == targ.ImageryTypeTargetId
                && image.ImageTypeId == targ.ImageTypeTargetId;
        }

        /// <summary>
        /// Converts the named imagery target to a target with guids.
        /// </summary>
        public async static Task<ImageryTarget> ConvertToImageryTarget(this IStoreManager storeManager, INamedImageryTarget namedImageryTarget,
            bool createCollectionIfMissing = false)
        {
            Guid workspaceTargetId = Guid.Empty;
            Guid datasetTargetId = Guid.Empty;
            Guid imageryTypeTargetId = Guid.Empty;
            Guid imageTypeTargetId = Guid.Empty;
            Guid collectionTargetId = Guid.Empty;

            // Workspace
            workspaceTargetId = (await storeManager.GetLocalWorkspacesAsync())
                .Where(x => string.Equals(x.Name, namedImageryTarget.WorkspaceTargetName, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Id)
                .FirstOrDefault();

            if (workspaceTargetId != Guid.Empty)
            {
                // Dataset
                datasetTargetId = (await storeManager.GetLocalDatasetsAsync(workspaceTargetId))
                    .Where(x => string.Equals(x.Name, namedImageryTarget.DatasetTargetName, StringComparison.InvariantCultureIgnoreCase))
                    .Select(x => x.Id)
                    .FirstOrDefault();

                if (datasetTargetId != Guid.Empty)
                {
                    // Collection
                    var existingCollection = await storeManager.GetLocalCollectionByNameAsync(datasetTargetId, namedImageryTarget.CollectionTargetName);
                    // A collection is created only when the flag is set and the lookup returned
                    // null or an empty id.
                    if (createCollectionIfMissing && existingCollection?.Id.IsEmpty() != false)
                    {
                        existingCollection = await storeManager.GetOrCreateLocalCollectionAsync(datasetTargetId, namedImageryTarget.CollectionTargetName);
                    }
                    collectionTargetId = existingCollection?.Id ?? Guid.Empty;

                    // Imagery Type
                    var imageTypes = await storeManager.GetLocalImageryTypesAsync(datasetTargetId);
                    imageryTypeTargetId = imageTypes
                        .Where(x => string.Equals(x.Name, namedImageryTarget.ImageryTypeTargetName, StringComparison.InvariantCultureIgnoreCase))
                        .Select(x => x.Id)
                        .FirstOrDefault();

                    if (imageryTypeTargetId != Guid.Empty)
                    {
                        // Image Type
                        imageTypeTargetId = (await storeManager.GetLocalImageTypesAsync(imageryTypeTargetId))
                            .Where(x => string.Equals(x.Name, namedImageryTarget.ImageTypeTargetName, StringComparison.InvariantCultureIgnoreCase))
                            .Select(x => x.Id)
                            .FirstOrDefault();
                    }
                }
            }

            // Depths, position and name are copied from the named target as they are; only the ids
            // are resolved.
            return new ImageryTarget()
            {
                WorkspaceTargetId = workspaceTargetId,
                DatasetTargetId = datasetTargetId,
                ImageryTypeTargetId = imageryTypeTargetId,
                ImageTypeTargetId = imageTypeTargetId,
                CollectionTargetId = collectionTargetId,
                ImageryName = namedImageryTarget.ImageryName,
                StartDepth = namedImageryTarget.StartDepth,
                EndDepth = namedImageryTarget.EndDepth,
                X = namedImageryTarget.X,
                Y = namedImageryTarget.Y,
                Z = namedImageryTarget.Z
            };
        }

    }
}
