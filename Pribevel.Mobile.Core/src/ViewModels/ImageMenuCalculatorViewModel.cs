/*
 * Binds the calculator screen to ISelectedImageService. Every survey property reads and writes the
 * service directly, so this class keeps no copies of those values. Typing fires
 * DelayTextChangedCommand, which runs Save through a debounce helper; Save stores the image and
 * re-raises all bound properties. Opening the station list sets a flag that ViewAppearing uses on
 * return to pull in the chosen station before refreshing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Services;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// View model for the coordinate calculator: the survey station, the distance, azimuth and
    /// inclination from it to the face, and the camera's distance and height are saved on the
    /// selected image, which works out its easting, northing and elevation from them.
    /// </summary>
    public class ImageMenuCalculatorViewModel : MvxNavigationViewModel<ImageMenuCalculatorViewModelConfig>
    {
        /// <summary>
        /// Passed to the DebounceHelper as its delay, in milliseconds by the constant's name.
        /// </summary>
        private const int DELAY_MS = 1000;

        private readonly ISelectedImageService _selectedImageService;
        private readonly DebounceHelper _debounceHelper = new DebounceHelper(DELAY_MS);

        /// <summary>
        /// Set while the station list is open, so its choice is applied when this view shows
        /// again.
        /// </summary>
        private bool _stationsOpened;

        /// <summary>
        /// Read-only because the coordinates change only on the service side, so UpdateProperties
        /// re-raises them after a save or a station change.
        /// </summary>
        public double? X => _selectedImageService.X;
        public double? Y => _selectedImageService.Y;
        public double? Z => _selectedImageService.Z;

        /// <summary>
        /// Display text that MessageHelper builds from the station name held on the image.
        /// </summary>
        public string StationNameDisplay => MessageHelper.GetSelectSurveyStationMessage(_selectedImageService.SurveyStationName);

        /// <summary>
        /// Each setter writes straight to the image service and raises its own change; the setter
        /// never calls SaveAsync, which runs only from DelayTextChangedCommand.
        /// </summary>
        public double SurveyDistanceToFace
        {
            get => _selectedImageService.SurveyedLocationDistance;
            set { _selectedImageService.SurveyedLocationDistance = value; RaisePropertyChanged(() => SurveyDistanceToFace); }
        }

        public double SurveyStationAzimuth
        {
            get => _selectedImageService.SurveyedLocationAzimuth;
            set { _selectedImageService.SurveyedLocationAzimuth = value; RaisePropertyChanged(() => SurveyStationAzimuth); }
        }

        public double SurveyStationInclination
        {
            get => _selectedImageService.SurveyedLocationInclination;
            set { _selectedImageService.SurveyedLocationInclination = value; RaisePropertyChanged(() => SurveyStationInclination); }
        }

        public double CameraDistanceToFace
        {
            get => _selectedImageService.CameraDistanceToFace;
            set { _selectedImageService.CameraDistanceToFace = value; RaisePropertyChanged(() => CameraDistanceToFace); }
        }

        /// <summary>
        /// The bound name differs from the service's: CaptureHeight maps to CameraHeight.
        /// </summary>
        public double CaptureHeight
        {
            get => _selectedImageService.CameraHeight;
            set { _selectedImageService.CameraHeight = value; RaisePropertyChanged(() => CaptureHeight); }
        }

        public ICommand GoToStationsCommand { get; }
        public ICommand DelayTextChangedCommand { get; }

        public ImageMenuCalculatorViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                                            ISelectedImageService selectedImageService) : base(logProvider, navigationService)
        {
            _selectedImageService = selectedImageService;

            GoToStationsCommand = new MvxAsyncCommand(GoToStations);
            // Every text change goes through the debounce helper instead of calling Save directly.
            DelayTextChangedCommand = new MvxAsyncCommand(() => _debounceHelper.DebounceFunc(Save));
        }

        public override void Prepare(ImageMenuCalculatorViewModelConfig parameter)
        {
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // On return from the station list the flag is cleared first, so a later appearance
            // only refreshes. The update passes true for checkSave and must finish before the
            // properties are re-raised, which is why both run in one async lambda.
            if (_stationsOpened)
            {
                _stationsOpened = false;
                InvokeOnMainThread(async () =>
                {
                    await _selectedImageService.UpdateImageFromSelectedSurveyStationAsync(true);
                    UpdateProperties();
                });
            }
            else
            {
                UpdateProperties();
            }
        }

        private async Task GoToStations()
        {
            // Set before navigating because ViewAppearing checks it on return; when Workspace is
            // null, Guid.Empty is sent as the workspace id.
            _stationsOpened = true;
            await NavigationService.Navigate<SurveyStationsViewModel, SurveyStationsViewModelConfig>(
                new SurveyStationsViewModelConfig
                {
                    CurrentWorkspaceId = _selectedImageService.Workspace?.Id ?? Guid.Empty,
                    CurrentStationName = _selectedImageService.SurveyStationName,
                });
        }

        /// <summary>
        /// Saving recomputes the coordinates when a survey value changed.
        /// </summary>
        private async Task Save()
        {
            await _selectedImageService.SaveAsync();
            UpdateProperties();
        }

        /// <summary>
        /// Raises every bound property, since any of them may have changed on the image service
        /// behind this view model.
        /// </summary>
        private void UpdateProperties()
        {
            RaisePropertyChanged(() => X);
            RaisePropertyChanged(() => Y);
            RaisePropertyChanged(() => Z);
            RaisePropertyChanged(() => StationNameDisplay);
            RaisePropertyChanged(() => SurveyDistanceToFace);
            RaisePropertyChanged(() => SurveyStationAzimuth);
            RaisePropertyChanged(() => SurveyStationInclination);
            RaisePropertyChanged(() => CameraDistanceToFace);
            RaisePropertyChanged(() => CaptureHeight);
        }
    }
}
