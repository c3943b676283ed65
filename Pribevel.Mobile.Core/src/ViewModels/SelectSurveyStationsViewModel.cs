/*
 * Backs a screen where the user either picks a survey station from the current workspace or enters
 * station coordinates by hand. Prepare stores the navigation config. Initialize loads the
 * workspace's stations and builds one option per station, flagged as current by id or else by
 * name. It then enables the setters and picks manual mode when the shared
 * ISelectedSurveyStationService holds no station. Coordinate and centre-line properties read and
 * write that service rather than local fields. Choosing a station through the command leaves
 * manual mode; changing the centre-line side enters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// CurrentStationId takes precedence, and CurrentStationName is used only when the id is null.
    /// </summary>
    public class SurveyStationsViewModelConfig
    {
        public Guid CurrentWorkspaceId { get; set; }
        public Guid? CurrentStationId { get; set; }
        public string CurrentStationName { get; set; }
    }

    public class SurveyStationsViewModel : MvxNavigationViewModel<SurveyStationsViewModelConfig>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly ISelectedSurveyStationService _selectedSurveyStationService;
        private SurveyStationsViewModelConfig _config;
        /// <summary>
        /// False until Initialize has built Options. The Manual, StationSelected and CenterLine
        /// setters ignore writes until then, so early binding updates cannot reach the service or
        /// loop over a null Options.
        /// </summary>
        private bool _loaded;
        private List<SelectableSurveyStationViewModel> _options;

        public List<SelectableSurveyStationViewModel> Options
        {
            get { return _options; }
            set { SetProperty(ref _options, value); }
        }

        /// <summary>
        /// Mirror of Manual for binding: writing true leaves manual mode and writing false enters
        /// it.
        /// </summary>
        public bool StationSelected 
        {
            get
            {
                return !_manual;
            }
            set
            {
                if (!_loaded)
                {
                    return;
                }

                Manual = !value;
             }
        }

        private bool _manual;
        public bool Manual
        {
            get
            {
                return _manual;
            }
            set
            {
                if (!_loaded)
                {
                    return;
                }

                // StationSelected has no field of its own, so its change is raised by hand
                // whenever Manual is set.
                SetProperty(ref _manual, value);
                RaisePropertyChanged("StationSelected");

                // Entering manual mode drops the service's selected station and clears every
                // option's check mark. Leaving it changes nothing here, because
                // SelectSurveyStation sets the new selection itself.
                if (_manual == true)
                {
                    _selectedSurveyStationService.SelectedSurveyStation = null;

                    foreach (var opt in Options)
                    {
                        opt.Selected = false;
                    }
                }
            }
        }

        public double Easting
        {
            get
            {
                return _selectedSurveyStationService.X;
            }
            set
            {
                // Outside manual mode the write is discarded, but the change is still raised so a
                // bound field snaps back to the service's value. Northing, Elevation, Height and
                // CenterOffset follow the same pattern.
                if (Manual)
                {
                    _selectedSurveyStationService.X = value;
                }

                RaisePropertyChanged("Easting");
            }
        }

        public double Northing
        {
            get
            {
                return _selectedSurveyStationService.Y;
            }
            set
            {
                if (Manual)
                {
                    _selectedSurveyStationService.Y = value;
                }

                RaisePropertyChanged("Northing");
            }
        }

        public double Elevation
        {
            get
            {
                return _selectedSurveyStationService.Z;
            }
            set
            {
                if (Manual)
                {
                    _selectedSurveyStationService.Z = value;
                }

                RaisePropertyChanged("Elevation");
            }
        }

        public double Height
        {
            get
            {
                return _selectedSurveyStationService.Height;
            }
            set
            {
                if (Manual)
                {
                    _selectedSurveyStationService.Height = value;
                }

                RaisePropertyChanged("Height");
            }
        }

        public LocalSurveyStationModel.CenterLineSide CenterLine
        {
            get
            {
                return _selectedSurveyStationService.CenterLine;
            }
            set
            {
                if (!_loaded)
                {
                    return;
                }

                // Choosing a side counts as manual entry, so the mode switches first, which also
                // clears the selected station and the options.
                if (!Manual)
                {
                    Manual = true;
                }

                _selectedSurveyStationService.CenterLine = value;

                // Centre placement has no offset, so it is zeroed. The write takes effect because
                // Manual is now true.
                if (CenterLine == LocalSurveyStationModel.CenterLineSide.Center)
                {
                    CenterOffset = 0;
                }

                RaisePropertyChanged("CenterLine");

                // The three side flags and AllowOffsetChange are computed from CenterLine, so
                // their changes are raised here explicitly.
                RaisePropertyChanged("LeftOfCenter");
                RaisePropertyChanged("RightOfCenter");
                RaisePropertyChanged("IsCenterLine");
                RaisePropertyChanged("AllowOffsetChange");
            }
        }

        public bool IsCenterLine
        {
            get
            {
                return CenterLine == LocalSurveyStationModel.CenterLineSide.Center;
            }
            set
            {
                // False is ignored so that unchecking this flag in a radio-style control leaves
                // the side unchanged; only the newly checked flag sets it.
                if (value)
                {
                    CenterLine = LocalSurveyStationModel.CenterLineSide.Center;
                }
            }
        }

        public bool LeftOfCenter
        {
            get
            {
                return CenterLine == LocalSurveyStationModel.CenterLineSide.Left;
            }
            set
            {
                if (value)
                {
                    CenterLine = LocalSurveyStationModel.CenterLineSide.Left;
                }
            }
        }

        public bool RightOfCenter
        {
            get
            {
                return CenterLine == LocalSurveyStationModel.CenterLineSide.Right;
            }
            set
            {
                if (value)
                {
                    CenterLine = LocalSurveyStationModel.CenterLineSide.Right;
                }
            }
        }

        public bool AllowOffsetChange
        {
            get
            {
                return !IsCenterLine;
            }
        }

        public double CenterOffset
        {
            get
            {
                return _selectedSurveyStationService.CenterOffset;
            }
            set
            {
                if (Manual)
                {
                    _selectedSurveyStationService.CenterOffset = value;
                }

                RaisePropertyChanged("CenterOffset");
            }
        }

        public System.Windows.Input.ICommand SelectSurveyStationCommand { get; }

        public SurveyStationsViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                    IStoreProvider storeProvider, ISelectedSurveyStationService selectedSurveyStationService)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _selectedSurveyStationService = selectedSurveyStationService;

            RaisePropertyChanged("Northing");
            RaisePropertyChanged("Easting");
            RaisePropertyChanged("Elevation");
            RaisePropertyChanged("Height");
            RaisePropertyChanged("CenterLine");
            RaisePropertyChanged("CenterOffset");
            RaisePropertyChanged("IsCenterLine");
            RaisePropertyChanged("LeftOfCenter");
            RaisePropertyChanged("RightOfCenter");

            // The command argument is the Id of the station bound from an option.
            SelectSurveyStationCommand = new MvxCommand<Guid>(async (id) => await SelectSurveyStation(id));
        }

        /// <summary>
        /// Runs before Initialize with the navigation parameter, and Initialize reads _config
        /// expecting it to be set.
        /// </summary>
        public override void Prepare(SurveyStationsViewModelConfig config)
        {
            _config = config;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var localStations = await _storeProvider.Store.GetLocalSurveyStationsAsync(_config.CurrentWorkspaceId);

            if (_config.CurrentStationId != null)
            {
                Options = new List<SelectableSurveyStationViewModel>(
                    Map(localStations, _config.CurrentStationId.Value));
            }
            else
            {
                Options = new List<SelectableSurveyStationViewModel>(
                    Map(localStations, _config.CurrentStationName));
            }

            // _loaded must be set before Manual is assigned, or the Manual setter returns early.
            _loaded = true;
            Manual = _selectedSurveyStationService.SelectedSurveyStation == null;
            // SetProperty raises nothing when a value is unchanged, so every dependent property is
            // announced explicitly to refresh the view from the service.
            await UpdateProperties();
        }

        private async Task SelectSurveyStation(Guid id)
        {
            // Leaving manual mode does not clear the service's station; the loop and the lookup
            // below set the new one.
            Manual = false;

            foreach (var opt in Options)
            {
                opt.Selected = opt.SurveyStation.Id == id;
            }

            var station = Options.FirstOrDefault(x => x.SurveyStation.Id == id);

            // An id that matches no option leaves the previous selection in the service.
            if (station != null)
            {
                _selectedSurveyStationService.SelectedSurveyStation = station.SurveyStation;
            }

            await UpdateProperties();
        }

        private async Task UpdateProperties()
        {
            await RaisePropertyChanged("Manual");
            await RaisePropertyChanged("StationSelected");
            await RaisePropertyChanged("Northing");
            await RaisePropertyChanged("Easting");
            await RaisePropertyChanged("Elevation");
            await RaisePropertyChanged("Height");
            await RaisePropertyChanged("CenterLine");
            await RaisePropertyChanged("CenterOffset");
            await RaisePropertyChanged("IsCenterLine");
            await RaisePropertyChanged("LeftOfCenter");
            await RaisePropertyChanged("RightOfCenter");
        }

        private static IEnumerable<SelectableSurveyStationViewModel> Map(IEnumerable<LocalSurveyStationModel> items, Guid selectedStationId)
        {
            // The predicate compares each station's Id with the configured id.
            return items.Select(x => new SelectableSurveyStationViewModel(x, () => x.Id == selectedStationId));
        }

        private static IEnumerable<SelectableSurveyStationViewModel> Map(IEnumerable<LocalSurveyStationModel> items, string selectedStationName)
        {
            // Names are compared ignoring case under the invariant culture, so "Station A" and
            // "station a" match, and several stations sharing a name would all match.
            return items.Select(x => new SelectableSurveyStationViewModel(x, () =>
                    string.Equals(x.Name, selectedStationName, StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}
