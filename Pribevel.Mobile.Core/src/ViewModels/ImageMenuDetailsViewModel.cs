/*
 * Binds an edit form for the selected image's metadata to a shared ISelectedImageService. The
 * imagery name and survey station name read and write the service directly, while depths,
 * coordinates and surveyed-location values are held locally and copied to and from the service
 * around each save. When the view appears, a background task refreshes the service from the
 * selected collection, loads the local numeric fields and recomputes the display names, and only
 * then allows saving. Text edits go through a debounced save that runs only after that load has
 * finished and the view has appeared. The navigation commands report they cannot execute while
 * IsNavigating is true, and choosing an imagery type saves straight away.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Telemetry;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{

	public class ImageMenuDetailsViewModel : MvxNavigationViewModel<ImageMenuDetailsViewModelConfig>
	{

		/// <summary>
		/// Falls back to an empty string when the profile service, its global settings or the
		/// active username is null.
		/// </summary>
		public string Username => _profileService?.GlobalSettings?.ActiveUsername ?? "";

        public string DatasetName
        {
            get => _datasetName;
            private set
            {
                SetProperty(ref _datasetName, value);
            }
        }
        private string _datasetName;

        public string ImageryTypeName
        {
            get => _imageryTypeName;
            private set
            {
                SetProperty(ref _imageryTypeName, value);
            }
        }
        private string _imageryTypeName;

        public string CollectionName
        {
            get => _collectionName;
            private set
            {
                // Non-blank names are upper-cased, so "north pit" is stored as "NORTH PIT"; null,
                // empty and whitespace-only values are stored unchanged.
                SetProperty(ref _collectionName, !string.IsNullOrWhiteSpace(value) ? value.ToUpper() : value);
            }
        }
        private string _collectionName;

        /// <summary>
        /// There is no backing field: the value lives in the service, so it is not part of the
        /// numeric load and copy steps. The warning flag is raised too, so bound views re-read it
        /// along with the name.
        /// </summary>
        public string ImageryName
        {
            get => _selectedImageService.ImageryName;
            set
            {
                _selectedImageService.ImageryName = value;
                RaisePropertyChanged(() => ImageryName);
                RaisePropertyChanged(() => ShowImageryNameWarning);
            }
        }

        /// <summary>
        /// Held locally and written to the service only inside Save. The warning is raised here
        /// because ShowStartDepthWarning is computed from this value.
        /// </summary>
        public double? StartDepth
        {
            get => _startDepth;
            set
            {
                SetProperty(ref _startDepth, value);
                RaisePropertyChanged(() => ShowStartDepthWarning);
            }
        }
        private double? _startDepth;

        public double? EndDepth
        {
            get => _endDepth;
            set
            {
                SetProperty(ref _endDepth, value);
                RaisePropertyChanged(() => ShowEndDepthWarning);
            }
        }
        private double? _endDepth;

        public bool ShowStartEndFields => _selectedImageService.DepthFieldsRequired;

        /// <summary>
        /// A warning appears only when depth fields are required and the value is null; when
        /// DepthFieldsRequired is false, both flags are false whatever the depths are.
        /// </summary>
        public bool ShowStartDepthWarning => ShowStartEndFields ? StartDepth == null : false;
        public bool ShowEndDepthWarning => ShowStartEndFields ? EndDepth == null : false;
        public bool ShowImageryNameWarning => _selectedImageService.ImageryNameRequired;

        /// <summary>
        /// Shown only when neither depth fields nor the surveyed location apply. For example, a
        /// profile with UseSurveyedLocation set hides it even when depths are not required.
        /// </summary>
        public bool ShowLatLongElv => !ShowStartEndFields && !ShowSurveyedLocation;

        /// <summary>
        /// Evaluates to false when the profile service or its active profile is null.
        /// </summary>
        public bool ShowSurveyedLocation => _profileService?.ActiveProfile?.UseSurveyedLocation ?? false;

        public double? Easting
        {
            get => _easting;
            set { SetProperty(ref _easting, value); }
        }
        private double? _easting;

        public double? Northing
        {
            get => _northing;
            set { SetProperty(ref _northing, value); }
        }
        private double? _northing;

        public double? Elevation
        {
            get => _elevation;
            set { SetProperty(ref _elevation, value); }
        }
        private double? _elevation;

        /// <summary>
        /// A whitespace-only name counts as no station.
        /// </summary>
        public bool StationSelected => !string.IsNullOrWhiteSpace(SurveyStationName);

        public string StationNameDisplay => Pribevel.Mobile.Core.Helper.MessageHelper.GetSelectSurveyStationMessage(SurveyStationName);

        /// <summary>
        /// Passes straight through to the service, like ImageryName. StationNameDisplay and
        /// StationSelected are both computed from this value, so they are raised as well.
        /// </summary>
        public string SurveyStationName
		{
			get => _selectedImageService.SurveyStationName;
			set
			{
                _selectedImageService.SurveyStationName = value;
                RaisePropertyChanged(() => SurveyStationName);
                RaisePropertyChanged(() => StationNameDisplay);
                RaisePropertyChanged(() => StationSelected);
            }
		}

		/// <summary>
		/// Unlike Easting, Northing and Elevation, the surveyed-location values are non-nullable,
		/// so they read 0 until LoadNumericProperties copies them from the service.
		/// </summary>
		public double SurveyedLocationDistance
		{
            get => _surveyedLocationDistance;
			set { SetProperty(ref _surveyedLocationDistance, value); }
        }
        private double _surveyedLocationDistance;

		public double SurveyedLocationAzimuth
        {
            get => _surveyedLocationAzimuth;
            set { SetProperty(ref _surveyedLocationAzimuth, value); RaisePropertyChanged(() => ShowAzimuthWarning); }
        }
        private double _surveyedLocationAzimuth;

		public double SurveyedLocationInclination
	    {
            get => _surveyedLocationInclination;
            set { SetProperty(ref _surveyedLocationInclination, value); RaisePropertyChanged(() => ShowInclinationWarning); }
        }
        private double _surveyedLocationInclination;

		public double SurveyedLocationStationEasting
		{
            get => _surveyedLocationStationEasting;
			set { SetProperty(ref _surveyedLocationStationEasting, value); }
        }
        private double _surveyedLocationStationEasting;

        public double SurveyedLocationStationNorthing
        {
            get => _surveyedLocationStationNorthing;
            set { SetProperty(ref _surveyedLocationStationNorthing, value); }
        }
        private double _surveyedLocationStationNorthing;

        public double SurveyedLocationStationElevation
        {
            get => _surveyedLocationStationElevation;
            set { SetProperty(ref _surveyedLocationStationElevation, value); }
        }
        private double _surveyedLocationStationElevation;

        /// <summary>
        /// The range bounds are inclusive. An azimuth of 0 or 360 gives no warning, but -1 or 361
        /// does; the inclination likewise accepts -90 through 90.
        /// </summary>
        public bool ShowAzimuthWarning => SurveyedLocationAzimuth < 0 || SurveyedLocationAzimuth > 360;
        public bool ShowInclinationWarning => SurveyedLocationInclination < -90 || SurveyedLocationInclination > 90;

        /// <summary>
        /// Set true before each navigation and set back to false once the awaited navigation
        /// returns. The three navigation commands read it in their can-execute checks.
        /// </summary>
        public bool IsNavigating
        {
            get => _isNavigating;
            private set
            {
                SetProperty(ref _isNavigating, value);
            }
        }
        private bool _isNavigating;

        public ICommand GoToImageryTypesCommand { get; private set; }
        public ICommand GoToCollectionsCommand { get; private set; }
        public ICommand GoToCalculatorView { get; }

        public ICommand DelayTextChangedCommand { get; private set; }
		/// <summary>
		/// The delay constant can be declared after this initializer because constants are resolved
		/// at compile time.
		/// </summary>
		private readonly DebounceHelper _debounceHelper = new DebounceHelper(DELAY_MS);
		private const int DELAY_MS = 1000;

        /// <summary>
        /// Stays false from the start of ViewAppearing until the background refresh completes. Save
        /// copies the local numeric fields into the service, so a save before the load would
        /// overwrite the service with stale or default values.
        /// </summary>
        private bool _Loaded = false;
        /// <summary>
        /// Set once in ViewAppeared and never cleared in this class. After the first appearance,
        /// only _Loaded gates saving.
        /// </summary>
        private bool _Appeared = false;

        private readonly IProfileService _profileService;
        private readonly IEventService _eventService;
        private readonly ISelectedImageService _selectedImageService;

		public ImageMenuDetailsViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                                                IProfileService profileService,
                                                IEventService eventService,
                                                ISelectedImageService selectedImageService) : base(logProvider, navigationService)
		{
			_profileService = profileService;
			_eventService = eventService;
            _selectedImageService = selectedImageService;

			// The can-execute checks depend on IsNavigating. DelayTextChangedCommand has no check
			// of its own; its guard is inside DelayTextChangedSave.
			GoToImageryTypesCommand = new MvxCommand(async () => await GoToImageryTypes(), () => !IsNavigating);
			GoToCollectionsCommand = new MvxCommand(async () => await GoToCollections(), () => !IsNavigating);
			GoToCalculatorView = new MvxAsyncCommand(GoToCalculator, () => !IsNavigating);
			DelayTextChangedCommand = new MvxCommand(async () => await DelayTextChangedSave());
		}

		public override async Task Initialize()
		{
			await base.Initialize();
		}

		public override void Prepare(ImageMenuDetailsViewModelConfig config)
		{

		}

		public override void ViewAppearing()
		{
            base.ViewAppearing();

			// Cleared before the refresh starts, so edits made while the refresh is running do not
			// trigger a save.
			_Loaded = false;
			// The refresh runs on a background thread. If it throws, the exception is logged and
			// _Loaded stays false, which keeps saving blocked until the view appears again.
			Task.Run(async () =>
			{
				try
				{
					await _selectedImageService.UpdateImageFromSelectedCollectionAsync(true);

					// The local numeric fields are filled first, then UpdateProperties recomputes
					// the names and raises change notifications for every bound value.
					LoadNumericProperties();
					UpdateProperties();

					// Set only once the background refresh has loaded the fields.
					_Loaded = true;
				}
				catch (Exception ex)
				{
					TelemetryLogger.Instance.LogException(ex);
				}
			});
		}

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _Appeared = true;
        }

        /// <summary>
        /// Publishes a MenuGestureMessage with false, then opens the imagery type picker with the
        /// current ids, using Guid.Empty for any selection that is missing. A null result leaves
        /// the selection unchanged and skips the save.
        /// </summary>
        private async Task GoToImageryTypes()
		{
			IsNavigating = true;

			_eventService.Publish(new MenuGestureMessage(this, false));

			var result = await NavigationService.Navigate<ImageryTypesViewModel, ImageryTypesViewModelConfig, ImageryTypeViewModel>(
				new ImageryTypesViewModelConfig
				{
					DatasetId = _selectedImageService.Dataset?.Id ?? Guid.Empty,
					CurrentImageryTypeId = _selectedImageService.ImageryType?.Id ?? Guid.Empty,
					CurrentImageTypeId = _selectedImageService.ImageType?.Id ?? Guid.Empty,
				});

			IsNavigating = false;

			if (result != null)
			{
				// Both values are set before Save, so the save stores them and UpdateProperties
				// rebuilds ImageryTypeName from the new pair.
				_selectedImageService.ImageryType = result.ImageryType;
				_selectedImageService.ImageType = result.ImageType;

				await Save();
			}
		}

		private async Task GoToCollections()
		{
			IsNavigating = true;

			_eventService.Publish(new MenuGestureMessage(this, false));

			// No result is read back and nothing is saved here, unlike GoToImageryTypes. A changed
			// collection reaches this view model only through the refresh in ViewAppearing.
			await NavigationService.Navigate<CollectionsViewModel, CollectionsViewModelConfig>(
				new CollectionsViewModelConfig
				{
					WorkspaceId = _selectedImageService.Workspace?.Id ?? Guid.Empty,
					DataSetId = _selectedImageService.Dataset?.Id ?? Guid.Empty,
					CollectionId = _selectedImageService.Collection?.Id ?? Guid.Empty,
					ReturnViewModelType = typeof(ImageViewModel),
				});

			IsNavigating = false;
		}

		/// <summary>
		/// Unlike the other two navigations, this one publishes no MenuGestureMessage before
		/// navigating.
		/// </summary>
		private async Task GoToCalculator()
		{
			IsNavigating = true;

			await NavigationService.Navigate<ImageMenuCalculatorViewModel, ImageMenuCalculatorViewModelConfig>(
				new ImageMenuCalculatorViewModelConfig());

			IsNavigating = false;
		}

		private async Task DelayTextChangedSave()
		{
			// Returns without saving until both the background load has finished and the view has
			// appeared.
			if (!_Loaded || !_Appeared) return;

			// Hands the save to the helper, which was constructed with the 1000 ms delay.
			await _debounceHelper.DebounceFunc(async () => 
			{
				await Save();
			});
		}

		/// <summary>
		/// Pushes the local values into the service and refreshes the labels, then saves. It then
		/// reloads the local values from the service, so whatever the service holds after the save
		/// is what the form shows.
		/// </summary>
		private async Task Save()
		{
			UpdateNumericProperties();
			UpdateProperties();

			await _selectedImageService.SaveAsync(false);

			LoadNumericProperties();
			UpdateProperties();
		}

		/// <summary>
		/// Copies service values into the local fields. Each setter raises its own change, and the
		/// depth setters also raise their warnings.
		/// </summary>
		private void LoadNumericProperties()
		{
			StartDepth = _selectedImageService.StartDepth;
			EndDepth = _selectedImageService.EndDepth;
			Easting = _selectedImageService.X;
			Northing = _selectedImageService.Y;
			Elevation = _selectedImageService.Z;
			SurveyedLocationDistance = _selectedImageService.SurveyedLocationDistance;
			SurveyedLocationAzimuth = _selectedImageService.SurveyedLocationAzimuth;
			SurveyedLocationInclination = _selectedImageService.SurveyedLocationInclination;
			SurveyedLocationStationEasting = _selectedImageService.SurveyedLocationStationEasting;
			SurveyedLocationStationNorthing = _selectedImageService.SurveyedLocationStationNorthing;
			SurveyedLocationStationElevation = _selectedImageService.SurveyedLocationStationElevation;
		}

		/// <summary>
		/// The reverse of LoadNumericProperties. A new numeric field must be added to both methods
		/// and to the list raised in UpdateProperties, or it will not round-trip through Save.
		/// </summary>
		private void UpdateNumericProperties()
		{
			_selectedImageService.StartDepth = StartDepth;
			_selectedImageService.EndDepth = EndDepth;
			_selectedImageService.X = Easting;
			_selectedImageService.Y = Northing;
			_selectedImageService.Z = Elevation;
			_selectedImageService.SurveyedLocationDistance = SurveyedLocationDistance;
			_selectedImageService.SurveyedLocationAzimuth = SurveyedLocationAzimuth;
			_selectedImageService.SurveyedLocationInclination = SurveyedLocationInclination;
			_selectedImageService.SurveyedLocationStationEasting = SurveyedLocationStationEasting;
			_selectedImageService.SurveyedLocationStationNorthing = SurveyedLocationStationNorthing;
			_selectedImageService.SurveyedLocationStationElevation = SurveyedLocationStationElevation;
		}

		/// <summary>
		/// Rebuilds the three labels and raises changes for every bound value, including the
		/// pass-through properties whose service values change without going through a setter.
		/// </summary>
		private void UpdateProperties()
		{
			DatasetName = Pribevel.Mobile.Core.Helper.MessageHelper.GetWorkspaceAndDatasetMessage(_selectedImageService.Workspace, _selectedImageService.Dataset);
			ImageryTypeName = Pribevel.Mobile.Core.Helper.MessageHelper.GetImageryTypeMessage(_selectedImageService.ImageryType, _selectedImageService.ImageType);
			// The fallback also passes through the CollectionName setter, so it is shown as "NO
			// COLLECTION".
			CollectionName = _selectedImageService.Collection?.Name ?? "No Collection";

			RaisePropertyChanged(() => ImageryName);
			RaisePropertyChanged(() => StartDepth);
			RaisePropertyChanged(() => EndDepth);
			RaisePropertyChanged(() => Easting);
			RaisePropertyChanged(() => Northing);
			RaisePropertyChanged(() => Elevation);
			RaisePropertyChanged(() => ShowStartEndFields);
			RaisePropertyChanged(() => ShowStartDepthWarning);
			RaisePropertyChanged(() => ShowEndDepthWarning);
			RaisePropertyChanged(() => ShowImageryNameWarning);
			RaisePropertyChanged(() => StationSelected);
			RaisePropertyChanged(() => StationNameDisplay);
			RaisePropertyChanged(() => SurveyStationName);
			RaisePropertyChanged(() => SurveyedLocationDistance);
			RaisePropertyChanged(() => SurveyedLocationAzimuth);
			RaisePropertyChanged(() => SurveyedLocationInclination);
			RaisePropertyChanged(() => SurveyedLocationStationEasting);
			RaisePropertyChanged(() => SurveyedLocationStationNorthing);
			RaisePropertyChanged(() => SurveyedLocationStationElevation);
			RaisePropertyChanged(() => ShowAzimuthWarning);
			RaisePropertyChanged(() => ShowInclinationWarning);
		}
	}

}
