using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Store.Models;
using Pribevel.Store.Models.Filters;
using Pribevel.Telemetry;

namespace Pribevel.Store.Services
{
    /// <summary>
    /// Builds one flat set of allowed ids across workspaces, datasets, collections, imagery types
    /// and image types. Each item is then checked by its own id or by its parents' ids.
    /// </summary>
    public class StoreFilterService : IStoreFilterService
    {
        private readonly IStoreProvider _storeProvider;

        #region Private APIs

        /// <summary>
        /// Every item is shown only when no rule is set; rules that match nothing show nothing.
        /// </summary>
        private bool DisplayAll => !_options.Filters.Any();

        private HashSet<Guid> _allowedIds = new HashSet<Guid>();
        private StoreFilterOptions _options = StoreFilterOptions.Empty();

        #endregion

        #region Constructor

        public StoreFilterService(IStoreProvider storeProvider)
        {
            _storeProvider = storeProvider;
        }

        #endregion

        #region Public APIs

        public async Task SetFilter(StoreFilterOptions options)
        {
            // Null options are treated as having no rules, which yields an empty set and so shows
            // everything.
            _options = options ?? StoreFilterOptions.Empty();
            await Refresh();
        }

        public async Task Refresh()
        {
            try
            {
                // The set is replaced in a single assignment after it is fully built, so readers
                // never see a partly built set.
                _allowedIds = await ProcessWorkspaces(_options);
            }
            catch (Exception ex)
            {
                // The exception is swallowed and _allowedIds keeps its previous value, so a failed
                // refresh leaves the last successful filter in effect. One cause is two stored
                // items whose names differ only by case, since ToDictionary then throws on the
                // duplicate key.
                TelemetryLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Rules naming an unknown workspace are skipped without error. A workspace matched by
        /// several rules merges the results of each rule into the same set.
        /// </summary>
        private async Task<HashSet<Guid>> ProcessWorkspaces(StoreFilterOptions options)
        { 
            // create a new hashmap for the allowed set of ids.
            var ids = new HashSet<Guid>();

            // get the list of workspaces as a dictionary for matching.
            var workspaces = (await _storeProvider.Store.GetLocalWorkspacesAsync())
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // for each filter rule, process the datasets in the workspace.
            foreach (var filter in options.Filters)
            { 
                // if the workspace exists...
                if (workspaces.TryGetValue(filter.Workspace, out var workspace))
                {
                    // add the workspace id to the set of matches...
                    ids.Add(workspace.Id);

                    // then process dataset filters for subfields.
                    await ProcessDatasets(workspace.Id, filter, ids);
                }
            }

            // return the set.
            return ids;
        }

        private async Task ProcessDatasets(Guid workspaceId, WorkspaceFilter filter, 
            HashSet<Guid> ids)
        {
            // get the list of datasets as a dictionary for matching.
            var datasets = (await _storeProvider.Store.GetLocalDatasetsAsync(workspaceId))
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // if the workspace contains a filter set.
            if (filter.DatasetFilters.Any())
            { 
                // for each dataset in the filter set.
                foreach (var datasetFilter in filter.DatasetFilters)
                { 
                    // if the dataset exists...
                    if (datasets.TryGetValue(datasetFilter.Dataset, out var dataset))
                    { 
                        // then add the dataset.
                        ids.Add(dataset.Id);

                        // then process collection and imagery type filters for
                        // subfields.
                        await ProcessCollections(dataset.Id, datasetFilter, ids);
                        // Collections and imagery types are matched independently. The set holds
                        // ids from every level, so a match at one level says nothing about the
                        // others.
                        await ProcessImageryTypes(dataset.Id, datasetFilter, ids);
                    }
                }
            }
            else
            { 
                // for each dataset in the dictionary.
                foreach (var dataset in datasets.Values)
                {
                    // add the dataset.
                    ids.Add(dataset.Id);

                    // create a dummy filter for deeper processing.
                    var datasetFilter = new DatasetFilter(dataset.Name, null, null, null);

                    // then process collection and imagery type filters for
                    // subfields.
                    await ProcessCollections(dataset.Id, datasetFilter, ids);
                    // An empty dataset rule list admits every dataset in the workspace. Its
                    // collections and imagery types then go through the branches that add
                    // everything.
                    await ProcessImageryTypes(dataset.Id, datasetFilter, ids);
                }
            }
        }

        private async Task ProcessCollections(Guid datasetId, DatasetFilter filter,
            HashSet<Guid> ids)
        { 
            // get the list of collections as a dictionary for matching.
            var collections = (await _storeProvider.Store.GetLocalCollectionsAsync(datasetId))
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // if the dataset filter contains a filter set.
            if (filter.Collections.Any())
            { 
                // Names with no stored match are ignored. The collections that do match are added
                // even when others are missing.
                foreach (var name in filter.Collections)
                { 
                    if (collections.TryGetValue(name, out var collection))
                    { 
                        ids.Add(collection.Id);
                    }
                }
            }
            else
            { 
                foreach (var model in collections.Values)
                { 
                    ids.Add(model.Id);
                }
            }
        }

        private async Task ProcessImageryTypes(Guid datasetId, DatasetFilter filter, 
            HashSet<Guid> ids)
        { 
            // get the list of imagery types as a dictionary for matching.
            var imageryTypes = (await _storeProvider.Store.GetLocalImageryTypesAsync(datasetId))
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // if the dataset filter contains a filter set.
            if (filter.ImageryTypes.Any())
            { 
                foreach (var name in filter.ImageryTypes)
                { 
                    if (imageryTypes.TryGetValue(name, out var imageryType))
                    { 
                        ids.Add(imageryType.Id);
                        // The image type names come from the dataset filter, so the same
                        // ImageTypes list applies to every imagery type under that dataset.
                        await ProcessImageTypes(imageryType.Id, filter, ids);
                    }
                }
            }
            else
            { 
                foreach (var model in imageryTypes.Values)
                { 
                    ids.Add(model.Id);
                    await ProcessImageTypes(model.Id, filter, ids);
                }
            }
        }

        private async Task ProcessImageTypes(Guid imageryTypeId, DatasetFilter filter,
            HashSet<Guid> ids)
        { 
            // get the list of image types as a dictionary for matching.
            var imageTypes = (await _storeProvider.Store.GetLocalImageTypesAsync(imageryTypeId))
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);

            // if the dataset filter contains a filter set.
            if (filter.ImageTypes.Any())
            { 
                foreach (var name in filter.ImageTypes)
                { 
                    if (imageTypes.TryGetValue(name, out var imageType))
                    { 
                        ids.Add(imageType.Id);
                    }
                }
            }
            else
            { 
                foreach (var model in imageTypes.Values)
                { 
                    ids.Add(model.Id);
                }
            }
        }

        public bool ApplyFilter(LocalWorkspaceModel workspace)
        {
            return DisplayAll || _allowedIds.Contains(workspace.Id);
        }

        public bool ApplyFilter(LocalDatasetModel dataset)
        {
            return DisplayAll || _allowedIds.Contains(dataset.Id);
        }

        public bool ApplyFilter(LocalCollectionModel collection)
        {
            return DisplayAll || _allowedIds.Contains(collection.Id);
        }

        public bool ApplyFilter(LocalImageryModel imagery)
        {
            // Imagery needs both its collection and its imagery type in the set. A collection
            // alone is not enough when its imagery type was filtered out.
            return DisplayAll 
                || (_allowedIds.Contains(imagery.CollectionId) 
                    && _allowedIds.Contains(imagery.ImageryTypeId));
        }

        public bool ApplyFilter(LocalImageModel image)
        {
            // An image must pass the imagery check and also have an allowed image type.
            return DisplayAll || (ApplyFilter(image.Imagery) 
                && _allowedIds.Contains(image.ImageTypeId));
        }

        #endregion
    }
}
