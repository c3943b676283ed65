/*
 * Drives the main detail screen by copying the active target from the profile service's user
 * settings (dataset, collection, imagery type, image type, depths) into bound properties and by
 * exposing the images service's image list. Its commands change or delete the collection, change
 * the image type or camera mode, and act on single images. The collection and image-type changes
 * save user settings first and then call UpdateViewModelFromProfile, which queries the store again
 * only when cached ids differ. IsNavigating is the shared guard that keeps one navigation or
 * dialog open at a time. ViewAppearing adds the event subscriptions and ViewDisappearing removes
 * them.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Util;
using Pribevel.Store;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Mobile.Core.Helper;

namespace Pribevel.Mobile.Core.ViewModels
{
	public class MainDetailViewModel : MvxNavigationViewModel
	{
        /// <summary>
        /// Carries the index of the item to scroll to; ScrollToSelectedImage raises it on the main
        /// thread.
        /// </summary>
        private readonly MvxInteraction<Int32> _scrollToInteraction = new MvxInteraction<Int32>();
        public IMvxInteraction<Int32> ScrollToInteraction => _scrollToInteraction;

        #region Fields

        /// <summary>
        /// Cancels the delayed list refresh started by an orientation change; each change cancels
        /// and replaces it, so only the latest RefreshData run keeps going.
        /// </summary>
        private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        private readonly IStoreProvider _storeProvider;
		private readonly IProfileService _profileService;
        private readonly IReplacePhoto _photoReplacer;
		private readonly IImagesService _imagesService;
        private readonly IEventService _eventService;
        private readonly IDialogService _dialogService;

        private readonly PhotoTaker _photoTaker;

		/// <summary>
		/// _collection, _imageryType and _imageTypesProfile cache what UpdateViewModelFromProfile
		/// last loaded; comparing the target's ids against them decides whether the store is
		/// queried again.
		/// </summary>
		private LocalCollectionModel _collection;
		private LocalImageryTypeModel _imageryType;
		private MobileProfile _imageTypesProfile;

		/// <summary>
		/// Set when the target or photo button options are opened; while those options are shown,
		/// the next GoToSelectedTarget or EnableTakePhotoCommand call only clears the flag instead
		/// of closing them.
		/// </summary>
		private Boolean _BypassSelectedTarget;
		private Boolean _BypassTakePhoto;

        /// <summary>
        /// Keeps the images service handler and the message subscriptions from being added twice
        /// when the view appears again before it has disappeared.
        /// </summary>
        private Boolean _EventsRegistered;

        /// <summary>
        /// Set by ViewImage, so the next ViewAppearing scrolls to the selected image and then
        /// clears it.
        /// </summary>
        private Boolean _ViewingImage;
        #endregion

        #region Data bound fields

        private Boolean _hasDatset;
		private Boolean _hasCollection;

        private String _collectionName = String.Empty;
        private String _imageryTypeName = String.Empty;
        private String _imageTypeName = String.Empty;
        private String _imageryName = String.Empty;
        private MvxObservableCollection<LocalImageTypeModel> _imageTypes;

        private Double? _maxDepth;
        private Double? _startDepth;
        private Double? _endDepth;

        private ReadOnlyObservableCollection<ImageItemViewModel> _ImageItems;
        private Int32 _imageCount;

        private Boolean _isLoadingImages;

        private Boolean _isNavigating;

        private Boolean _showOptions;
        private Boolean _showPhotoButtonOptions;
        private Boolean _showTargetButtonOptions;

        private Boolean _isLandscape;

		#endregion

		#region Bound Propeties

        public Boolean HasDataSet
        {
            get => _hasDatset;
            set => SetProperty(ref _hasDatset, value);
        }

        public Boolean HasCollection
        {
            get => _hasCollection;
            set => SetProperty(ref _hasCollection, value);
        }

        public String CollectionName
        { 
            get { return _collectionName; } 
            set { SetProperty(ref _collectionName, value); }
        }

        public String ImageryTypeName
        { 
            get { return _imageryTypeName; } 
            set { SetProperty(ref _imageryTypeName, value); }
        }

        public String ImageTypeName
        { 
            get { return _imageTypeName; } 
            set { SetProperty(ref _imageTypeName, value); }
        }

        public String ImageryName
        { 
            get { return _imageryName; } 
            set { SetProperty(ref _imageryName, value); }
        }

        public MvxObservableCollection<LocalImageTypeModel> ImageTypes
        { 
            get { return _imageTypes; } 
            set { SetProperty(ref _imageTypes, value); }
        }

        /// <summary>
        /// The setter also notifies ShowMaxDepth and MaxDepthExceeded, which read MaxDepth;
        /// EditCollection relies on this because it sets only MaxDepth.
        /// </summary>
        public Double? MaxDepth
        {
            get => _maxDepth;
            private set
            {
                SetProperty(ref _maxDepth, value);
                RaisePropertyChanged(nameof(ShowMaxDepth));
                RaisePropertyChanged(nameof(MaxDepthExceeded));
            }
        }

        /// <summary>
        /// The StartDepth and EndDepth setters notify only themselves; the properties computed from
        /// them are notified separately at the end of UpdateViewModelFromProfile.
        /// </summary>
        public Double? StartDepth
        {
            get => _startDepth;
            private set { SetProperty(ref _startDepth, value); }
        }

        public Double? EndDepth
        {
            get => _endDepth;
            private set { SetProperty(ref _endDepth, value); }
        }

        /// <summary>
        /// True if either depth is set, e.g. StartDepth 0.5 with EndDepth null.
        /// </summary>
        public Boolean HasStartOrEndDepth => StartDepth != null || EndDepth != null;

        /// <summary>
        /// Needs both a maximum depth and an end depth; with MaxDepth 2 and EndDepth null it is
        /// false.
        /// </summary>
        public Boolean ShowMaxDepth => MaxDepth != null && EndDepth != null;

        /// <summary>
        /// True when the start depth has reached or passed the collection's maximum depth, for
        /// example MaxDepth 1.5 with StartDepth 1.5 or 2.
        /// </summary>
        public Boolean MaxDepthExceeded => MaxDepth != null && StartDepth != null && StartDepth >= MaxDepth;

        /// <summary>
        /// Normally holds the images service's collection; RefreshData sets it to null for a moment
        /// and then back.
        /// </summary>
        public ReadOnlyObservableCollection<ImageItemViewModel> ImageItems
        {
            get => _ImageItems;
            private set => SetProperty(ref _ImageItems, value);
        }

        public Int32 ImageCount
        {
            get => _imageCount;
            set => SetProperty(ref _imageCount, value);
        }

        public Boolean IsLoadingImages
        {
            get => _isLoadingImages;
            set => SetProperty(ref _isLoadingImages, value);
        }

        /// <summary>
        /// Set while a navigation or confirmation dialog is open and checked by the commands'
        /// can-execute and by each action method, so a second tap does nothing until it is cleared.
        /// </summary>
        public Boolean IsNavigating
        {
            get => _isNavigating;
            private set { SetProperty(ref _isNavigating, value); }
        }

        public Boolean ShowOptions
        {
            get => _showOptions;
            set => SetProperty(ref _showOptions, value);
        }

        public Boolean ShowPhotoButtonOptions
        {
            get => _showPhotoButtonOptions;
            set { SetProperty(ref _showPhotoButtonOptions, value); }
        }

        public Boolean ShowTargetButtonOptions
        {
            get => _showTargetButtonOptions;
            set { SetProperty(ref _showTargetButtonOptions, value); }
        }

        public Boolean IsLandscape
        {
            get => _isLandscape;
            set => SetProperty(ref _isLandscape, value);
        }

        #endregion

        #region Commands

        public ICommand TapOtherCommand { get; }
        public ICommand GoToSelectedTargetCommand { get; }
        public ICommand ToggleOptionsCommand { get; }
        public ICommand DeleteCollectionCommand { get; }
        public ICommand EditCollectionCommand { get; }
        public ICommand ChangeCollectionCommand { get; }
        public ICommand ShowPhotoButtonOptionsCommand { get; }
        public ICommand ChangeCameraModeCommand { get; }
        public ICommand EnableTakePhotoCommand { get; }
        public ICommand ShowTargetButtonOptionsCommand { get; }
        public ICommand ChangeImageTypeCommand { get; }

		#endregion

		public MainDetailViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IStoreProvider storeProvider,
			IProfileService profileService,
            IReplacePhoto photoReplacer,
			IImagesService imagesService,
            IEventService eventService,
            IDialogService dialogService) : base(logProvider, navigationService)
		{
			_storeProvider = storeProvider;
			_profileService = profileService;
            _photoReplacer = photoReplacer;
			_imagesService = imagesService;
            _eventService = eventService;
            _dialogService = dialogService;

			// The no-prompt camera initialiser does nothing here: this taker is only used for the
			// camera and gallery modes, which need no live camera view.
			_photoTaker = new PhotoTaker(() => Task.FromResult<Cameras.ICamera>(null), _storeProvider, _profileService);

			// Holds the service's own collection object; ImageCount is recomputed from it in
			// ImagesChanged and ViewAppearing.
			ImageItems = _imagesService.Images;

			TapOtherCommand = new MvxCommand(DisableShowOptions);

            GoToSelectedTargetCommand = new MvxCommand(async () => await GoToSelectedTarget(), NotNavigating);

            ToggleOptionsCommand = new MvxCommand(() => ShowOptions = !ShowOptions, NotNavigating);

	        // Deleting and editing also need a loaded collection; HasCollection is false after the
	        // collection is deleted or when the target's id finds none in the store.
	        DeleteCollectionCommand = new MvxCommand(async () => await DeleteCollection(), () => !IsNavigating && HasCollection);

	        EditCollectionCommand = new MvxCommand(async () => await EditCollection(), () => !IsNavigating && HasCollection);

	        // Has no can-execute; ChangeCollection checks HasDataSet and IsNavigating itself.
	        ChangeCollectionCommand = new MvxAsyncCommand(async () => await ChangeCollection());

			ShowPhotoButtonOptionsCommand = new MvxCommand(() =>
			{
				_BypassTakePhoto = true;
				// The ! applies to a nullable value and ?? supplies the rest: ReadOnly true hides
				// the options, while ReadOnly false or no active profile (null falls to true)
				// shows them.
				ShowPhotoButtonOptions = !_profileService?.ActiveProfile?.ReadOnly ?? true;
			});

			ChangeCameraModeCommand = new MvxCommand<String>(async (cameraMode) => await ChangeCameraMode(cameraMode));

			EnableTakePhotoCommand = new MvxCommand(() =>
			{
				// Acts only while the photo options are shown: the first call after
				// ShowPhotoButtonOptionsCommand clears the bypass flag, and a later one closes all
				// options.
				if (ShowPhotoButtonOptions)
				{
					if (_BypassTakePhoto)
						_BypassTakePhoto = false;
					else
						DisableShowOptions();
				};
			});

			ShowTargetButtonOptionsCommand = new MvxCommand(() =>
			{
				_BypassSelectedTarget = true;
                // A lifted comparison, so a null ImageTypes yields false; the options appear only
                // with two or more image types to choose from.
                ShowTargetButtonOptions = ImageTypes?.Count > 1;
			});

			ChangeImageTypeCommand = new MvxCommand<Guid>(
                async (imageTypeId) => await ChangeImageType(imageTypeId));
		}

		#region Event Handling

        /// <summary>
        /// Closes every options panel and resets both bypass flags, so the next tap on the target
        /// or photo button is handled normally.
        /// </summary>
        private void DisableShowOptions()
		{
			if (ShowOptions)
				ShowOptions = false;

			if (ShowTargetButtonOptions)
				ShowTargetButtonOptions = false;

			if (ShowPhotoButtonOptions)
				ShowPhotoButtonOptions = false;

			_BypassSelectedTarget = false;
			_BypassTakePhoto = false;
		}

        private Boolean NotNavigating() => !IsNavigating;

		#endregion

	    public override async Task Initialize()
        {
            await base.Initialize();

            await _imagesService.LoadImages();
            await UpdateViewModelFromProfile();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Each time the view appears, the menu page is navigated to and the target properties
            // are reloaded on the main thread, so target changes made elsewhere are shown.
            InvokeOnMainThread(async () =>
			{
				await NavigationService.Navigate<MenuViewModel>();
				await UpdateViewModelFromProfile();
			});

            // Reads the current orientation directly, because MainDisplayInfoChanged reports only
            // later changes.
            IsLandscape = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

            DeviceDisplay.MainDisplayInfoChanged += MainDisplayInfoChanged;

            UpdateImageCount();

            // Message handlers are marshalled to the main thread because they update bound
            // properties and navigate.
            if (!_EventsRegistered)
            {
                _imagesService.ImagesChanged += ImagesChanged;
                _eventService.Subscribe<ImageItemActionMessage>(this, (msg) => InvokeOnMainThread(async () => await OnImageItemAction(msg)));

                _eventService.Subscribe<ProfileDepthsUpdatedMessage>(this, (msg) => InvokeOnMainThread(async () => await OnProfileDepthsUpdated(msg)));
                
	                _EventsRegistered = true;
	            }

            // After a visit to the image viewer, scroll to the last added or selected image, then
            // clear the flag so a later appearing does not scroll.
            if (_ViewingImage)
			{
				ScrollToSelectedImage();

				_ViewingImage = false;
			}
		}

        public override void ViewDisappearing()
        {
            if (_EventsRegistered)
            {
                // Removes every event service subscription this instance holds, covering both
                // message types at once.
                _eventService.Unsubscribe(this);

                DeviceDisplay.MainDisplayInfoChanged -= MainDisplayInfoChanged;

                _imagesService.ImagesChanged -= ImagesChanged;

                _EventsRegistered = false;
            }

            base.ViewDisappearing();
		}

        private void MainDisplayInfoChanged(Object sender, DisplayInfoChangedEventArgs e)
        {
            var wasLandscape = IsLandscape;
            IsLandscape = e.DisplayInfo.Orientation == DisplayOrientation.Landscape;

            // Only a real orientation change restarts the refresh: portrait to landscape does, but
            // a display change that stays landscape does not. The old token is cancelled first so
            // a refresh still waiting in its delays stops.
            if (IsLandscape != wasLandscape)
            {
                _cancellationSource.Cancel();
                _cancellationSource = new CancellationTokenSource();
                RefreshData(_cancellationSource.Token);
            }
        }
		
        /// <summary>
        /// Runs on a thread pool task that clears ImageItems, waits 700 ms, restores the service's
        /// list, waits 500 ms more and then scrolls to the selected image. A cancelled token ends
        /// the run at the next delay, or stops it before it starts.
        /// </summary>
        private void RefreshData(CancellationToken token)
        {
            try
            {
                var _ = Task.Run(async () =>
                {
                    token.ThrowIfCancellationRequested();

                    ImageItems = null;

                    await Task.Delay(700, token);

                    ImageItems = _imagesService.Images;

                    await Task.Delay(500, token);

                    ScrollToSelectedImage();
                }, token);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Recomputes ImageCount, copies the target's depths and scrolls only when the count grew,
        /// e.g. from 4 to 5 after a photo is added but not from 5 to 4 after a delete.
        /// </summary>
        private void ImagesChanged(Object sender, EventArgs e)
        {
            var oldCount = ImageCount;
            UpdateImageCount();

            var target = _profileService.UserSettings.Target;

            StartDepth = target.StartDepth;
            EndDepth = target.EndDepth;

            if (oldCount < ImageCount)
                ScrollToSelectedImage();
        }

        /// <summary>
        /// A null list, as during RefreshData, counts as zero.
        /// </summary>
        private void UpdateImageCount()
        {
            ImageCount = ImageItems?.Count ?? 0;
        }
		
        /// <summary>
        /// Pulls the active target into the bound properties. Collection and imagery-type data are
        /// fetched from the store only when their ids differ from the cached models (the image
        /// types also when the active profile, which filters them, has changed), so repeated calls
        /// stay cheap.
        /// </summary>
        private async Task UpdateViewModelFromProfile()
		{
			var activeTarget = _profileService.UserSettings.Target;

			HasDataSet = activeTarget.DatasetTargetId != Guid.Empty;

			// While no collection is loaded, _collection?.Id is null and never equals a Guid, so
			// the store is queried on every call until a collection is found.
			if (activeTarget.CollectionTargetId != _collection?.Id)
			{
                _collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(activeTarget.CollectionTargetId);

                HasCollection = _collection != null;
                CollectionName = _collection?.Name;

                // With no collection this becomes null, which makes ShowMaxDepth and
                // MaxDepthExceeded false through the setter's notifications.
                MaxDepth = _collection?.GetMaxDepth();
			}

			// Looked up on every call, unlike the cached collection and imagery type.
			ImageTypeName = _storeProvider.Store.Lookups.Get(activeTarget.ImageTypeTargetId, "Start").Text;
			ImageryName = activeTarget.ImageryName;

			// The image type list is also rebuilt when the active profile object differs from the
			// one used last time, because a read-only profile narrows the list.
			if (activeTarget.ImageryTypeTargetId != _imageryType?.Id || _profileService.ActiveProfile != _imageTypesProfile)
			{
				_imageTypesProfile = _profileService.ActiveProfile;
				_imageryType = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(activeTarget.ImageryTypeTargetId);
				// Falls back to a fixed text when no imagery type is found.
				ImageryTypeName = _imageryType?.Name ?? "Here";

				var imageTypes = await _storeProvider.Store.GetLocalImageTypesAsync(activeTarget.ImageryTypeTargetId);

				var imageTypesProfile = _profileService.ActiveProfile.ImageryTypes;

				// A read-only profile keeps only the image types whose name appears, ignoring
				// case, under a profile imagery type named like the current one. For example, a
				// profile listing imagery type CORE with image type dry keeps a store type Dry
				// under Core and drops the others. Other profiles keep every type.
				var images = (_profileService.ActiveProfile.ReadOnly == true ? imageTypes.Where(
						it => imageTypesProfile.Any(
							pit => String.Equals(_imageryType?.Name, pit.Name, StringComparison.InvariantCultureIgnoreCase) 
								&& pit.ImageTypes.Any(piit => String.Equals(piit.Name, it.Name, StringComparison.InvariantCultureIgnoreCase))))
					: imageTypes);

				// Replaced by a new collection rather than edited in place, so bindings see a
				// single property change.
				ImageTypes = new MvxObservableCollection<LocalImageTypeModel>(images);
			}

			StartDepth = activeTarget.StartDepth;
			EndDepth = activeTarget.EndDepth;

			// HasStartOrEndDepth, ShowMaxDepth and MaxDepthExceeded are computed from the depths, so
			// they need their own notification after the depths change.
			await RaisePropertyChanged(nameof(HasStartOrEndDepth));
			await RaisePropertyChanged(nameof(ShowMaxDepth));
			await RaisePropertyChanged(nameof(MaxDepthExceeded));
			// ImageCount is not changed here; it is only notified again.
			await RaisePropertyChanged(nameof(ImageCount));
		}

        private async Task GoToSelectedTarget()
		{
			if (IsNavigating)
				return;

			// While the target options are shown this call does not navigate: right after
			// ShowTargetButtonOptionsCommand it only clears the bypass flag, and later it closes
			// the options.
			if (ShowTargetButtonOptions)
			{
				if (_BypassSelectedTarget)
				{
					_BypassSelectedTarget = false;
				}
				else
				{
					DisableShowOptions();
				}
			}
			else
			{
                // IsNavigating is cleared when Navigate returns, which re-enables the guarded
                // commands.
                IsNavigating = true;

                await NavigationService.Navigate<SelectedTargetViewModel>();

                IsNavigating = false;
            }
		}

		private async Task ChangeCollection()
		{
            // Needs a dataset because the search receives DatasetTargetId; the current collection
            // id, or Guid.Empty when none is loaded, is passed as SelectedId.
            if (HasDataSet && !IsNavigating)
            {
                IsNavigating = true;

                try
                {
                    var result = await NavigationService.Navigate<CollectionSearchViewModel, CollectionSearchConfig, LocalCollectionModel>(new CollectionSearchConfig()
                    {
                        DataSetId = _profileService.UserSettings.Target.DatasetTargetId,
                        SelectedId = _collection?.Id ?? Guid.Empty
                    });

                    // A null result changes nothing.
                    if (result != null)
                    {
                        // The save is awaited, so the depth increment and the refresh run against
                        // settings that hold the new collection id.
                        var target = _profileService.UserSettings.Target;

                        await _profileService.SaveUserSettings((settings) => settings.Target.CollectionTargetId = result.Id);

                        await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, target);

                        await UpdateViewModelFromProfile();
                    }
                }
                finally
                {
                    // Cleared in finally, so a failing navigation or save does not leave every
                    // guarded command blocked.
                    IsNavigating = false;
                }
            }
		}
		
		private async Task OnImageItemAction(ImageItemActionMessage msg)
		{
			// Unknown actions fall to default and are ignored; each handler does its own
			// IsNavigating check.
			switch (msg.Action)
			{
				case ImageItemActionMessage.ItemAction.Edit:
					await EditPhoto(msg.Id);
					break;
				case ImageItemActionMessage.ItemAction.Delete:
					await DeletePhoto(msg.Id);
					break;
				case ImageItemActionMessage.ItemAction.Retake:
					await ReTakePhoto(msg.Id);
					break;
                case ImageItemActionMessage.ItemAction.View:
					await ViewImage(msg.Id, msg.MimeType);
					break;
				default:
					break;
			}
		}

		private async Task OnProfileDepthsUpdated(ProfileDepthsUpdatedMessage message)
		{
            // Reloads the whole target, which ends by notifying the depth-derived properties
            // again.
            await UpdateViewModelFromProfile();
		}


        private async Task EditPhoto(Guid id)
        {
            if (!IsNavigating)
            {
                IsNavigating = true;

                await NavigationService.Navigate<EditPhotoViewModel, Guid>(id);

                IsNavigating = false;
            }
        }

        private async Task ViewImage(Guid id, String mimeType)
        {
            if (!IsNavigating)
            {   
                IsNavigating = true;

                _ViewingImage = true;

                // An exact, case-sensitive match: only image/envi opens EnviViewModel, and any
                // other type, including null, opens ImageViewModel.
                if (String.Equals("image/envi", mimeType))
                {
                    await NavigationService.Navigate<EnviViewModel, EnviViewModelParamters>(new EnviViewModelParamters() { ImageId = id });
                }
                else
                {
                    await NavigationService.Navigate<ImageViewModel, ImageViewModelParamters>(new ImageViewModelParamters() { ImageId = id });
                }

                IsNavigating = false;
            }
        }

        private async Task DeletePhoto(Guid id)
		{
            if (!IsNavigating)
            {
                IsNavigating = true;

	            // IsNavigating stays set while the dialog is open, so a second delete request is
	            // ignored.
	            var answer = await _dialogService.OpenDialog("Delete Photo?", "Are you sure you want to delete the selected photo?", "Delete", "Cancel");

	            // Only the store record is removed; this method does not edit the bound list.
	            if (answer)
	                await _storeProvider.Store.RemoveLocalImageByIdAsync(id);
				
				IsNavigating = false;
			}
		}

		private async Task ReTakePhoto(Guid id)
		{
            if (!IsNavigating)
            {
                IsNavigating = true;

                var answer = await _dialogService.OpenDialog("Retake Photo?", "Are you sure you want to retake the selected photo?", "ReTake", "Cancel");

                if (answer)
                {
                    // The image is reloaded from the store, and nothing happens if it no longer
                    // exists.
                    var image = await _storeProvider.Store.GetLocalImageByIdAsync(id);

                    if (image != null)
                    {
                        // The target is rebuilt from the image's own imagery and image type, not
                        // from the active target.
                        var target = image.Imagery.BuildImageryTarget(image.ImageTypeId);

                        var replaced = await _photoReplacer.ReplacePhoto(target, _storeProvider, _profileService);

                        // The old image is removed only after a successful replacement, so when
                        // ReplacePhoto returns false the original stays.
                        if (replaced)
                        {
                            await _storeProvider.Store.RemoveLocalImageByIdAsync(image.ImageId);
                        }
                    }
                }

                IsNavigating = false;
            }
		}

		private async Task DeleteCollection()
		{
            if (!IsNavigating)
            {
                ShowOptions = false;

			    IsNavigating = true;

			    try
			    {
					var confirmed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete Collection?", "Are you sure you want to delete the current collection and all its photos?", "Delete", "Cancel");

					if (confirmed)
					{
				        // Order matters: the list is cleared and the images removed before the
				        // collection, and both removals read CollectionTargetId from settings
				        // before the save below resets it to Guid.Empty.
				        _imagesService.Clear();

				        await _storeProvider.Store.RemoveLocalImagesByCollectionAsync(_profileService.UserSettings.Target.CollectionTargetId);

				        await _storeProvider.Store.RemoveLocalCollectionByIdAsync(_profileService.UserSettings.Target.CollectionTargetId);

						// Depths are cleared along with the collection id, so the reload that
						// follows shows no collection and no depths.
						await _profileService.SaveUserSettings((settings) => 
						{
							settings.Target.CollectionTargetId = Guid.Empty;
							settings.Target.StartDepth = null;
							settings.Target.EndDepth = null;
						});

				        await UpdateViewModelFromProfile();
				    }
				}
                finally
                {
                    IsNavigating = false;
				}
			}
		}

		private async Task EditCollection()
		{
			if (HasCollection && !IsNavigating)
			{
                ShowOptions = false;

			    IsNavigating = true;

			    try
			    {
					var result = await NavigationService.Navigate<EditCollectionViewModel, EditCollectionConfig, LocalCollectionModel>(new EditCollectionConfig()
					{
						CollectionId = _profileService.UserSettings.Target.CollectionTargetId,
						DataSetId = _profileService.UserSettings.Target.DatasetTargetId
					});

                    // Only the name and maximum depth are copied from the edited collection;
                    // _collection is not reassigned.
                    if (result != null)
                    {
                        CollectionName = result.Name;
						MaxDepth = result.GetMaxDepth();
					}
				}
                finally
                {
                    IsNavigating = false;
				}
			}
		}

		private async Task ChangeCameraMode(String cameraMode)
		{
			DisableShowOptions();

            // The options are closed even when this returns; a read-only profile, or no profile at
            // all, stops here without changing the profile or taking a photo.
            if (_profileService?.ActiveProfile?.ReadOnly ?? true)
                return;

			// Configure profile camera settings
			switch (cameraMode)
			{
				// Each mode sets its own flag and clears the other four, so afterwards exactly one
				// of the five listed flags is true. Any other mode string leaves the profile as it
				// is but still reaches TakePhotoAndSave with false.
				case "internalCamera":
					await _profileService.UpdateActiveProfile((profile) =>
					{
						profile.UseInternalCamera = true;
						profile.UseGoProCamera = false;
						profile.UseImageGallery = false;
						profile.UseInternalCameraNoPrompt = false;
						profile.UseNeoSpectraScanner = false;
					});

                    break;
				case "gallery":
					await _profileService.UpdateActiveProfile((profile) =>
					{
						profile.UseInternalCamera = false;
						profile.UseGoProCamera = false;
						profile.UseImageGallery = true;
						profile.UseInternalCameraNoPrompt = false;
						profile.UseNeoSpectraScanner = false;
					});

                    break;
			}

			// The internal camera takes this photo in place with the phone's camera (the embedded
			// camera needs its own page to be shown).
			await _photoTaker.TakePhotoAndSave(cameraMode == "internalCamera", null);
		}

		private async Task ChangeImageType(Guid imageTypeId)
		{
			DisableShowOptions();

			// oldTarget is read before the save and is passed to AutoIncrementImageryDepth, which
			// runs even when nothing was saved.
			var oldTarget = _profileService.UserSettings.Target;

			// Saves only when the imagery type or image type differs; picking the image type
			// already targeted under the same imagery type saves nothing.
			if (oldTarget.ImageryTypeTargetId != _imageryType?.Id || oldTarget.ImageTypeTargetId != imageTypeId)
			{
				await _profileService.SaveUserSettings((settings) =>
				{
					// With no imagery type loaded, Guid.Empty is stored.
					settings.Target.ImageryTypeTargetId = _imageryType?.Id ?? Guid.Empty;
					settings.Target.ImageTypeTargetId = imageTypeId;
				});
			}

            await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, oldTarget);

            await UpdateViewModelFromProfile();
		}

        private void ScrollToSelectedImage()
        {
            // The last added image takes priority over the selected one, and the last added id is
            // cleared either way, so a later scroll falls back to the selected item.
            var imageItem = ImageItems.FirstOrDefault(x => x.Id == _imagesService.LastImageAdded);
            
            if (imageItem == null)
                imageItem = ImageItems.FirstOrDefault(x => x.Selected);

            _imagesService.ClearLastImageAddedId();

            if (imageItem != null)
            {
                // The index comes from the same list the view binds to and is passed through the
                // interaction on the main thread.
                var index = ImageItems.IndexOf(imageItem);

                InvokeOnMainThread(() => _scrollToInteraction?.Raise(index));
            }
        }
    }
}
