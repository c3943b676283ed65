/*
 * Shows one stored multiband image and lets the user edit, delete or retake it, or open a details
 * or attributes side menu beside it. Prepare stores the image id. Initialize loads that image's
 * child images, and ViewAppearing loads the selected-image service, the multiband data and the
 * title on a background task. The edit, delete and retake commands share the IsNavigating flag, so
 * only one of them runs at a time. ShowDetails and ShowAttributes each navigate the side menu, and
 * each setup turns the other flag off so only one menu is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Effects;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Tools;
using Pribevel.Mobile.Core.Util;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// MvvmCross calls Prepare before Initialize and the view events, so _imageId is already set
    /// when those steps query the store with it.
    /// </summary>
    public class EnviViewModel : MvxNavigationViewModel<EnviViewModelParamters>
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private readonly IReplacePhoto _photoReplacer;
        private readonly IDialogService _dialogService;
        private readonly IEventService _eventService;
        private readonly ISelectedImageService _selectedImageService;
        private readonly IMemoryImageHelper _memoryImageHelper;
        private readonly IAlertMessage _alertMessage;

        /// <summary>
        /// Set only in Prepare and read by every store lookup and navigation below; before Prepare
        /// it is Guid.Empty.
        /// </summary>
        private Guid _imageId;
        private IMultibandImage _ENVIImage;
        /// <summary>
        /// Starts as an empty list, so code that reads it before Initialize finishes finds no
        /// children rather than null; Initialize replaces the whole list.
        /// </summary>
        private List<LocalImageModel> _OwnedImages = new List<LocalImageModel>();
        private string _title;
        /// <summary>
        /// Cleared by each navigation method when its work ends, whether the user confirmed or
        /// cancelled.
        /// </summary>
        private bool _isNavigating;

        /// <summary>
        /// A single instance is passed to all four tools, so they read and change the same
        /// settings.
        /// </summary>
        private readonly SharedToolSettings _sharedToolSettings;
        private PanTool _PanTool;
        private ZoomTool _ZoomTool;
        private DoubleTapTool _DoubleTapTool;
        private TouchEffectTool _TouchEffectTool;
                                              
        private bool _ShowOptions;
        private bool _ShowDetails;

        private SelectableMappingImageTypeViewModel _SelectedMappingImage;
        private SelectableMappingFeatureTypeViewModel _SelectedMappingFeatureType;

        private bool _ShowAttributes;

        public ICommand ToggleOptionsCommand { get; }

        public IMultibandImage ENVIImage
        {
            get => _ENVIImage;
            private set
            {
                // ENVIImage is set from the background task in LoadData, and the extra
                // notification asks bindings on "IsENVI" to re-read as well.
                SetProperty(ref _ENVIImage, value);
                // Update "Is" flags.
                RaisePropertyChanged("IsENVI");
            }
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsNavigating
        {
            get => _isNavigating;
            private set => SetProperty(ref _isNavigating, value);
        }

        public ICommand EditCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand ReTakePhotoCommand { get; }

        public ICommand EnableDetailsCommand { get; set; }

        public PanTool PanTool
        {
            get => _PanTool;
            set => SetProperty(ref _PanTool, value);
        }

        public ZoomTool ZoomTool
        {
            get => _ZoomTool;
            set => SetProperty(ref _ZoomTool, value);
        }

        public DoubleTapTool DoubleTapTool
        {
            get => _DoubleTapTool;
            set => SetProperty(ref _DoubleTapTool, value);
        }

        public TouchEffectTool TouchEffectTool
        {
            get => _TouchEffectTool;
            set => SetProperty(ref _TouchEffectTool, value);
        }

        public bool ShowOptions
        {
            get => _ShowOptions;
            set => SetProperty(ref _ShowOptions, value);
        }

        public bool ShowDetails
        {
            get => _ShowDetails;
            set
            {
                // Must be worked out before SetProperty, because afterwards the field already
                // equals value and the change would be lost.
                var changed = _ShowDetails != value;
                SetProperty(ref _ShowDetails, value);
                // Setup or clear runs only on a real change. Setting true while already true takes
                // the else branch and only reopens the drawer. Setting false while already false
                // does nothing.
                if (changed)
                {
                    if (ShowDetails)
                    {
                        SetupDetails();
                    }
                    else
                    {
                        ClearDetails();
                    }
                }
                else
                {
                    // ShowDetails was already visible, but we need to open the drawer.
                    if (ShowDetails)
                    {
                        // NOTE: I would usually expect OpenDrawer / CloseDrawer in the MasterDetailMenuPresenter to work OK, but there is some timing issue and the master
                        // menu refresh is a little glitchy, so we defer and call directly via the LayoutHandler.
                        MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
                    }
                }
            }
        }

        public SelectableMappingImageTypeViewModel SelectedMappingImage
        {
            get => _SelectedMappingImage;
            set => SetProperty(ref _SelectedMappingImage, value);
        }

        public SelectableMappingFeatureTypeViewModel SelectedMappingFeatureType
        {
            get => _SelectedMappingFeatureType;
            set => SetProperty(ref _SelectedMappingFeatureType, value);
        }

        public bool AllowMapping
        {
            get
            {
                // True only if the active profile has an imagery type whose name matches the
                // selected one, ignoring case, and that type holds an image type that matches the
                // selected image type and has at least one mapping. For example, profile "Survey"
                // with image type "Leaf" and two mappings gives true for selected "survey"/"LEAF".
                // A null anywhere in the chain gives false through the "== true" checks. Nothing
                // here raises a change notice, so ViewAppearing raises one after the image has
                // loaded.
                return _profileService?.ActiveProfile?.ImageryTypes?.Any(x => string.Equals(x?.Name, _selectedImageService.ImageryType?.Name, StringComparison.InvariantCultureIgnoreCase) &&
                                                                         x?.ImageTypes?.Any(y => string.Equals(y?.Name, _selectedImageService.ImageType?.Name, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                                 y?.Mappings?.Any() == true) == true) == true;
            }
        }

        public bool ShowAttributes
        {
            get => _ShowAttributes;
            set
            {
                // Same pattern as ShowDetails, but there is no else branch, so setting true again
                // has no effect.
                var changed = _ShowAttributes != value;
                SetProperty(ref _ShowAttributes, value);
                if (changed)
                {
                    if (ShowAttributes)
                    {
                        SetupAttributes();
                    }
                    else
                    {
                        ClearAttributes();
                    }
                }
            }
        }

        public EnviViewModel(
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            IProfileService profileService,
            IReplacePhoto photoReplacer,
            IDialogService dialogService,
            IEventService eventService,
            ISelectedImageService selectedImageService,
            IMemoryImageHelper memoryImageHelper,
            IAlertMessage alertMessage)
            : base(logProvider, navigationService)
        {
            // Setup tools.
            _sharedToolSettings = new SharedToolSettings();
            // All tools are built here, once for the life of the view model, and are then switched
            // on and off through Register and Deregister.
            _PanTool = new PanTool(_sharedToolSettings);
            _ZoomTool = new ZoomTool(_sharedToolSettings);
            _DoubleTapTool = new DoubleTapTool(_sharedToolSettings);
            // Only the touch-effect tool has multi-touch and pinch-to-zoom turned off; the pan,
            // zoom and double-tap tools keep their defaults.
            _TouchEffectTool = new TouchEffectTool(_sharedToolSettings)
            {
                AllowMultiTouch = false,
                AllowPinchToZoom = false
            };

            _storeProvider = storeProvider;
            _profileService = profileService;
            _photoReplacer = photoReplacer;
            _dialogService = dialogService;
            _selectedImageService = selectedImageService;
            _memoryImageHelper = memoryImageHelper;
            _alertMessage = alertMessage;
            _eventService = eventService;
            RaisePropertyChanged(() => SelectedMappingFeatureType);

            // Every command uses the same can-execute test, so none is offered while a navigation
            // or dialog started by another command is still pending.
            ToggleOptionsCommand = new MvxCommand(() => ShowOptions = !ShowOptions, () => !IsNavigating);
            EditCommand = new MvxCommand(async () => await EditPhoto(), () => !IsNavigating);
            DeleteCommand = new MvxCommand(async () => await DeletePhoto(), () => !IsNavigating);
            ReTakePhotoCommand = new MvxCommand(async () => await ReTakePhoto(), () => !IsNavigating);
            EnableDetailsCommand = new MvxCommand(() => EnableDetails(), () => !IsNavigating);
        }

        public override void Prepare(EnviViewModelParamters parameter)
        {
            // Only the id is kept here; the image itself is loaded later from the store.
            _imageId = parameter.ImageId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Asks the store for the images whose parent is this image and copies them into a new
            // list owned by this view model.
            var images = await _storeProvider.Store.GetImageChildrenAsync(_imageId);
            _OwnedImages = new List<LocalImageModel>(images);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Runs off the calling thread and is not awaited, so the view appears before its data.
            // The service must load first because AllowMapping and the title in LoadData read its
            // ImageryType and ImageType.
            Task.Run(async () =>
            {
                await _selectedImageService.LoadImageAsync(_imageId);
                await RaisePropertyChanged(() => AllowMapping);
                await LoadData();
            });
            // Subscribed on each appearance and removed in ViewDisappearing, so repeated appear
            // and disappear cycles never stack handlers.
            _TouchEffectTool.TouchActions += OnTouchActions;

            // Re-opens whichever side menu was on when the view left. If both flags are set,
            // details wins.
            if (ShowDetails)
            {
                SetupDetails();
            }
            else if (ShowAttributes)
            {
                SetupAttributes();
            }
            // Sends false while this view is visible; ViewDisappearing sends true again.
            _eventService.Publish(new MenuGestureMessage(this, false));
        }

        public override void ViewDisappearing()
        {
            _TouchEffectTool.TouchActions -= OnTouchActions;
            // Drops every event-service subscription held by this view model before the true
            // message is sent.
            _eventService.Unsubscribe(this);
            _eventService.Publish(new MenuGestureMessage(this, true));
            base.ViewDisappearing();
        }

        private void EnableDetails()
        {
            ShowDetails = true;
        }

        private async Task EditPhoto()
        {
            // Prevent concurrent navigation.
            if (IsNavigating)
            {
                return;
            }

            // Stays set until the edit navigation task completes, which blocks the other commands
            // for that time.
            IsNavigating = true;
            await NavigationService.Navigate<EditPhotoViewModel, Guid>(_imageId);
            IsNavigating = false;
        }

        private async Task DeletePhoto()
        {
            // Prevent concurrent navigation.
            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;
            // The result is true only when the user picks the "Delete" button.
            var confirmation = await _dialogService.OpenDialog(
                "Delete Photo?",
                "Are you sure you want to delete the selected photo?",
                "Delete",
                "Cancel");
            if (confirmation)
            {
                // The image is removed first, then the imagery depth for the user's target is
                // recalculated on the store without it, and only then is this view closed.
                await _storeProvider.Store.RemoveLocalImageByIdAsync(_imageId);
                var target = _profileService.UserSettings.Target;
                await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, target);
                await NavigationService.Close(this);
            }
            // Reached on cancel as well as after Close, so the commands become usable again if the
            // view stays open.
            IsNavigating = false;
        }

        private async Task ReTakePhoto()
        {
            // Prevent concurrent navigation.
            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;
            var confirmation = await _dialogService.OpenDialog(
                "Retake Photo?",
                "Are you sure you want to retake the selected photo?",
                "ReTake",
                "Cancel");

            if (confirmation)
            {
                // The capture target comes from the selected-image service, not from _imageId.
                var target = _selectedImageService.BuildImageryTarget();
                var photoReplaced = await _photoReplacer.ReplacePhoto(target, _storeProvider, _profileService);
                // The old image is removed only if ReplacePhoto reports success, so a cancelled or
                // failed capture keeps the original.
                if (photoReplaced)
                {
                    await _storeProvider.Store.RemoveLocalImageByIdAsync(_selectedImageService.ImageId);
                    // Reloads the service with the parameterless overload after the removal and
                    // before this view closes.
                    await _selectedImageService.LoadImageAsync();
                    await NavigationService.Close(this);
                }
            }
            IsNavigating = false;
        }

        private void OnTouchActions(object sender, IEnumerable<TouchActionEventArgs> args)
        {
            foreach (var a in args)
            {
                switch (a.Type)
                {
                    case TouchActionType.Pressed:
                    case TouchActionType.Moved:
                        break;
                }
            }
        }

        private async Task LoadData()
        {
            // Load Non-Proxy ENVI Image
            ENVIImage = await _storeProvider.Store.GetMultibandImageAsync(await _storeProvider.Store.GetLocalImageByIdAsync(_imageId));

            // Load Title
            var imageryType = _selectedImageService.ImageryType.Name;
            // The title is the helper's display name for the imagery and image type pair, then a
            // space, then the imagery name; for example "<type name> Plot 4".
            var imageType = _selectedImageService.ImageType.Name;
            Title = $"{MessageHelper.GetImageryTypeName(imageryType, imageType)} {_selectedImageService.ImageryName}";
        }


        /// <summary>
        /// Switching ShowAttributes off first keeps the two menus exclusive. If attributes was on,
        /// that triggers ClearAttributes, which navigates to MenuViewModel before the details menu
        /// is opened.
        /// </summary>
        private void SetupDetails()
        {
            // For some reason, this results in several calls to the ImageMenuDetailsViewModel's ViewAppearing so we defer until later.
            Task.Run(async () =>
            {
                ShowAttributes = false;
                // No settings are passed; the details menu takes what it needs elsewhere.
                var config = new ImageMenuDetailsViewModelConfig { };
                await NavigationService.Navigate<ImageMenuDetailsViewModel, ImageMenuDetailsViewModelConfig>(config);

                // Called after the navigation completes so the drawer opens with the details menu
                // already in it.
                MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
            });
        }

        private void ClearDetails()
        {
             // Hiding details puts the plain MenuViewModel back in the side menu. The navigation
             // task is not awaited, so the setter returns at once.
             NavigationService.Navigate<MenuViewModel>();   
        }
        
        private void SetupMapping()
        {
            ShowDetails = false;
            ShowAttributes = false;
            ClearMappingDrawing();
            
            Task.Run(async () =>
            {
                var customSettings = new ImageMenuMappingViewModelConfig();

                // Setup pickers 
                var imagesWithMetaDataMappings = _OwnedImages.Where(i=> i.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));
                foreach(var ownedImage in imagesWithMetaDataMappings)
                {
                    var metadataMapping = await ownedImage.MetaDataValues.DeserializeMetaDataValuesAsync(MappingMetadataSerializer.Current);

                    if (!customSettings.MappingImageTypes.Any(i=> string.Equals(i.ImageType, metadataMapping.ImageType, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        customSettings.MappingImageTypes.Add(new SelectableMappingImageTypeViewModel
                        {
                            Id = Guid.NewGuid(),
                            ImageType = metadataMapping.ImageType,
                            Rows = metadataMapping.Rows,
                            Columns = metadataMapping.Columns,
                            Name = metadataMapping.Name,
                            FeatureTypes = metadataMapping.FeatureTypes.Select(f => new SelectableMappingFeatureTypeViewModel
                            {
                                Id = Guid.NewGuid(),
                                Name = f.Name,
                                Colour = SkiaSharp.SKColor.Parse(f.Colour),
                                Selected = false
                            }).ToList(),
                            Selected = false
                        });
                    }
                }

                var profileMappingsForImageryType = _profileService?.ActiveProfile?.ImageryTypes?.Where(a => string.Equals(a.Name, _selectedImageService?.ImageryType?.Name ?? "", StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(a => a.ImageTypes.Where(b => string.Equals(b.Name, _selectedImageService?.ImageType?.Name ?? "", StringComparison.InvariantCultureIgnoreCase)))
                    .FirstOrDefault();
                if (profileMappingsForImageryType?.Mappings?.Any() == true)
                {
                    // Load mappings from the profile
                    foreach(var mapping in profileMappingsForImageryType.Mappings)
                    {
                        if (!customSettings.MappingImageTypes.Any(i=> string.Equals(i.ImageType, mapping.ImageType, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            customSettings.MappingImageTypes.Add(new SelectableMappingImageTypeViewModel
                            {
                                Id = Guid.NewGuid(),
                                ImageType = mapping.ImageType,
                                Rows = 1,
                                Columns = mapping.Columns,
                                Name = mapping.Name,
                                FeatureTypes = mapping.FeatureTypes.Select(f => new SelectableMappingFeatureTypeViewModel
                                {
                                    Id = Guid.NewGuid(),
                                    Name = f.Name,
                                    Colour = SkiaSharp.SKColor.Parse(f.Colour),
                                    Selected = false
                                }).ToList(),
                                Selected = false
                            });
                        }
                    }
                }

                await NavigationService.Navigate<ImageMenuMappingViewModel, ImageMenuMappingViewModelConfig>(customSettings);
                MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
            });
        }
        
        private void SetupMappingDrawing()
        {
            // NOTE: We need to remove the double tap so that pan and double tap can be used simultaneously.
            DoubleTapTool.Deregister();
            
            _PanTool.TouchPoints = 2;
            TouchEffectTool.Register();
        }

        private void ClearMappingDrawing()
        {
            DoubleTapTool.Register();
            _PanTool.TouchPoints = 1;
            TouchEffectTool.Deregister();
        }
        /// <summary>
        /// Mirror of SetupDetails, deferred for the same reason: switching ShowDetails off first
        /// may run ClearDetails before the attributes menu is shown.
        /// </summary>
        private void SetupAttributes()
        {
            // For some reason, this results in a sudden open / close of the details menu so we defer until later.
            Task.Run(async () =>
            {
                ShowDetails = false;
                // An empty config, as for the details menu.
                var config = new ImageMenuAttributesViewModelConfig {};
                await NavigationService.Navigate<ImageMenuAttributesViewModel, ImageMenuAttributesViewModelConfig>(config);
                // Reopens the drawer once the attributes menu has been navigated to.
                MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
            });
            
        }

        private void ClearAttributes()
        {
            // Like ClearDetails, this restores MenuViewModel without waiting for the navigation to
            // finish.
            NavigationService.Navigate<MenuViewModel>();   
        }
    }


}
