/*
 * Lets the user change where a stored image belongs: its workspace, dataset, collection, imagery
 * type, image type, imagery name and depth range. Prepare stores the image id, Initialize loads
 * the image and its linked entities from the store, and UpdateProperties turns those entities into
 * the bound display properties and validation state. A new imagery type comes back as a navigation
 * result. A new collection comes back through ISelectedCollectionService and is applied when the
 * view appears again. Save writes the imagery record only when one of its fields differs, then
 * writes the image and closes the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Exceptions;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class EditPhotoViewModel : MvxNavigationViewModel<Guid>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly ISelectedCollectionService _selectedCollectionService;

        /// <summary>
        /// Set by Prepare. Guid.Empty, the default, makes Initialize skip loading, which leaves
        /// every entity null and CanSave false.
        /// </summary>
        private Guid _imageId;

        /// <summary>
        /// These entities are either loaded from the store or replaced by the pickers. Save copies
        /// their ids onto _image and its Imagery.
        /// </summary>
        private LocalImageModel? _image;
        private LocalWorkspaceModel? _workspace;
        private LocalDatasetModel? _dataset;
        private LocalCollectionModel? _collection;

        private LocalImageryTypeModel? _imageryType;
        private LocalImageTypeModel? _imageType;

        private string _datasetName;
        private string _imageryTypeName;
        private string _collectionName;

        private string _imageryName;
        private double? _startDepth;
        private double? _endDepth;
        private bool _isNvaigating;

        private bool _ShowImageryNameWarning;
        private readonly IAlertMessage _alertService;
        public ICommand GoToImageryTypesCommand { get; }
        public ICommand GoToCollectionsCommand { get; }
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Starts true, but CanSave is false anyway until the entities load. UpdateProperties then
        /// sets it from the imagery type's geometry.
        /// </summary>
        private bool _showStartEndFields = true;

        public bool ShowStartEndFields
        {
            get => _showStartEndFields;
            set => SetProperty(ref _showStartEndFields, value);
        }

        public string DatasetName
        {
            get => _datasetName;
            private set => SetProperty(ref _datasetName, value);
        }

        public string ImageryTypeName
        {
            get => _imageryTypeName;
            private set => SetProperty(ref _imageryTypeName, value);
        }

        public string CollectionName
        {
            get => _collectionName;
            // The name is stored upper-cased, including the no-collection fallback text.
            private set => SetProperty(ref _collectionName, value?.ToUpper());
        }

        public string ImageryName
        {
            get => _imageryName;
            set
            {
                // Upper-casing also feeds ImageryChanged. A stored name 'bh-01' loads as 'BH-01',
                // differs from the stored value, and so makes Save rewrite the imagery record even
                // if nothing else changed.
                SetProperty(ref _imageryName, value?.ToUpper());

                // The warning is recomputed before CanSave is raised, because CanSave reads
                // ShowImageryNameWarning.
                CheckImageryName();       
                RaisePropertyChanged(() => CanSave);
            }
        }

        public double? StartDepth
        {
            get => _startDepth;
            set
            {
                SetProperty(ref _startDepth, value);
                RaisePropertyChanged(() => CanSave);
            }
        }

        public double? EndDepth
        {
            get => _endDepth;
            set
            {
                SetProperty(ref _endDepth, value);
                RaisePropertyChanged(() => CanSave);
            }
        }

        public bool IsNavigating
        {
            get => _isNvaigating;
            set => SetProperty(ref _isNvaigating, value);
        }

        public bool ShowImageryNameWarning
        {
            get => _ShowImageryNameWarning;
            set
            {
                SetProperty(ref _ShowImageryNameWarning, value);
            }
        }

        public bool CanSave
        {
            get
            {
                // Every entity must be present because Save and ImageryChanged dereference them
                // without null checks. Depths are required only while the depth fields are shown.
                // Non-trace imagery has ShowStartEndFields false, so null depths still allow
                // saving.
                if (_image != null &&
                    _workspace != null &&
                    _dataset != null &&
                    _imageryType != null &&
                    _imageType != null &&
                    _collection != null &&
                    (!ShowStartEndFields || (StartDepth.HasValue && EndDepth.HasValue)) &&
                    !IsNavigating &&
                    !ShowImageryNameWarning)
                {                  
                    return true;
                }
                
                return false;
            }
        }

        public EditPhotoViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            ISelectedCollectionService selectedCollectionService,
            IAlertMessage alertService) :
                base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _selectedCollectionService = selectedCollectionService;
            _alertService = alertService;

            // Each command's CanExecute is false while IsNavigating is set, which covers picker
            // navigation and a running save.
            GoToImageryTypesCommand = new MvxCommand(async () => await GoToImageryTypes(), () => !IsNavigating);
            SaveCommand = new MvxCommand(async () => await Save(), () => !IsNavigating);
            GoToCollectionsCommand = new MvxCommand(async () => await GoToCollections(), () => !IsNavigating);
        }

        public override void Prepare(Guid imageId)
        {
            _imageId = imageId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            if (_imageId != default)
            {
                // The store lookups and UpdateProperties run on a worker thread. Each linked
                // entity is fetched by the id held on the image or on its Imagery.
                await Task.Run(async () =>
                {
                    var store = _storeProvider.Store;

                    _image = await store.GetLocalImageByIdAsync(_imageId);

                    _workspace = await store.GetLocalWorkspaceByIdAsync(_image.Imagery.WorkspaceId);
                    _dataset = await store.GetLocalDatasetByIdAsync(_image.Imagery.DatasetId);
                    _collection = await store.GetLocalCollectionByIdAsync(_image.Imagery.CollectionId);
                    _imageryType = await store.GetLocalImageryTypeByIdAsync(_image.Imagery.ImageryTypeId);
                    _imageType = await store.GetLocalImageTypeByIdAsync(_image.ImageTypeId);

                    UpdateProperties();
                });
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            UpdateImageFromSelectedCollection();
        }

        private void UpdateProperties()
        {
            // Depth fields apply only to trace geometry. For any other type the depths are cleared
            // to null, and Save writes those nulls back to the imagery.
            var isTraceImagery = _imageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Trace;

            DatasetName = MessageHelper.GetWorkspaceAndDatasetMessage(_workspace, _dataset);
            ImageryTypeName = MessageHelper.GetImageryTypeMessage(_imageryType, _imageType);
            CollectionName = _collection?.Name ?? StringResource.NoCollection;

            // Assigning through the setter applies the upper-casing and the name check.
            ImageryName = _image?.Imagery?.ImageryName;

            ShowStartEndFields = isTraceImagery;
            StartDepth = isTraceImagery ? _image?.Imagery?.StartDepth : null;
            EndDepth = isTraceImagery ? _image?.Imagery?.EndDepth : null;

            // Checked again after ImageryName because the imagery type may have changed while the
            // name did not, for example when a point type is picked while the name is empty.
            CheckImageryName();
            RaisePropertyChanged(() => CanSave);
        }

        private void CheckImageryName()
        {
            // An empty name warns only for point imagery. For other types an empty name clears any
            // earlier warning.
            if (string.IsNullOrWhiteSpace(ImageryName))
            {
                ShowImageryNameWarning = _imageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Point;
            }
            else
            {
                ShowImageryNameWarning = false;
            };
        }

        private async Task GoToImageryTypes()
        {
            IsNavigating = true;

            // Missing selections are sent as Guid.Empty. A null result means nothing was chosen
            // and leaves the current types and display untouched.
            var result = await NavigationService.Navigate<ImageryTypesViewModel, ImageryTypesViewModelConfig, ImageryTypeViewModel>(
                new ImageryTypesViewModelConfig
                {
                    DatasetId = _dataset?.Id ?? Guid.Empty,
                    CurrentImageryTypeId = _imageryType?.Id ?? Guid.Empty,
                    CurrentImageTypeId = _imageType?.Id ?? Guid.Empty,
                });

            IsNavigating = false;

            if (result != null)
            {
                // Overwrite here in case the result is from a different dataset that was selected.
                _imageryType = result.ImageryType;
                _imageType = result.ImageType;

                UpdateProperties();
            }
        }

        private async Task GoToCollections()
        {
            IsNavigating = true;

            // The collection choice is not returned here. The picker leaves it in
            // ISelectedCollectionService, and ViewAppearing applies it.
            await NavigationService.Navigate<CollectionsViewModel, CollectionsViewModelConfig>(
                new CollectionsViewModelConfig()
                {
                    WorkspaceId = _workspace?.Id ?? Guid.Empty,
                    DataSetId = _dataset?.Id ?? Guid.Empty,
                    CollectionId = _collection?.Id ?? Guid.Empty,
                    ReturnViewModelType = typeof(EditPhotoViewModel),
                });
            
            IsNavigating = false;

            // CanSave depends on IsNavigating, so it is raised again once the picker closes.
            await RaisePropertyChanged(() => CanSave);
        }

        private void UpdateImageFromSelectedCollection()
        {
            var selectedCollection = _selectedCollectionService.SelectedCollection;

            if (selectedCollection != null)
            {
                // Clear so that we don't reuse it again
                _selectedCollectionService.SelectedCollection = null;

                _workspace = selectedCollection.Workspace;
                _dataset = selectedCollection.Dataset;
                _collection = selectedCollection.Collection;

                // A type from another dataset cannot stay. If the old type belongs to dataset A
                // and the picked collection is in dataset B, both types are cleared, and CanSave
                // stays false until a new type is chosen.
                if (_imageryType?.DatasetId != _dataset?.Id)
                {
                    _imageryType = null;
                    _imageType = null;
                }

                UpdateProperties();
            }
        }

        private async Task Save()
        {
            // CanSave is checked again here because ImageryChanged and the writes below
            // dereference every entity.
            if (CanSave)
            {
                try
                {
                    // Set for the whole save so that CanSave and the commands block a second save.
                    // The finally block clears it after both success and a StoreException.
                    IsNavigating = true;

                    if (ImageryChanged)
                    {
                        _image.Imagery.WorkspaceId = _workspace.Id;
                        _image.Imagery.DatasetId = _dataset.Id;
                        _image.Imagery.CollectionId = _collection.Id;

                        _image.Imagery.ImageryTypeId = _imageryType.Id;
                        _image.Imagery.ImageryName = ImageryName;

                        _image.Imagery.StartDepth = StartDepth;
                        _image.Imagery.EndDepth = EndDepth;

                        await _storeProvider.Store.UpdateLocalImageryAsync(_image.Imagery);
                    }

                    // The image type lives on the image rather than the imagery, so it is written
                    // on every save, after the imagery update.
                    _image.ImageTypeId = _imageType.Id;

                    await _storeProvider.Store.UpdateLocalImageAsync(_image, MergeStrategies.NoOverwrite);

                    // The page closes only when both writes succeed. A StoreException keeps the
                    // page open and shows its message.
                    await NavigationService.Close(this);
                }
                catch (StoreException e)
                {
                    _alertService.LongAlert(e.Message);
                }
                finally
                {
                    IsNavigating = false;
                }
            }
        }

        /// <summary>
        /// Compares every imagery-level field with the current selection. The name comparison is
        /// case-sensitive and uses the upper-cased ImageryName.
        /// </summary>
        private bool ImageryChanged
        {
            get =>
                _image.Imagery.WorkspaceId != _workspace.Id ||
                _image.Imagery.DatasetId != _dataset.Id ||
                _image.Imagery.CollectionId != _collection.Id ||
                _image.Imagery.ImageryTypeId != _imageryType.Id ||
                _image.Imagery.ImageryName != ImageryName ||
                _image.Imagery.StartDepth != StartDepth ||
                _image.Imagery.EndDepth != EndDepth;
        }
    }
}
