/*
 * Creates a new collection in a dataset or edits an existing one, and returns the saved model to
 * the caller. A non-empty CollectionId from Prepare puts Initialize into edit mode, which loads
 * the collection's name and max depth. Otherwise the screen starts blank under the default title.
 * SaveChanges validates the name, then creates or updates through the store. It closes with the
 * result, or shows an alert when the store returns null.
 */
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Util;
using Pribevel.Store;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class EditCollectionConfig
    {
        public Guid CollectionId { get; set; }
        public Guid DataSetId { get; set; }
    }

    public class EditCollectionViewModel : MvxNavigationViewModel<EditCollectionConfig, LocalCollectionModel>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IAlertMessage _alert;

        private LocalCollectionModel _collection;
        private Guid _datasetId;
        private Guid _collectionId;

        private string _title = "New Collection";
        private string _name;
        private double? _maxDepth;

        public ICommand SaveCommand { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Name
        {
            get => _name;
            // Names are upper-cased using the current culture; for example, "reef a" is stored as
            // "REEF A".
            set => SetProperty(ref _name, value?.ToUpper());
        }

        public double? MaxDepth
        {
            get => _maxDepth;
            set => SetProperty(ref _maxDepth, value);
        }

        public EditCollectionViewModel(IMvxLogProvider logProvider,
                                       IMvxNavigationService navigationService,
                                       IAlertMessage alert,
                                       IStoreProvider storeProvider
        ) : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _alert = alert;

            SaveCommand = new MvxCommand(async () => await SaveChanges());
        }

        public override void Prepare(EditCollectionConfig parameter)
        {
            _datasetId = parameter.DataSetId;
            _collectionId = parameter.CollectionId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            if (_collectionId != Guid.Empty)
            {
                Title = "Edit Collection";
                // If no collection has this id, _collection stays null, and saving will then
                // create a new collection instead of updating.
                _collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(_collectionId);
                Name = _collection?.Name;
                MaxDepth = _collection?.GetMaxDepth();
            }
        }

        private async Task SaveChanges()
        {
            if (Validate())
            {
                // Whether to create or update depends only on whether a collection was loaded, not
                // on the id passed in.
                var collection = _collection == null ? await Create() : await Update();

                // A null result from the store is reported to the user as a duplicate name, and
                // the screen stays open.
                if (collection == null)
                {
                    _alert.LongAlert("Collection exists already exists for " + Name);
                }
                else
                {
                    await NavigationService.Close(this, collection);
                }
            }
        }

        private Task<LocalCollectionModel> Update()
        {
            // The loaded model is changed in place before the store call, so those changes stay on
            // it even if the update returns null.
            _collection.SetMaxDepth(MaxDepth);
            _collection.Name = Name;
            return _storeProvider.Store.UpdateLocalCollectionAsync(_collection);
        }

        private Task<LocalCollectionModel> Create()
        {
            var attributes = new LocalAttributes();
            attributes.SetMaxDepth(MaxDepth);
            // New collections get empty labels and attributes that carry only the max depth, which
            // may be null.
            return _storeProvider.Store.CreateCollectionAsync(_datasetId, Name, attributes, new LocalLabels());
        }

        private bool Validate()
        {
            // Whitespace-only names are rejected along with null and empty ones.
            var valid = !string.IsNullOrWhiteSpace(Name);
            if (!valid)
            {
                _alert.LongAlert("Collection Name cannot be blank.");
            }

            return valid;
        }
    }
}
