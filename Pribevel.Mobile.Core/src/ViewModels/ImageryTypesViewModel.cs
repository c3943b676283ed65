/*
 * Lists each locally stored pairing of an imagery type with one of its image types for a dataset,
 * lets the user pick one, and returns that pairing to the caller. Prepare stores the config, and
 * Initialize then reads its dataset id and current ids to build Options and preselect a match.
 * When the active profile is read-only, both imagery types and image types are narrowed to names
 * the profile lists. Executing SelectImageryTypeCommand with a pairing closes this view model with
 * that pairing as its result.
 */
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ImageryTypesViewModel : MvxNavigationViewModel<ImageryTypesViewModelConfig, ImageryTypeViewModel>
    {

        /// <summary>
        /// Pribevel store.
        /// </summary>
        private readonly IStoreProvider _storeProvider;

        /// <summary>
        /// Profile service.
        /// </summary>
        private readonly IProfileService _profileService;

        /// <summary>
        /// Active config.
        /// </summary>
        private ImageryTypesViewModelConfig _config;

        /// <summary>
        /// Available imagery type options.
        /// </summary>
        private List<ImageryTypeViewModel> _options;
        /// <summary>
        /// Replaced as a whole list in Initialize rather than edited in place, so SetProperty
        /// raises one change notification for the new set.
        /// </summary>
        public List<ImageryTypeViewModel> Options
        {
            get
            {
                return _options;
            }
            set
            {
                SetProperty(ref _options, value);
            }
        }

        /// <summary>
        /// Currently selected option.
        /// </summary>
        private ImageryTypeViewModel _selectedOption;
        public ImageryTypeViewModel SelectedOption
        {
            get
            {
                return _selectedOption;
            }
            set
            {
                SetProperty(ref _selectedOption, value);
            }
        }

        public ICommand SelectImageryTypeCommand { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logProvider"></param>
        /// <param name="navigationService"></param>
        /// <param name="storeProvider"></param>
        /// <param name="profileService"></param>
        public ImageryTypesViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            IProfileService profileService)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _profileService = profileService;

            // The async lambda is awaited inside the command, so Execute returns before the
            // navigation close finishes.
            SelectImageryTypeCommand = new MvxCommand<ImageryTypeViewModel>(async item => { await SelectImageryType(item); });
        }

        /// <summary>
        /// Prepare the view config.
        /// </summary>
        /// <param name="config"></param>
        public override void Prepare(ImageryTypesViewModelConfig config)
        {
            // Initialize dereferences _config for the dataset id and current ids, so Prepare must
            // run first, as MvvmCross does before Initialize.
            _config = config;
        }

        /// <summary>
        /// Initialize the view.
        /// </summary>
        /// <returns></returns>
        public async override Task Initialize()
        {
            await base.Initialize();

            var items = new List<ImageryTypeViewModel>();

            // Filtering happens only for a read-only profile; otherwise every local imagery type
            // and image type for the dataset is offered.
            bool filterByProfile = _profileService.ActiveProfile.ReadOnly;
            var profileImageryTypes = _profileService.ActiveProfile.ImageryTypes;

            var imageryTypes = await _storeProvider.Store.GetLocalImageryTypesAsync(_config.DatasetId);
            if (filterByProfile)
            {
                // Names match case-insensitively under the invariant culture, so a profile entry
                // "Alpha" keeps a stored type named "alpha".
                imageryTypes = imageryTypes.Where(it => profileImageryTypes.Any(pit => string.Equals(pit.Name, it.Name, StringComparison.InvariantCultureIgnoreCase)));
            }

            foreach (var imageryType in imageryTypes)
            {
                // Image types are fetched one imagery type at a time, awaiting each store call in
                // turn.
                var imageTypes = await _storeProvider.Store.GetLocalImageTypesAsync(imageryType.Id);
                if (filterByProfile)
                {
                    // An image type survives only if some profile imagery type with the same name
                    // as the current imagery type lists an image type of the same name; any
                    // matching profile entry is enough.
                    imageTypes = imageTypes.Where(it => profileImageryTypes
                        .Any(pit => string.Equals(imageryType.Name, pit.Name, StringComparison.InvariantCultureIgnoreCase)
                            && pit.ImageTypes.Any(piit => string.Equals(piit.Name, it.Name, StringComparison.InvariantCultureIgnoreCase))));
                }

                // An imagery type left with no image types adds no option at all, so it never
                // appears in the list.
                items.AddRange(imageTypes.Select(imageType => new ImageryTypeViewModel(imageryType, imageType)));
            }

            Options = items;
            // Both ids must match for a preselection. If the config's pair is no longer present or
            // was filtered out, SelectedOption becomes null.
            SelectedOption = Options.FirstOrDefault(x => x.ImageryType?.Id == _config.CurrentImageryTypeId && x.ImageTypeId == _config.CurrentImageTypeId);
        }

        /// <summary>
        /// Select imagery type.
        /// </summary>
        /// <param name="item"></param>
        private async Task SelectImageryType(ImageryTypeViewModel item)
        {
            if (item != null)
            {
                // The chosen pairing becomes the navigation result awaited by whoever opened this
                // view model.
                await NavigationService.Close(this, item);
            }
            else
            {
                // A null item leaves the view open and clears the selection.
                SelectedOption = item;
            }
        }
    }

    /// <summary>
    /// One selectable pairing. Null members fall back to Guid.Empty ids and the placeholder names,
    /// so bindings always get a value.
    /// </summary>
    public class ImageryTypeViewModel
    {
        /// <summary>
        /// Imagery type.
        /// </summary>
        public LocalImageryTypeModel ImageryType { get; }

        /// <summary>
        /// Image type.
        /// </summary>
        public LocalImageTypeModel ImageType { get; }

        /// <summary>
        /// Imagery type id.
        /// </summary>
        public Guid ImageryTypeId { get { return ImageryType?.Id ?? Guid.Empty; } }

        /// <summary>
        /// Image type id.
        /// </summary>
        public Guid ImageTypeId { get { return ImageType?.Id ?? Guid.Empty; } }

        /// <summary>
        /// Imagery type name.
        /// </summary>
        public string ImageryTypeName { get { return ImageryType?.Name ?? "No Imagery Type"; } }

        /// <summary>
        /// Image type name.
        /// </summary>
        public string ImageTypeName { get { return ImageType?.Name ?? "No Image Type"; } }

        public ImageryTypeViewModel(LocalImageryTypeModel imageryType, LocalImageTypeModel imageType)
        {
            ImageryType = imageryType;
            ImageType = imageType;
        }
    }
}
