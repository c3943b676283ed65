/*
 * Lists the workspace and dataset pairs that the active profile may use, and returns the chosen
 * pair to the caller. Initialize takes every workspace not flagged Readonly from the store and
 * loads each one's datasets. For read-only profiles it keeps only the combinations named in the
 * profile's workspace list. The option matching the dataset id given to Prepare is preselected.
 * Picking an option closes the screen with its workspace and dataset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class DataSetsViewModelConfig
    {
        public Guid DatasetId { get; set; }
    }

    public class DataSetsViewModelResult
    {
        public LocalWorkspaceModel Workspace { get; set; }

        public LocalDatasetModel Dataset { get; set; }
    }

    public class DataSetsViewModel : MvxNavigationViewModel<DataSetsViewModelConfig, DataSetsViewModelResult>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private Guid _currentDatasetId;
        private List<DatasetViewModel> _options;
        private DatasetViewModel _selectedOption;

        public List<DatasetViewModel> Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        public DatasetViewModel SelectedOption
        {
            get => _selectedOption;
            set => SetProperty(ref _selectedOption, value);
        }

        public ICommand SelectDataSetCommand { get; }

        public DataSetsViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            IProfileService profileService)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _profileService = profileService;

            SelectDataSetCommand = new MvxCommand<Guid>(async id => await SelectDataSet(id));
        }

        public override void Prepare(DataSetsViewModelConfig config)
        {
            _currentDatasetId = config.DatasetId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var results = new List<DatasetViewModel>();
            var store = _storeProvider.Store;

            var workspaces = await store.GetLocalWorkspacesAsync();

            // A ReadOnly profile limits the choices to its listed workspace and dataset pairs.
            // Otherwise every dataset in each writable workspace is offered.
            var filterByProfile = _profileService.ActiveProfile.ReadOnly;
            var profileWorkspaces = _profileService.ActiveProfile.Workspaces;

            // Workspaces flagged Readonly are excluded in both branches. Names are compared
            // ignoring case, so "Survey" matches "SURVEY".
            var filteredWorkspaces = filterByProfile ? workspaces.Where(w => !w.Readonly && profileWorkspaces.Any(pw => string.Equals(w.Name, pw.WorkspaceName, StringComparison.InvariantCultureIgnoreCase)))
                : workspaces.Where(w => !w.Readonly);

            foreach (var workspace in filteredWorkspaces)
            {
                var datasets = await store.GetLocalDatasetsAsync(workspace.Id);
                // A dataset passes only when a single profile entry names both this workspace and
                // this dataset. For example, entries (W1,D1) and (W2,D2) allow D1 under W1 but not
                // D2 under W1.
                var filteredDatasets = filterByProfile ? datasets.Where(d => profileWorkspaces.Any(pw => string.Equals(workspace.Name, pw.WorkspaceName, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(d.Name, pw.DatasetName, StringComparison.InvariantCultureIgnoreCase))) : datasets;

                results.AddRange(filteredDatasets.Select(dataset => new DatasetViewModel(workspace, dataset)));
            }

            Options = results;
            // Null when no option has the incoming dataset id.
            SelectedOption = results.FirstOrDefault(x => x.DatasetId == _currentDatasetId);
        }

        private async Task SelectDataSet(Guid id)
        {
            // An id with no matching option leaves the screen open and sets SelectedOption to
            // null.
            var selected = Options.FirstOrDefault(x => x.DatasetId == id);
            if (selected != null)
            {
                await NavigationService.Close(this, new DataSetsViewModelResult
                {
                    Workspace = selected.Workspace,
                    Dataset = selected.Dataset
                });
            }
            // Runs after the close is awaited, including when a matching option was found.
            SelectedOption = selected;
        }
    }

    public class DatasetViewModel
    {
        public LocalWorkspaceModel Workspace { get; }
        public LocalDatasetModel Dataset { get; }

        /// <summary>
        /// The fallback labels cover a pair that is missing its workspace or dataset.
        /// </summary>
        public string WorkspaceName => Workspace?.Name ?? "No Workspace";
        public string DatasetName => Dataset?.Name ?? "No Dataset";

        /// <summary>
        /// A missing dataset gives Guid.Empty, which is also the id passed in when the caller has
        /// no dataset.
        /// </summary>
        public Guid DatasetId => Dataset?.Id ?? Guid.Empty;

        public DatasetViewModel(LocalWorkspaceModel workspace, LocalDatasetModel datset)
        {
            Workspace = workspace;
            Dataset = datset;
        }
    }
}
