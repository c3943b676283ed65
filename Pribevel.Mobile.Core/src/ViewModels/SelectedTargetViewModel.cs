/*
 * Shows and edits the active imagery target: workspace, dataset, collection, imagery and image
 * types, depth range, imagery name, and a surveyed-location station with distance, azimuth and
 * inclination. Initialize loads the target's models from the store using the ids in the user
 * settings, and UpdateProperties turns those models into the bound properties. The imagery type
 * picker returns its choice directly from navigation. The collection and station screens return
 * nothing, so any pending choice is read from the shared selection services each time the view
 * appears, and changed ids are saved before the properties are refreshed. When the view
 * disappears, the edited depth, name and surveyed-location values are written back, but only if
 * one of them differs from the stored settings.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Util;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class SelectedTargetViewModel : MvxNavigationViewModel
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private readonly IAlertMessage _alert;
        private readonly ISelectedCollectionService _selectedCollectionService;
        private readonly ISelectedSurveyStationService _selectedSurveyStationService;

        /// <summary>
        /// Models for the current target. Initialize loads them, and the selection handlers and the
        /// imagery type picker replace them. UpdateProperties derives all display text and the
        /// depth limit from them.
        /// </summary>
        private LocalWorkspaceModel _workspace;
        private LocalDatasetModel _dataset;
        private LocalCollectionModel _collection;
        private LocalImageryTypeModel _imageryType;
        private LocalImageTypeModel _imageType;
        private LocalSurveyStationModel _surveyStation;

        private string _datasetName;
        private string _imageryTypeName;
        private string _collectionName;
        private string _imageryName;
        private double? _startDepth;
        private double? _endDepth;
        private double? _maxDepth;

        /// <summary>
        /// While true, each of the three Go commands reports that it cannot execute. Each
        /// navigation method sets it before navigating and clears it afterwards.
        /// </summary>
        private bool _isNavigating;
        private bool _ShowImageryNameWarning;

        public ICommand GoToImageryTypesCommand { get; }
        public ICommand GoToCollectionsCommand { get; }
        public ICommand GoToStationsCommand { get; }

        /// <summary>
        /// True once a collection model has been loaded from the store or taken from a collection
        /// selection.
        /// </summary>
        public bool HasCollection => _collection != null;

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
            // The stored name is upper-cased, and a null name stays null because of the
            // null-conditional call.
            private set => SetProperty(ref _collectionName, value?.ToUpper());
        }

        public string ImageryName
        {
            get => _imageryName;
            set
            {
                // The value is upper-cased and the name warning is then recomputed on every
                // assignment, including the one made by UpdateProperties.
                SetProperty(ref _imageryName, value?.ToUpper());
                CheckImageryName();
            }
        }

        public double? StartDepth
        {
            get => _startDepth;
            set => SetProperty(ref _startDepth, value);
        }

        public double? EndDepth
        {
            get => _endDepth;
            set
            {
                // An end depth above the maximum only raises a short alert and is still stored.
                // For example, with MaxDepth 120 and a value of 130, the alert reads "Value
                // exceeds maximum depth of 120" and EndDepth becomes 130. A null value compares as
                // false, so it never alerts.
                if (MaxDepth.HasValue && value > MaxDepth)
                {
                    _alert.ShortAlert(String.Format("Value exceeds maximum depth of {0}", MaxDepth));
                }

                SetProperty(ref _endDepth, value);
            }
        }

        public double? MaxDepth
        {
            get => _maxDepth;
            set
            {
                // EndDepthText depends on MaxDepth, so it is notified here. For example, MaxDepth
                // 250 gives "End Depth (Max 250)" and null gives "End Depth".
                SetProperty(ref _maxDepth, value);
                RaisePropertyChanged(() => EndDepthText);
            }
        }

        public string EndDepthText => MaxDepth.HasValue ? $"End Depth (Max {MaxDepth})" : "End Depth";


        public bool IsNavigating
        {
            get => _isNavigating;
            set => SetProperty(ref _isNavigating, value);
        }

        public bool ShowImageryNameWarning
        {
            get => _ShowImageryNameWarning;
            set => SetProperty(ref _ShowImageryNameWarning, value);
        }

        // Surveyed Location
        public bool ShowSurveyedLocation => _profileService?.ActiveProfile?.UseSurveyedLocation == true;

        private string _StationName;
        public string StationName
        {
            get => _StationName;
            set => SetProperty(ref _StationName, value);
        }

        private Guid? _SurveyedLocationStationId;
        public Guid? SurveyedLocationStationId
        {
            get => _SurveyedLocationStationId;
            set => SetProperty(ref _SurveyedLocationStationId, value);
        }

        private double _SurveyedLocationDistance;
        public double SurveyedLocationDistance
        {
            get => _SurveyedLocationDistance;
            set => SetProperty(ref _SurveyedLocationDistance, value);
        }

        private double _SurveyedLocationAzimuth;
        public double SurveyedLocationAzimuth
        {
            get => _SurveyedLocationAzimuth;
            set
            {
                // The warning is notified on every assignment, even when SetProperty reports that
                // the value did not change.
                _ = SetProperty(ref _SurveyedLocationAzimuth, value);
                RaisePropertyChanged(() => ShowAzimuthWarning);
            }
        }

        private double _SurveyedLocationInclination;
        public double SurveyedLocationInclination
        {
            get => _SurveyedLocationInclination;
            set
            {
                _ = SetProperty(ref _SurveyedLocationInclination, value);
                RaisePropertyChanged(() => ShowInclinationWarning);
            }
        }

        /// <summary>
        /// The bounds are inclusive: 0 and 360 show no warning, while 360.5 or -1 do. Inclination
        /// is valid from -90 to 90. ViewDisappearing skips saving a value whose warning is showing.
        /// </summary>
        public bool ShowAzimuthWarning => SurveyedLocationAzimuth < 0 || SurveyedLocationAzimuth > 360;
        public bool ShowInclinationWarning => SurveyedLocationInclination < -90 || SurveyedLocationInclination > 90;

        public SelectedTargetViewModel(IMvxLogProvider logProvider,
                                       IMvxNavigationService navigationService,
                                       IStoreProvider storeProvider,
                                       IProfileService profileService,
                                       IAlertMessage alert,
                                       ISelectedCollectionService selectedCollectionService,
                                       ISelectedSurveyStationService selectedSurveyStationService) :
            base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _profileService = profileService;
            _alert = alert;
            _selectedCollectionService = selectedCollectionService;
            _selectedSurveyStationService = selectedSurveyStationService;

            // Each command runs its async navigation method and is enabled only while no
            // navigation is in progress.
            GoToImageryTypesCommand = new MvxCommand(async () => await GoToImageryTypes(), () => !IsNavigating);
            GoToCollectionsCommand = new MvxCommand(async () => await GoToCollections(), () => !IsNavigating);
            GoToStationsCommand = new MvxCommand(async () => await GoToStations(), () => !IsNavigating);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Each id from the saved target is looked up separately. The survey station is looked
            // up only when a station id is stored; otherwise any previously loaded station is
            // cleared.
            ImageryTarget activeTarget = _profileService.UserSettings.Target;
            _workspace = await _storeProvider.Store.GetLocalWorkspaceByIdAsync(activeTarget.WorkspaceTargetId);
            _dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(activeTarget.DatasetTargetId);
            _collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(activeTarget.CollectionTargetId);
            _imageryType = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(activeTarget.ImageryTypeTargetId);
            _imageType = await _storeProvider.Store.GetLocalImageTypeByIdAsync(activeTarget.ImageTypeTargetId);
            if (_profileService.UserSettings.SurveyedLocationStationId.HasValue)
            {
                _surveyStation = await _storeProvider.Store.GetLocalSurveyStationByIdAsync(_profileService.UserSettings.SurveyedLocationStationId.Value);
            }
            else
            { _surveyStation = null; }

            // Properties are filled only after every lookup has finished, so the depth fields and
            // warnings see the final imagery type and collection.
            UpdateProperties();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // These consume any selection left by the collection or station screens. Each handler
            // clears its service value, so a later appearance does not apply the same choice
            // again.
            InvokeOnMainThread(async () => await UpdateImageFromSelectedCollection());
            InvokeOnMainThread(async () => await UpdateImageFromSelectedSurveyStation());
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            // Save all the settings again to ensure up to date settings
            UserSettings userSettings = _profileService.UserSettings;
            // Each edited value is compared with the stored settings. If none differs, nothing is
            // saved.
            ImageryTarget settingsTarget = userSettings.Target;

            // If no settings were changed, don't save any settings
            if (settingsTarget.StartDepth == StartDepth &&
                settingsTarget.EndDepth == EndDepth &&
                settingsTarget.ImageryName == ImageryName &&
                userSettings.SurveyedLocationStationId == SurveyedLocationStationId &&
                userSettings.SurveyedLocationDistance == SurveyedLocationDistance &&
                userSettings.SurveyedLocationAzimuth == SurveyedLocationAzimuth &&
                userSettings.SurveyedLocationInclination == SurveyedLocationInclination)
                return;

            // The save runs on the main thread. An azimuth or inclination that is showing its
            // range warning is not written, so the settings keep their previous value for it,
            // while every other field is still written.
            InvokeOnMainThread(async () => await _profileService.SaveUserSettings(settings =>
            {
                settings.Target.StartDepth = StartDepth;
                settings.Target.EndDepth = EndDepth;
                settings.Target.ImageryName = ImageryName;
                settings.SurveyedLocationStationId = SurveyedLocationStationId;
                settings.SurveyedLocationDistance = SurveyedLocationDistance;
                if (!ShowAzimuthWarning)
                {
                    settings.SurveyedLocationAzimuth = SurveyedLocationAzimuth;
                }
                if (!ShowInclinationWarning)
                {
                    settings.SurveyedLocationInclination = SurveyedLocationInclination;
                }
            }));
        }

        private void UpdateProperties()
        {
            // Depth fields are shown only for an imagery type with Depth geometry. A null imagery
            // type gives false, which hides the fields and sets StartDepth and EndDepth to null.
            bool areImageryTypesSelected = _imageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Depth;
            DatasetName = MessageHelper.GetSelectDatasetMessage(_workspace, _dataset);
            ImageryTypeName = MessageHelper.GetSelectImageryTypeMessage(_imageryType, _imageType);
            CollectionName = MessageHelper.GetSelectCollectionMessage(_collection?.Name);
            // This assignment goes through the setter, so the name is upper-cased and the warning
            // is recomputed.
            ImageryName = _profileService.UserSettings.Target.ImageryName;
            // MaxDepth is null when no collection is loaded, which also removes the limit check in
            // EndDepth and the maximum from the label.
            MaxDepth = _collection?.GetMaxDepth();
            ShowStartEndFields = areImageryTypesSelected;
            StartDepth = areImageryTypesSelected ? _profileService.UserSettings.Target.StartDepth : null;
            EndDepth = areImageryTypesSelected ? _profileService.UserSettings.Target.EndDepth : null;

            StationName = MessageHelper.GetSelectSurveyStationMessage(_surveyStation?.Name);
            SurveyedLocationStationId = _profileService.UserSettings.SurveyedLocationStationId;
            SurveyedLocationDistance = _profileService.UserSettings.SurveyedLocationDistance;
            SurveyedLocationAzimuth = _profileService.UserSettings.SurveyedLocationAzimuth;
            SurveyedLocationInclination = _profileService.UserSettings.SurveyedLocationInclination;

            CheckImageryName();
        }

        /// <summary>
        /// Recomputes ShowImageryNameWarning from ImageryName and the loaded imagery type. For
        /// example, a Point type with the name "  " sets the warning to true, while a Depth type
        /// with an empty name sets it to false.
        /// </summary>
        private void CheckImageryName()
        {
            // A name is required only for point imagery types, which the name identifies; a blank
            // or whitespace-only name shows the warning.
            if (string.IsNullOrWhiteSpace(ImageryName) && _imageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Point)
            {
                ShowImageryNameWarning = true;
            }
            else
            {
                ShowImageryNameWarning = false;
            }
        }

        /// <summary>
        /// Applies a collection choice left in the selection service. It stores the changed target
        /// ids, lets ImageryHelper adjust the depths against the previous target, and then
        /// refreshes every bound property.
        /// </summary>
        private async Task UpdateImageFromSelectedCollection()
        {
            SelectedCollection result = _selectedCollectionService.SelectedCollection;
            if (result != null)
            {
                // The service value is cleared before any awaits, so the same choice is applied
                // only once.
                _selectedCollectionService.SelectedCollection = null;

                _workspace = result.Workspace;
                _dataset = result.Dataset;
                _collection = result.Collection;

                // Save the old target so we can determine what was CHANGED
                ImageryTarget oldTarget = _profileService.UserSettings.Target;

                // Only save settings if something was actually changed
                if (oldTarget.WorkspaceTargetId != _workspace?.Id ||
                    oldTarget.DatasetTargetId != _dataset?.Id ||
                    oldTarget.CollectionTargetId != _collection?.Id)
                {
                    await _profileService.SaveUserSettings(settings =>
                    {
                        // This comparison runs before the workspace id is overwritten on the next
                        // lines. A workspace change therefore clears the survey station both in
                        // memory and in the settings.
                        if (settings.Target.WorkspaceTargetId != _workspace?.Id)
                        {
                            _surveyStation = null;
                            settings.SurveyedLocationStationId = null;
                        }

                        // A missing model is stored as Guid.Empty, the value that new Guid()
                        // produces.
                        settings.Target.WorkspaceTargetId = _workspace?.Id ?? new Guid();
                        settings.Target.CollectionTargetId = _collection?.Id ?? new Guid();
                        // A dataset change also resets the imagery type and image type, both in
                        // memory and as stored ids, so UpdateProperties then hides the depth
                        // fields.
                        if (settings.Target.DatasetTargetId != _dataset?.Id)
                        {
                            settings.Target.DatasetTargetId = result?.Dataset?.Id ?? new Guid();
                            _imageryType = null;
                            settings.Target.ImageryTypeTargetId = new Guid();
                            _imageType = null;
                            settings.Target.ImageTypeTargetId = new Guid();
                        }
                    });
                }

                // Then update the StartDepth and EndDepth as necessary
                await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, oldTarget);

                UpdateProperties();
            }
        }

        private async Task UpdateImageFromSelectedSurveyStation()
        {
            LocalSurveyStationModel result = _selectedSurveyStationService.SelectedSurveyStation;
            if (result != null)
            {
                _selectedSurveyStationService.SelectedSurveyStation = null;

                // The settings and the in-memory station are updated only when the id differs.
                // When the same station is picked again, the loaded model is kept and only the
                // properties are refreshed.
                if (_profileService.UserSettings.SurveyedLocationStationId != result.Id)
                {
                    _surveyStation = result;
                    await _profileService.SaveUserSettings(settings =>
                    {
                        settings.SurveyedLocationStationId = result.Id;
                    });
                }

                UpdateProperties();
            }
        }

        private async Task GoToImageryTypes()
        {
            // The picker starts from the current dataset, imagery type and image type, with
            // Guid.Empty passed for any that are missing.
            IsNavigating = true;

            ImageryTypeViewModel result = await NavigationService.Navigate<ImageryTypesViewModel, ImageryTypesViewModelConfig, ImageryTypeViewModel>(
                    new ImageryTypesViewModelConfig
                    {
                        DatasetId = _dataset?.Id ?? new Guid(),
                        CurrentImageryTypeId = _imageryType?.Id ?? new Guid(),
                        CurrentImageTypeId = _imageType?.Id ?? new Guid()
                    });

            // A null result leaves the current target unchanged and skips both the save and the
            // refresh.
            if (result != null)
            {
                _imageryType = result.ImageryType;
                _imageType = result.ImageType;

                // Save the old target so we can determine what was CHANGED
                ImageryTarget oldTarget = _profileService.UserSettings.Target;

                // Only save settings if something was actually changed
                if (oldTarget.ImageryTypeTargetId != _imageryType?.Id ||
                    oldTarget.ImageTypeTargetId != _imageType?.Id)
                {
                    // The previous target was captured before this save, so the depth adjustment
                    // below can compare it with the new settings.
                    await _profileService.SaveUserSettings(settings =>
                    {
                        settings.Target.ImageryTypeTargetId = _imageryType?.Id ?? new Guid();
                        settings.Target.ImageTypeTargetId = _imageType?.Id ?? new Guid();
                    });
                }

                // Then update the StartDepth and EndDepth as necessary
                await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, oldTarget);

                UpdateProperties();
            }

            IsNavigating = false;
        }

        private async Task GoToCollections()
        {
            IsNavigating = true;

            // No result comes back from this navigation. The chosen collection arrives through the
            // selection service and is applied by UpdateImageFromSelectedCollection when the view
            // appears again.
            await NavigationService.Navigate<CollectionsViewModel, CollectionsViewModelConfig>(
                    new CollectionsViewModelConfig
                    {
                        WorkspaceId = _workspace?.Id ?? new Guid(),
                        DataSetId = _dataset?.Id ?? new Guid(),
                        CollectionId = _collection?.Id ?? new Guid(),
                        ReturnViewModelType = typeof(SelectedTargetViewModel)
                    });

            IsNavigating = false;
        }

        private async Task GoToStations()
        {
            IsNavigating = true;

            // As with collections, the chosen station arrives through the selection service and is
            // applied by UpdateImageFromSelectedSurveyStation when the view appears again.
            await NavigationService.Navigate<SurveyStationsViewModel, SurveyStationsViewModelConfig>(
                    new SurveyStationsViewModelConfig
                    {
                        CurrentWorkspaceId = _workspace?.Id ?? new Guid(),
                        CurrentStationId = _surveyStation?.Id ?? new Guid(),
                        CurrentStationName = null
                    });

            IsNavigating = false;
        }
    }
}
