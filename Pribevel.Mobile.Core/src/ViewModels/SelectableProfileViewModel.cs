/*
 * Wraps a mobile profile as a list row, forwarding its id, name and validation state and adding a
 * bindable Selected flag.
 */
using System;
using Pribevel.Mobile.Core.Profiles;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// One row in the profile list.
    /// </summary>
    public class SelectableProfileViewModel : MvxNotifyPropertyChanged
    {
        public MobileProfile Profile { get; }

        public Guid Id => Profile.Id;

        public string Name => Profile.Name;

        public bool IsValid => Profile.IsValid;

        public string ValidationMessage => Profile.ValidationMessage;

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public SelectableProfileViewModel(MobileProfile profile, bool selected)
        {
            Profile = profile;
            // Set through the field so construction raises no PropertyChanged; ProfilesViewModel
            // passes whether this is the active profile.
            _selected = selected;
        }
    }
}
