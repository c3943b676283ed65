/*
 * Sets the scale of the selected image's ruler in one of three modes and publishes the resulting
 * length as a ScaleRulerLengthMessage. Manual takes a typed length. Calculate derives the length
 * from a face distance and the calibration kept in global settings. Calibrate writes that
 * calibration from a known length and face distance. Text changes feed a debounced Save, which
 * acts only for the active mode and only once the view has appeared. Each input keeps a
 * last-accepted copy, used both to detect changes and to restore invalid entries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Pribevel.Shared.Telemetry;
using Pribevel.Store.Metadata;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.IO;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ImageMenuScaleViewModel : MvxNavigationViewModel<ImageMenuScaleViewModelConfig>
    {
        private readonly IProfileManagerProvider<GlobalSettings, UserSettings> _profileManagerProvider;
        private readonly IEventService _eventService;
        private readonly ISelectedImageService _selectedImageService;

        private ImageMenuScaleViewModelConfig _Config;
        private GlobalSettings _globalSettings;

        private const int DELAY_SHORT_MS = 500;
        private const int DELAY_LONG_MS = 1000;
        /// <summary>
        /// Save is queued through the long-delay helper; the short-delay helper only re-raises the
        /// warning flags after a save.
        /// </summary>
        private readonly DebounceHelper _debounceHelper = new DebounceHelper(DELAY_LONG_MS);
        private readonly DebounceHelper _debounceHelperWarning = new DebounceHelper(DELAY_SHORT_MS);
        /// <summary>
        /// Both flags must be set before DelayTextChangedSave acts, so values bound while the view
        /// is still loading are not saved.
        /// </summary>
        private bool _Loaded = false;
        private bool _Appeared = false;
        /// <summary>
        /// Last manual length accepted and published; Save compares against it to skip unchanged
        /// values, and ResetInvalidFields restores it.
        /// </summary>
        private double _TempManualRulerLength = 0;

        /// <summary>
        /// Manual is the active mode at start; the Calculate and Calibrate flags default to false.
        /// </summary>
        private bool _OptionManual = true;
        public bool OptionManual
        {
            set
            {
                SetProperty(ref _OptionManual, value);
                RaisePropertyChanged(() => ShowManualRulerLengthWarning);
            }
            get => _OptionManual;
        }

        private double? _ManualRulerLength;
        public double? ManualRulerLength
        {
            set
            {
                SetProperty(ref _ManualRulerLength, value);
                // The warning is raised here only when the value differs from the last accepted
                // one.
                if (_TempManualRulerLength != ManualRulerLength)
                {
                    RaisePropertyChanged(() => ShowManualRulerLengthWarning);
                }
            }
            get => _ManualRulerLength;
        }

        /// <summary>
        /// Null counts as 0 here, so an empty manual field shows the warning, while the other three
        /// warnings stay off while their value is null.
        /// </summary>
        public bool ShowManualRulerLengthWarning => OptionManual && ManualRulerLength.GetValueOrDefault() <= 0;


        // CALCULATE
        private bool _OptionCalculate = false;
        public bool OptionCalculate
        {
            set
            {
                SetProperty(ref _OptionCalculate, value);
                RaisePropertyChanged(() => ShowCalculatedFaceDistanceWarning);
            }
            get => _OptionCalculate;
        }

        /// <summary>
        /// Last face distance used in a successful calculation; it is null until one succeeds, so
        /// the first entered value counts as a change.
        /// </summary>
        private double? _TempCalculatedFaceDistance = null;
        private double? _CalculatedFaceDistance = null;
        public double? CalculatedFaceDistance
        {
            set
            {
                SetProperty(ref _CalculatedFaceDistance, value);
                if (_TempCalculatedFaceDistance != CalculatedFaceDistance)
                {
                    RaisePropertyChanged(() => ShowCalculatedFaceDistanceWarning);
                }
            }
            get => _CalculatedFaceDistance;
        }

        public bool ShowCalculatedFaceDistanceWarning => OptionCalculate && CalculatedFaceDistance != null && CalculatedFaceDistance <= 0;

        private double? _CalculatedRulerLength = null;
        public double? CalculatedRulerLength
        {
            set => SetProperty(ref _CalculatedRulerLength, value);
            get => _CalculatedRulerLength;
        }

        //CALIBRATE
        private bool _OptionCalibrate = false;
        public bool OptionCalibrate
        {
            set
            {
                SetProperty(ref _OptionCalibrate, value);
                RaisePropertyChanged(() => ShowCalibratedRulerLengthWarning);
                RaisePropertyChanged(() => ShowCalibratedFaceDistanceWarning);
            }
            get => _OptionCalibrate;
        }

        /// <summary>
        /// Last ruler length written to the calibration; Save recalibrates only when this or the
        /// face distance differs from its last-written copy.
        /// </summary>
        private double? _TempCalibratedRulerLength = null;
        private double? _CalibratedRulerLength;
        public double? CalibratedRulerLength
        {
            set
            {
                SetProperty(ref _CalibratedRulerLength, value);
                if (_TempCalibratedRulerLength != CalibratedRulerLength)
                {
                    RaisePropertyChanged(() => ShowCalibratedRulerLengthWarning);
                }
            }
            get => _CalibratedRulerLength;
        }

        public bool ShowCalibratedRulerLengthWarning => OptionCalibrate && CalibratedRulerLength != null && CalibratedRulerLength <= 0;

        private double? _TempCalibratedFaceDistance = null;
        private double? _CalibratedFaceDistance;
        public double? CalibratedFaceDistance
        {
            set
            {
                SetProperty(ref _CalibratedFaceDistance, value);
                if (_TempCalibratedFaceDistance != CalibratedFaceDistance)
                {
                    RaisePropertyChanged(() => ShowCalibratedFaceDistanceWarning);
                }
            }
            get => _CalibratedFaceDistance;
        }

        public bool ShowCalibratedFaceDistanceWarning => OptionCalibrate && CalibratedFaceDistance != null && CalibratedFaceDistance <= 0;

        private bool _isNavigating;
        public bool IsNavigating
        {
            get => _isNavigating;
            private set => SetProperty(ref _isNavigating, value);
        }

        public ICommand DelayTextChangedCommand { get; private set; }
        public ICommand ResetInvalidFieldsCommand { get; private set; }

        public ImageMenuScaleViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IProfileManagerProvider<GlobalSettings, UserSettings> profileManagerProvider, IEventService eventService, ISelectedImageService selectedImageService) : base(logProvider, navigationService)
        {
            _profileManagerProvider = profileManagerProvider;
            _eventService = eventService;
            _selectedImageService = selectedImageService;
            DelayTextChangedCommand = new MvxCommand(async () => await DelayTextChangedSave());
            ResetInvalidFieldsCommand = new MvxCommand(() => ResetInvalidFields());
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the manual length from the config
        /// survives; the other inputs and their copies are cleared, and the settings are loaded for
        /// the calculate formula.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            _globalSettings = await _profileManagerProvider.Manager.GetGlobalSettingsAsync();
            CalculatedFaceDistance = null;
            _TempCalculatedFaceDistance = CalculatedFaceDistance;
            CalculatedRulerLength = null;
            CalibratedRulerLength = null;
            _TempCalibratedRulerLength = CalibratedRulerLength;
            CalibratedFaceDistance = null;
            _TempCalibratedFaceDistance = CalibratedFaceDistance;
        }

        public override void Prepare(ImageMenuScaleViewModelConfig config)
        {
            _Config = config;
            // The configured length becomes both the shown value and the baseline, so Save
            // publishes nothing until the user changes it.
            ManualRulerLength = _Config.RulerLength;
            _TempManualRulerLength = ManualRulerLength.Value;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _Loaded = true;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _Appeared = true;
        }

        private async Task DelayTextChangedSave()
        {
            // ignore while loading and while not fully initialized
            if (!_Loaded || !_Appeared) { return; }

            await _debounceHelper.DebounceFunc(async () => await Save());
        }

        /// <summary>
        /// Puts back the last accepted value for each field whose warning is showing; e.g. a manual
        /// length of -5 returns to the length last published. Fields without a warning keep what
        /// the user typed.
        /// </summary>
        private void ResetInvalidFields()
        {
            if (ShowManualRulerLengthWarning)
            {
                ManualRulerLength = _TempManualRulerLength;
            }

            if (ShowCalculatedFaceDistanceWarning)
            {
                CalculatedFaceDistance = _TempCalculatedFaceDistance;
            }

            if (ShowCalibratedFaceDistanceWarning)
            {
                CalibratedFaceDistance = _TempCalibratedFaceDistance;
            }

            if (ShowCalibratedRulerLengthWarning)
            {
                CalibratedRulerLength = _TempCalibratedRulerLength;
            }
        }

        /// <summary>
        /// Only the branch for the first enabled mode runs, in the order manual, calculate,
        /// calibrate; the four warning flags are then re-raised through the short-delay helper.
        /// </summary>
        private async Task Save()
        {
            if (OptionManual)
            {
                // manual
                var showWarn = ShowManualRulerLengthWarning;
                // Publishes only a valid length that differs from the last published one, updating
                // the baseline first so a repeat save with the same value does nothing.
                if (!showWarn && ManualRulerLength != _TempManualRulerLength)
                {
                    _TempManualRulerLength = ManualRulerLength.Value;
                    await _eventService.PublishAsync(new ScaleRulerLengthMessage(ManualRulerLength.Value));
                }
            }
            else if (OptionCalculate)
            {
                // calculate
                var metadata = await _selectedImageService.GetMetaDataAsync(ImageScaleMetadataSerializer.Current);
                // Requires metadata with exactly two references, a set, unflagged face distance
                // that differs from the last one used, and positive calibration values. A null
                // _globalSettings makes the lifted > comparison false.
                if (metadata != null && !ShowCalculatedFaceDistanceWarning && CalculatedFaceDistance != null && _TempCalculatedFaceDistance != CalculatedFaceDistance && _globalSettings?.CameraFOVCalibrationFaceDistance > 0 && _globalSettings?.CameraFOVCalibrationPixelDistance > 0 && metadata?.References?.Count() == 2)
                {
                    // fovFaceDistanceInMM is calculate by: get the @CalculatedFaceDistance / CameraFOVCalibrationFaceDistance and multiply it with CameraFOVCalibrationPixelDistance
                    var fovFaceDistanceInMM = (CalculatedFaceDistance.Value / _globalSettings.CameraFOVCalibrationFaceDistance.Value) * _globalSettings.CameraFOVCalibrationPixelDistance.Value;

                    var reference1 = metadata.References[0];
                    var reference2 = metadata.References[1];

                    // Reference coordinates are multiplied by the image size, so they are
                    // fractions of width and height; e.g. (0.1, 0.5) and (0.4, 0.5) on a
                    // 1000-pixel-wide image are 300 pixels apart.
                    var pixelX1 = reference1.X * _Config.ImagePixelWidth;
                    var pixelY1 = reference1.Y * _Config.ImagePixelHeight;
                    var pixelX2 = reference2.X * _Config.ImagePixelWidth;
                    var pixelY2 = reference2.Y * _Config.ImagePixelHeight;

                    var pixeldistance = Math.Sqrt(Math.Pow(pixelX2 - pixelX1, 2) + Math.Pow(pixelY2 - pixelY1, 2));

                    // Continuing the example, 300 pixels at 0.4 per pixel gives a ruler length of
                    // 120.
                    CalculatedRulerLength = pixeldistance * fovFaceDistanceInMM;

                    // The baseline moves only after a successful calculation, so a rejected entry
                    // is retried on the next save.
                    _TempCalculatedFaceDistance = CalculatedFaceDistance;

                    await _eventService.PublishAsync(new ScaleRulerLengthMessage(CalculatedRulerLength.Value));
                }
            }
            else if (OptionCalibrate)
            {
                // calibrate
                var metadata = await _selectedImageService.GetMetaDataAsync(ImageScaleMetadataSerializer.Current);
                // Both calibration inputs must be set and valid, and at least one of them must
                // have changed since the last calibration.
                if (metadata != null && !ShowCalibratedRulerLengthWarning && !ShowCalibratedFaceDistanceWarning && CalibratedRulerLength != null && CalibratedFaceDistance != null && (CalibratedRulerLength != _TempCalibratedRulerLength || CalibratedFaceDistance != _TempCalibratedFaceDistance) && metadata?.References?.Count() == 2)
                {
                    var reference1 = metadata.References[0];
                    var reference2 = metadata.References[1];

                    var pixelX1 = reference1.X * _Config.ImagePixelWidth;
                    var pixelY1 = reference1.Y * _Config.ImagePixelHeight;
                    var pixelX2 = reference2.X * _Config.ImagePixelWidth;
                    var pixelY2 = reference2.Y * _Config.ImagePixelHeight;

                    var pixeldistance = Math.Sqrt(Math.Pow(pixelX2 - pixelX1, 2) + Math.Pow(pixelY2 - pixelY1, 2));
                    // Length per pixel at the entered face distance; e.g. a ruler length of 60
                    // across 300 pixels gives 0.2.
                    var pixeldistanceInMM = CalibratedRulerLength / pixeldistance;

                    // ChangeGlobalSettings returns the updated settings, which replace the cached
                    // copy, so calculate mode uses the new calibration without reloading.
                    _globalSettings = await _profileManagerProvider.Manager.ChangeGlobalSettings(settings =>
                    {
                        settings.CameraFOVCalibrationPixelDistance = pixeldistanceInMM;
                        settings.CameraFOVCalibrationFaceDistance = CalibratedFaceDistance;
                    });
                    // Baselines change only after the settings are written, so an unchanged pair
                    // does not recalibrate on the next save.
                    _TempCalibratedRulerLength = CalibratedRulerLength;
                    _TempCalibratedFaceDistance = CalibratedFaceDistance;

                    await _eventService.PublishAsync(new ScaleRulerLengthMessage(CalibratedRulerLength.Value));
                }
            }

            // Warnings are refreshed whichever branch ran, including when no save condition held.
            await _debounceHelperWarning.DebounceFunc(async () =>
            {
                await RaisePropertyChanged(() => ShowManualRulerLengthWarning);
                await RaisePropertyChanged(() => ShowCalculatedFaceDistanceWarning);
                await RaisePropertyChanged(() => ShowCalibratedFaceDistanceWarning);
                await RaisePropertyChanged(() => ShowCalibratedRulerLengthWarning);
            });
        }
    }
}
