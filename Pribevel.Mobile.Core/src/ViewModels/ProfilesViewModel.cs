/*
 * Loads every stored profile into selectable rows when the view model initializes, marking the row
 * whose id matches the service's active profile. On SelectProfileCommand it asks the profile
 * service to switch the active profile, then moves the selection mark to the chosen row. The rows
 * only hold flags; the service decides which profile is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Lists the stored profiles; tapping one makes it the active profile.
    /// </summary>
    public class ProfilesViewModel : MvxNavigationViewModel
    {
        private readonly IProfileService _profileService;

        private List<SelectableProfileViewModel> _profiles = new List<SelectableProfileViewModel>();
        public List<SelectableProfileViewModel> Profiles
        {
            get => _profiles;
            private set
            {
                SetProperty(ref _profiles, value);
                // HasErrors is computed from the list, so it has no change of its own to report;
                // replacing the list raises it too, so bindings re-read it.
                RaisePropertyChanged(() => HasErrors);
            }
        }

        /// <summary>
        /// True when any profile failed validation, which gives each row room for its message.
        /// </summary>
        public bool HasErrors => Profiles.Any(p => !p.IsValid);

        public IMvxAsyncCommand<Guid> SelectProfileCommand { get; }

        public ProfilesViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                                 IProfileService profileService) : base(logProvider, navigationService)
        {
            _profileService = profileService;

            SelectProfileCommand = new MvxAsyncCommand<Guid>(SelectProfile);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Null when no profile is active; then no id equals it and every row starts
            // unselected.
            var activeId = _profileService.ActiveProfile?.Id;
            var profiles = await _profileService.Manager.GetAllAsync(MobileProfileSerializer.Current);
            Profiles = profiles.Select(p => new SelectableProfileViewModel(p, p.Id == activeId)).ToList();
        }

        private async Task SelectProfile(Guid id)
        {
            // The rows change only after the service call completes, so if it throws, no mark
            // moves.
            await _profileService.ChangeActiveProfile(id);

            foreach (var item in Profiles)
            {
                item.Selected = item.Id == id;
            }
        }
    }
}
