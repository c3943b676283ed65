/*
 * Lets the user choose a workspace, dataset and collection, and publishes that choice through
 * ISelectedCollectionService. Prepare stores the incoming ids. Initialize resolves them from the
 * store into display messages and loads the dataset's collections. The search, dataset-picker and
 * new-collection flows all update the shared _workspace, _dataset and _collection fields. They
 * rebuild FilteredCollections through RefreshCollectionSearchList or FilterCollectionSearch and
 * call UpdateSelectedCollection. IsNavigating blocks the two child-screen commands while one of
 * them is open.
 */
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Services;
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
using System.Windows.Input;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class CollectionsViewModelConfig
    {
        public Guid WorkspaceId { get; set; }
        public Guid DataSetId { get; set; }
        public Guid CollectionId { get; set; }
        public Type ReturnViewModelType { get; set; }
    }

    public class CollectionsViewModel : MvxNavigationViewModel<CollectionsViewModelConfig>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private readonly ISelectedCollectionService _selectedCollectionService;

        private CollectionsViewModelConfig _config;
        private LocalWorkspaceModel _workspace;
        private LocalDatasetModel _dataset;
        private LocalCollectionModel _collection;

        /// <summary>
        /// The cap is used only for non-empty searches; with no search text every collection of the
        /// dataset is listed.
        /// </summary>
        private const int MAX_SEARCH_RESULTS = 50;

        private IEnumerable<LocalCollectionModel> _collections;
        private string _searchText = string.Empty;
        private string _datasetName;
        private string _collectionName;
        private bool _allowCollectionCreation;
        private MvxObservableCollection<SelectableCollectionViewModel> _filteredCollections;
        /// <summary>
        /// Set while a child screen opened from here is showing; the CanExecute checks of
        /// NewCollectionCommand and GoToDataSetsCommand read it.
        /// </summary>
        private bool _isNavigating;

        public string DatasetName
        {
            get { return _datasetName; }
            private set { SetProperty(ref _datasetName, value); }
        }

        public string CollectionName
        {
            get { return _collectionName; }
            set { SetProperty(ref _collectionName, value); }
        }

        public bool AllowCollectionCreation
        {
            get { return _allowCollectionCreation; }
            set { SetProperty(ref _allowCollectionCreation, value); }
        }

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

        public bool IsNavigating
        {
            get { return _isNavigating; }
            set { SetProperty(ref _isNavigating, value); }
        }

        /// <summary>
        /// This is computed rather than stored, so it is raised by hand after _workspace or
        /// _dataset changes.
        /// </summary>
        public bool HasDataSet => _workspace != null && _dataset != null;


        public ICommand NewCollectionCommand { get; }
        public ICommand GoToDataSetsCommand { get; }

        public IMvxCommand<Guid> SelectCollectionCommand { get; }
        public IMvxCommand SearchTextChangedCommand { get; }

        public CollectionsViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            IProfileService profileService,
            ISelectedCollectionService selectedCollectionService)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _profileService = profileService;
            _selectedCollectionService = selectedCollectionService;

            // The second lambda is the CanExecute check; it refuses the command while IsNavigating
            // is true.
            NewCollectionCommand = new MvxCommand(
                async () => await NewCollection(),
                () => !IsNavigating);

            GoToDataSetsCommand = new MvxCommand(
                async () => await GoToDataSets(),
                () => !IsNavigating);

            SelectCollectionCommand = new MvxCommand<Guid>(async id => await SelectCollection(id));
            SearchTextChangedCommand = new MvxCommand(FilterCollectionSearch);
        }

        public override void Prepare(CollectionsViewModelConfig config)
        {
            _config = config;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Assumes the profile service already has an active profile.
            AllowCollectionCreation = _profileService.ActiveProfile.AllowCollectionCreation;

            var store = _storeProvider.Store;
            // With no store, the names stay unset and HasDataSet is not raised. The list refresh
            // below still runs and produces an empty list.
            if (store != null)
            {
                _workspace = await store.GetLocalWorkspaceByIdAsync(_config.WorkspaceId);
                _dataset = await store.GetLocalDatasetByIdAsync(_config.DataSetId);

                DatasetName = MessageHelper.GetSelectDatasetMessage(_workspace, _dataset);

                // An unknown or empty CollectionId leaves _collection null, and
                // GetCollectionMessage then receives null.
                _collection = await store.GetLocalCollectionByIdAsync(_config.CollectionId);
                CollectionName = MessageHelper.GetCollectionMessage(_collection?.Name);

                await RaisePropertyChanged(() => HasDataSet);
            }
            await RefreshCollectionSearchList();
        }

        private async Task GoToDataSets()
        {
            IsNavigating = true;

            // Passes the current dataset id so the picker can preselect it, or Guid.Empty when
            // none is chosen. A null result means the picker closed without a choice, and nothing
            // here changes.
            var result = await NavigationService.Navigate<DataSetsViewModel, DataSetsViewModelConfig, DataSetsViewModelResult>(new DataSetsViewModelConfig
            {
                DatasetId = _dataset?.Id ?? Guid.Empty
            });

            if (result != null)
            {
                _workspace = result.Workspace;
                _dataset = result.Dataset;
                DatasetName = MessageHelper.GetSelectDatasetMessage(_workspace, _dataset);

                // Keeps the collection only if it belongs to the newly picked dataset. For
                // example, re-picking dataset A keeps A's collection, but picking B clears it.
                // When both sides are null they compare equal and nothing is cleared.
                if (_dataset?.Id != _collection?.DatasetId)
                {
                    _collection = null;
                    CollectionName = MessageHelper.GetCollectionMessage(null);
                }
                // The list is rebuilt for the new dataset before the updated selection is
                // published.
                await RefreshCollectionSearchList();
                UpdateSelectedCollection();

                await RaisePropertyChanged(() => HasDataSet);
            }

            IsNavigating = false;
        }

        /// <summary>
        /// Falls back to an empty sequence rather than null, so FilterCollectionSearch and
        /// SelectCollection can enumerate _collections in every case.
        /// </summary>
        private async Task RefreshCollectionSearchList()
        {
            if (_storeProvider.Store != null)
            {
                if (_dataset != null)
                {
                    _collections = await _storeProvider.Store.GetLocalCollectionsAsync(_dataset.Id);
                }
                else
                {
                    _collections = Enumerable.Empty<LocalCollectionModel>();
                }
            }
            else
            {
                _collections = Enumerable.Empty<LocalCollectionModel>();
            }

            FilterCollectionSearch();
        }

        private void UpdateSelectedCollection()
        {
            _selectedCollectionService.SelectedCollection = new SelectedCollection
            {
                Workspace = _workspace,
                Dataset = _dataset,
                Collection = _collection
            };
        }

        private async Task SelectCollection(Guid id)
        {
            // An id that is not found leaves _collection null and clears every item's Selected
            // flag in the loop below.
            _collection = _collections.FirstOrDefault(c => c.Id == id);

            // The flags are changed on the items already shown, without rebuilding
            // FilteredCollections.
            foreach (var collection in FilteredCollections)
            {
                collection.Selected = collection.Id == id;
            }

            CollectionName = MessageHelper.GetCollectionMessage(_collection?.Name);
            // Only clears the text; the setter does not re-run the filter.
            SearchText = "";
            UpdateSelectedCollection();

            // Closes without a result, because the choice has already been delivered through the
            // selected-collection service.
            await NavigationService.Close(this);
        }

        private async Task NewCollection()
        {
            IsNavigating = true;

            // Guid.Empty goes to the editor when no dataset is chosen.
            var model = new EditCollectionConfig { DataSetId = _dataset?.Id ?? Guid.Empty };

            var collection = await NavigationService.Navigate<EditCollectionViewModel, EditCollectionConfig, LocalCollectionModel>(model);
            // A null result means the editor closed without returning a collection, and the
            // current selection is kept.
            if (collection != null)
            {
                // The new collection becomes the selection right away. The list is then reloaded
                // so that it appears there.
                _collection = collection;
                CollectionName = MessageHelper.GetCollectionMessage(collection.Name);
                UpdateSelectedCollection();
                await RefreshCollectionSearchList();
            }

            IsNavigating = false;
        }

        private void FilterCollectionSearch()
        {
            // Matching is a case-insensitive prefix test; for example, "st" matches "Station 4"
            // but not "East".
            var normalisedSearchText = SearchText?.ToLowerInvariant();

            var items = string.IsNullOrWhiteSpace(normalisedSearchText)
                ? _collections
                : _collections
                    .Where(x => x.Name.ToLowerInvariant().StartsWith(normalisedSearchText))
                    .Take(MAX_SEARCH_RESULTS);

            // The sort happens after the 50-item cap. A search therefore keeps the first 50
            // matches in store order and then sorts those by name. With no collection chosen,
            // Guid.Empty is the selected id, so no item shows as selected.
            var dataItems = Map(items.OrderBy(x => x.Name), _collection?.Id ?? Guid.Empty);
            FilteredCollections = new MvxObservableCollection<SelectableCollectionViewModel>(dataItems);
        }

        private static IEnumerable<SelectableCollectionViewModel> Map(IEnumerable<LocalCollectionModel> items, Guid selectedCollectionId)
        {
            // The selected state is a delegate comparing against the id captured when the list was
            // built.
            return items.Select(x => new SelectableCollectionViewModel(x, () => x.Id == selectedCollectionId));
        }
    }
}
