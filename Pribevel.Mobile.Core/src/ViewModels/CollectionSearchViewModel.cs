/*
 * Shows a searchable list of one dataset's local collections and returns the collection the user
 * picks to the screen that opened it. Prepare records the dataset and preselected ids. Initialize
 * loads that dataset's collections from the store and builds the first, unfiltered list. Each
 * SearchTextChangedCommand run rebuilds FilteredCollections from the loaded list.
 * SelectCollectionCommand closes the screen with the matching collection as its navigation result.
 */
using Pribevel.Mobile.Core.Util;
using Pribevel.Store;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class CollectionSearchViewModel : MvxNavigationViewModel<CollectionSearchConfig, LocalCollectionModel>
    {
        /// <summary>
        /// The cap applies only when there is search text; an empty search lists every loaded
        /// collection.
        /// </summary>
        private const int MAX_SEARCH_RESULTS = 50;

        private readonly IStoreProvider _storeProvider;
        private IEnumerable<LocalCollectionModel> _collections;
        private Guid _datasetId;
        private Guid _selectedCollectionId;
        private string _searchText = string.Empty;
        private MvxObservableCollection<SelectableCollectionViewModel> _filteredCollections;

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        public MvxObservableCollection<SelectableCollectionViewModel> FilteredCollections
        {
            get { return _filteredCollections; }
            set { SetProperty(ref _filteredCollections, value); }
        }

        public IMvxCommand<Guid> SelectCollectionCommand { get; }

        public IMvxCommand SearchTextChangedCommand { get; }

        public CollectionSearchViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;

            SelectCollectionCommand = new MvxCommand<Guid>(async id => await SelectCollection(id));
            SearchTextChangedCommand = new MvxCommand(FilterItems);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Relies on Prepare having set _datasetId. FilterItems enumerates _collections, so it
            // has to run after this load.
            _collections = await _storeProvider.Store.GetLocalCollectionsAsync(_datasetId);
            FilterItems();
        }

        public override void Prepare(CollectionSearchConfig config)
        {
            _datasetId = config.DataSetId;
            _selectedCollectionId = config.SelectedId;
        }

        private async Task SelectCollection(Guid id)
        {
            // An id that is not in the loaded list gives null, and null is then returned as the
            // result.
            var col = _collections.FirstOrDefault(c => c.Id == id);

            await NavigationService.Close(this, col);
        }

        private void FilterItems()
        {
            // Matching is a case-insensitive prefix test on Name. For example, "ri" matches
            // "River" but not "Bird". Whitespace-only text counts as no search.
            var normalisedSearchText = SearchText?.ToLowerInvariant();

            var items = string.IsNullOrWhiteSpace(normalisedSearchText)
                ? _collections
                : _collections
                    .Where(x => x.Name.ToLowerInvariant().StartsWith(normalisedSearchText))
                    .Take(MAX_SEARCH_RESULTS);

            // Whether an item is selected is passed as a delegate comparing against the id fixed
            // in Prepare, not as a stored flag.
            var datasetsViewModels = Map(items, _selectedCollectionId);
            // A new collection object replaces the old one, so SetProperty raises a change and
            // bound views pick up the new list.
            FilteredCollections = new MvxObservableCollection<SelectableCollectionViewModel>(datasetsViewModels);
        }

        private static IEnumerable<SelectableCollectionViewModel> Map(IEnumerable<LocalCollectionModel> items, Guid selectedId)
        {
            return items.Select((x) => new SelectableCollectionViewModel(x, () => x.Id == selectedId));
        }
    }
}
