/*
 * Runs a single-image screen. It loads the chosen image with its mapping and drawing data, and
 * switches between a details, mapping, scale or attributes side panel and three touch modes:
 * mapping, drawing and select. Touch batches from the touch effect tool go into a one-at-a-time
 * dataflow worker. The worker turns each press, move or release into a normalised image point and
 * passes it to every active helper, then copies that helper's result into Drawable. Panel and mode
 * changes come from commands and from event-service messages, which are subscribed in
 * ViewAppearing and all dropped in ViewDisappearing. The pan, zoom, double-tap and touch-effect
 * tools share one settings object, and each mode registers or deregisters them so gestures don't
 * compete.
 */
using Acr.UserDialogs;
using Pribevel.Mobile.Core.Drawables;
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
using Pribevel.Telemetry;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// The navigation parameter only carries an image id; Prepare stores it and ViewAppearing loads
    /// the image for it.
    /// </summary>
    public class ImageViewModel : MvxNavigationViewModel<ImageViewModelParamters>
    {
        #region Fields

        /// <summary>
        /// Read once per instance. On iOS the pan tool is fully deregistered while the touch effect
        /// tool takes over; on other platforms only its touch-point count changes.
        /// </summary>
        readonly bool _isIOS = Xamarin.Forms.Device.RuntimePlatform == Device.iOS;
        /// <summary>
        /// The mapping, scale and drawing helpers hold the working state. After each operation the
        /// view model copies their current image, scale or features into Drawable.
        /// </summary>
        readonly TouchHelperImageMapping _Mapping;
        readonly TouchHelperImageScale _Scale;
        readonly TouchHelperImageDrawing _Drawing;
        readonly IStoreProvider _storeProvider;
        readonly IProfileService _profileService;
        readonly IReplacePhoto _photoReplacer;
        readonly IDialogService _dialogService;
        readonly Pribevel.Utils.IEventService _eventService;
        readonly ISelectedImageService _selectedImageService;
        readonly IAlertMessage _alertMessage;
        /// <summary>
        /// A single settings instance is given to all four tools. HandleTouchAction reads its
        /// XOffset, YOffset and CurrentScale to normalise touches, so panning or zooming changes
        /// how later touches map onto the image.
        /// </summary>
        readonly SharedToolSettings _sharedToolSettings;
        /// <summary>
        /// Set in Prepare. It is used to load the image and its local record, to open the edit
        /// screen and to delete the photo.
        /// </summary>
        Guid _imageId;
        /// <summary>
        /// Configured for one batch at a time, in posting order. Awaited saves from one batch
        /// therefore finish before the next batch's moves are handled.
        /// </summary>
        readonly ActionBlock<IEnumerable<TouchActionEventArgs>> _Worker;
        PanTool _PanTool;
        ZoomTool _ZoomTool;
        DoubleTapTool _DoubleTapTool;
        TouchEffectTool _TouchEffectTool;
        string _title;
        /// <summary>
        /// Guards the edit, delete and retake flows against starting twice; each flow sets it on
        /// entry and clears it when done.
        /// </summary>
        bool _isNavigating;
        bool _ShowOptions;
        bool _ShowDetails;
        bool _CanUndo;
        bool _CanDelete;
        bool _ShowMappingHighlight;
        bool _IsMappingInteraction;
        bool _IsDrawingInteraction;
        bool _IsSelectInteraction;
        bool _ShowAttributes;

        #endregion

        #region Properties

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsNavigating
        {
            get { return _isNavigating; }
            private set { SetProperty(ref _isNavigating, value); }
        }

        public ICommand ToggleOptionsCommand { get; }

        public ICommand EditCommand { get; }

        public ICommand DeleteSelectedCommand { get; }

        public ICommand DeletePhotoCommand { get; }

        public ICommand ReTakePhotoCommand { get; }

        public ICommand EnableDetailsCommand { get; set; }

        public ICommand EnableMappingCommand { get; set; }

        public ICommand ToggleScaleCommand { get; set; }

        public ICommand EnableAttributesCommand { get; set; }

        /// <summary>
        /// The state the view draws from: image, overlay layer, grid, features, selection and scale
        /// are all written here by this class.
        /// </summary>
        public ImageViewDrawable Drawable { get; } = new ImageViewDrawable();

        #region Toolbar Items

        public ICommand UndoCommand { get; }

        #endregion

        #region Touch Effects

        public PanTool PanTool
        {
            get { return _PanTool; }
            set { SetProperty(ref _PanTool, value); }
        }

        public ZoomTool ZoomTool
        {
            get { return _ZoomTool; }
            set { SetProperty(ref _ZoomTool, value); }
        }

        public DoubleTapTool DoubleTapTool
        {
            get { return _DoubleTapTool; }
            set { SetProperty(ref _DoubleTapTool, value); }
        }

        public TouchEffectTool TouchEffectTool
        {
            get { return _TouchEffectTool; }
            set { SetProperty(ref _TouchEffectTool, value); }
        }



        public bool ShowOptions
        {
            get { return _ShowOptions; }
            set { SetProperty(ref _ShowOptions, value); }
        }

        /// <summary>
        /// The change is tested before SetProperty, because afterwards old and new would always
        /// match. Setting true while it is already true only re-shows the menu instead of
        /// navigating again.
        /// </summary>
        public bool ShowDetails
        {
            get { return _ShowDetails; }
            set
            {
                bool changed = _ShowDetails != value;
                SetProperty(ref _ShowDetails, value);
                if (changed)
                {
                    if (ShowDetails) { SetupDetails(); }
                    else { ClearDetails(); }
                }
                else
                {
                    if (ShowDetails) { MasterDetailHelper.ShowMasterDetailMenuIfNeeded(); } 
                }
            }
        }

        public bool CanUndo
        {
            get { return _CanUndo; }
            private set { SetProperty(ref _CanUndo, value); }
        }

        public bool CanDelete
        {
            get { return _CanDelete; }
            private set { SetProperty(ref _CanDelete, value); }
        }

        /// <summary>
        /// True when the active profile has an imagery type whose name matches the selected image's
        /// imagery type, case-insensitively. That type must hold an image type named like the
        /// selected image type, with at least one mapping whose type is "overlay". Any null along
        /// the chain gives false through the == true comparisons.
        /// </summary>
        bool ImageHasMappingImageType => _profileService?.ActiveProfile?.ImageryTypes?.Any(pit =>
        {
            return string.Equals(pit?.Name, _selectedImageService.ImageryType?.Name, StringComparison.InvariantCultureIgnoreCase)
                && pit?.ImageTypes?.Any(piit =>
                {
                    return string.Equals(piit?.Name, _selectedImageService.ImageType?.Name, StringComparison.InvariantCultureIgnoreCase)
                        && piit?.Mappings?.Any(x => string.Equals(x.MappingType, "overlay", StringComparison.InvariantCultureIgnoreCase)) == true;
                }) == true;
        }) == true;

        /// <summary>
        /// Same lookup as the overlay check, but it looks for a mapping of type "drawing".
        /// </summary>
        bool ImageHasDrawingImageType => _profileService?.ActiveProfile?.ImageryTypes?.Any(pit =>
        {
            return string.Equals(pit?.Name, _selectedImageService.ImageryType?.Name, StringComparison.InvariantCultureIgnoreCase)
                && pit?.ImageTypes?.Any(piit =>
                {
                    return string.Equals(piit?.Name, _selectedImageService.ImageType?.Name, StringComparison.InvariantCultureIgnoreCase)
                        && piit?.Mappings?.Any(x => string.Equals(x.MappingType, "drawing", StringComparison.InvariantCultureIgnoreCase)) == true;
                }) == true;
        }) == true;

        /// <summary>
        /// The profile may define overlay or drawing mappings, or the mapping helper may already
        /// hold mapping images. It depends on the selected image, so ViewAppearing raises it again
        /// once the image has loaded.
        /// </summary>
        public bool AllowMapping => ImageHasMappingImageType || ImageHasDrawingImageType || _Mapping.HasMappingImages;

        /// <summary>
        /// Backed by Drawable.ShowLayer rather than a field, so the change notification is raised
        /// by hand. Turning it on opens the mapping panel; turning it off clears mapping state and
        /// returns to the plain menu.
        /// </summary>
        public bool ShowMapping
        {
            get => Drawable.ShowLayer;
            set
            {
                bool changed = Drawable.ShowLayer != value;
                Drawable.ShowLayer = value;
                RaisePropertyChanged(() => ShowMapping);

                if (changed)
                {
                    if (ShowMapping) { SetupMapping(); }
                    else { ClearMapping(); }
                }
                else
                {
                    if (ShowMapping) { MasterDetailHelper.ShowMasterDetailMenuIfNeeded(); }
                }
            }
        }

        public bool ShowMappingHighlight
        {
            get { return _ShowMappingHighlight; }
            set
            {
                SetProperty(ref _ShowMappingHighlight, value);
            }
        }

        /// <summary>
        /// Entering mapping mode hands single-finger touches to the touch effect tool and turns off
        /// zoom and double-tap; leaving restores them. Only real changes run these, so repeated
        /// sets are harmless.
        /// </summary>
        public bool IsMappingInteraction
        {
            get { return _IsMappingInteraction; }
            set
            {
                bool changed = _IsMappingInteraction != value;
                SetProperty(ref _IsMappingInteraction, value);
                if (changed)
                {
                    if (IsMappingInteraction) { SetupMappingInteraction(); }
                    else { ClearMappingInteraction(); }
                }
            }
        }
                      
        /// <summary>
        /// Uses the same tool swap as mapping mode. Nothing here stops mapping and drawing modes
        /// being true together; the message handlers below set one false before enabling the other.
        /// </summary>
        public bool IsDrawingInteraction
        {
            get { return _IsDrawingInteraction; }
            set
            {
                bool changed = _IsDrawingInteraction != value;
                SetProperty(ref _IsDrawingInteraction, value);
                if (changed)
                {
                    if (IsDrawingInteraction) { SetupDrawingInteraction(); }
                    else { ClearDrawingInteraction(); }
                }
            }
        }

        /// <summary>
        /// Select mode keeps the pan tool registered but makes it ignore touches, and leaving it
        /// clears any drawing selection.
        /// </summary>
        public bool IsSelectInteraction
        {
            get { return _IsSelectInteraction; }
            set
            {
                bool changed = _IsSelectInteraction != value;
                SetProperty(ref _IsSelectInteraction, value);
                if (changed)
                {
                    if (IsSelectInteraction) { SetupSelectInteraction(); }
                    else { ClearSelectInteraction(); }
                }
            }
        }

        /// <summary>
        /// Backed by Drawable.ShowScale. Turning it on loads the ruler and opens the scale panel;
        /// turning it off gives pan and zoom back and returns to the menu.
        /// </summary>
        public bool ShowScale
        {
            get => Drawable.ShowScale;
            set
            {
                bool changed = Drawable.ShowScale != value;
                Drawable.ShowScale = value;
                RaisePropertyChanged(() => ShowScale);

                if (changed)
                {
                    if (ShowScale) { SetupScale(); }
                    else { ClearScale(); }
                }
            }
        }

        /// <summary>
        /// Like ShowDetails, setting true when already true only re-shows the menu.
        /// </summary>
        public bool ShowAttributes
        {
            get => _ShowAttributes;
            set
            {
                bool changed = _ShowAttributes != value;
                SetProperty(ref _ShowAttributes, value); 
                
                if (changed)
                {
                    if (ShowAttributes) { SetupAttributes(); }
                    else { ClearAttributes(); }
                }
                else
                {
                    if (ShowAttributes) { MasterDetailHelper.ShowMasterDetailMenuIfNeeded(); } 
                }
            }
        }

        #endregion Touch Effects

        #endregion

        #region Constructor 

        public ImageViewModel(
           IMvxLogProvider logProvider,
           IMvxNavigationService navigationService,
           IStoreProvider storeProvider,
           IProfileService profileService,
           IReplacePhoto photoReplacer,
           IDialogService dialogService,
           Pribevel.Utils.IEventService eventService,
           ISelectedImageService selectedImageService,
           IAlertMessage alertMessage)
           : base(logProvider, navigationService)
        {
            _sharedToolSettings = new SharedToolSettings();
            _PanTool = new PanTool(_sharedToolSettings);
            _ZoomTool = new ZoomTool(_sharedToolSettings);
            _DoubleTapTool = new DoubleTapTool(_sharedToolSettings);
            // Multi-touch is off and pinch-to-zoom is on for the touch effect tool used by the
            // mapping, drawing, select and scale modes.
            _TouchEffectTool = new TouchEffectTool(_sharedToolSettings)
            {
                AllowMultiTouch = false, 
                AllowPinchToZoom = true
            };

            _storeProvider = storeProvider;
            _profileService = profileService;
            _photoReplacer = photoReplacer;
            _dialogService = dialogService;
            _selectedImageService = selectedImageService;
            _alertMessage = alertMessage;
            _eventService = eventService;

            _Mapping = new TouchHelperImageMapping();
            _Scale = new TouchHelperImageScale();
            _Drawing = new TouchHelperImageDrawing();

            // Work Queue and Worker
            Func<IEnumerable<TouchActionEventArgs>, Task> work = async (args) =>
            {
                // Exceptions are logged and swallowed inside the delegate. An ActionBlock whose
                // delegate throws becomes faulted and would reject all later touch batches.
                try
                {
                    await HandleTouchAction(args);
                }
                catch (Exception ex)
                {
                    TelemetryLogger.Instance.LogException(ex);
                }
            };
            // A single degree of parallelism keeps helper state from being touched by two batches
            // at once.
            var options = new ExecutionDataflowBlockOptions { EnsureOrdered = true, MaxDegreeOfParallelism = 1 };
            _Worker = new ActionBlock<IEnumerable<TouchActionEventArgs>>(work, options);

            // ShowMenu
            ToggleOptionsCommand = new MvxCommand(() => { ShowOptions = !ShowOptions; }, () => !IsNavigating);
            // Each command's CanExecute returns false while IsNavigating is set, and each flow
            // also checks the flag itself on entry.
            EditCommand = new MvxCommand(async () => await EditPhoto(), () => !IsNavigating);
            DeletePhotoCommand = new MvxCommand(async () => await DeletePhoto(), () => !IsNavigating);
            DeleteSelectedCommand = new MvxCommand(async () => await DeleteFeature(), () => !IsNavigating);
            ReTakePhotoCommand = new MvxCommand(async () => await ReTakePhoto(), () => !IsNavigating);
            EnableDetailsCommand = new MvxCommand(() => EnableDetails(), () => !IsNavigating);
            EnableMappingCommand = new MvxCommand(() => EnableMapping(), () => !IsNavigating);
            ToggleScaleCommand = new MvxCommand(() => ToggleScale(), () => !IsNavigating);
            EnableAttributesCommand = new MvxCommand(() => EnableAttributes(), () => !IsNavigating);

            // Toolbar Items
            UndoCommand = new MvxCommand(async () => await Undo(), () => !IsNavigating);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Only the id is kept here; loading waits until the view appears.
        /// </summary>
        public override void Prepare(ImageViewModelParamters parameter)
        {
            _imageId = parameter.ImageId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Loading runs in an unawaited background task, so the subscriptions below are in place
        /// before the image finishes loading. The order inside matters: AllowMapping and LoadData
        /// both read the selected image service, which must be loaded first.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            Task.Run(async () =>
            {
                await _selectedImageService.LoadImageAsync(_imageId);
                await RaisePropertyChanged(() => AllowMapping);
                await LoadData();
            });

            // Subscribe to Selected Feature changes
            _Drawing.SelectedFeatureChanged += OnSelectedFeatureChanged;
            _TouchEffectTool.TouchActions += OnTouchActions;

            // Every handler is marshalled to the main thread, and all are registered with this
            // instance as owner. The single Unsubscribe(this) in ViewDisappearing removes them
            // together.
            _eventService.Subscribe<MappingUndoRedoStatusMessage>(this, (msg) => InvokeOnMainThread(() => { OnMappingUndoRedoStatus(msg); }));
            _eventService.Subscribe<MappingUndoMessage>(this, (msg) => InvokeOnMainThread(async () => { await Undo(); }));
            _eventService.Subscribe<MappingRedoMessage>(this, (msg) => InvokeOnMainThread(async () => { await Redo(); }));
            _eventService.Subscribe<ClearMappingImageTypeMessage>(this, (msg) => InvokeOnMainThread(async () => { await ClearMappingImageType(msg); }));

            _eventService.Subscribe<MappingImageTypeMessage>(this, (msg) => InvokeOnMainThread(async () => { await OnMappingImageTypeMessageAsync(msg); }));
            _eventService.Subscribe<MappingFeatureTypeMessage>(this, (msg) => InvokeOnMainThread(() => { OnMappingFeatureTypeMessage(msg); }));

            _eventService.Subscribe<DrawingImageTypeMessage>(this, (msg) => InvokeOnMainThread(async () => { await OnDrawingImageTypeMessageAsync(msg); }));
            _eventService.Subscribe<DrawingFeatureTypeMessage>(this, (msg) => InvokeOnMainThread(() => { OnDrawingFeatureTypeMessage(msg); }));

            _eventService.Subscribe<ScaleRulerLengthMessage>(this, (msg) => InvokeOnMainThread(async () => { await OnScaleRulerLengthMessage(msg); }));
        }

        /// <summary>
        /// ClearMapping first resets all mapping and drawing state and navigates the menu to its
        /// default. Then the panel that was active before is set up again, checked in the order
        /// details, mapping, scale, attributes.
        /// </summary>
        public override void ViewAppeared()
        {
            ClearMapping();
            base.ViewAppeared();
            if (this.ShowDetails) { SetupDetails(); }
            else if (this.ShowMapping) { SetupMapping(); }
            else if (this.ShowScale) { SetupScale(); }
            else if (this.ShowAttributes) { SetupAttributes(); }

            // Sent with false on appear and true on disappear, so the two calls form a pair around
            // the visible lifetime.
            _eventService.Publish<MenuGestureMessage>(new MenuGestureMessage(this, false));
        }

        /// <summary>
        /// Raised by the drawing helper. A null id clears both the highlighted feature and the
        /// ability to delete.
        /// </summary>
        private void OnSelectedFeatureChanged(Guid? id)
        {
            Drawable.SelectedFeatureId = id;

            if (id.HasValue) { CanDelete = true; }
            else { CanDelete = false; }
        }


        /// <summary>
        /// Setting IsMappingInteraction to false runs ClearMappingInteraction when mapping mode was
        /// active. This returns pan, zoom and double-tap to their normal registration before the
        /// view goes away.
        /// </summary>
        public override void ViewDisappearing()
        {
            _Drawing.SelectedFeatureChanged -= OnSelectedFeatureChanged;
            _TouchEffectTool.TouchActions -= OnTouchActions;
            _eventService.Unsubscribe(this);
            IsMappingInteraction = false;
            _eventService.Publish<MenuGestureMessage>(new MenuGestureMessage(this, true));
            base.ViewDisappearing();
        }

        /// <summary>
        /// The other panels are switched off first, so their clear steps run before the details
        /// panel is navigated to.
        /// </summary>
        private void EnableDetails()
        {
            ShowMapping = false;
            ShowScale = false;
            ShowAttributes = false;
            ShowDetails = true;
        }

        /// <summary>
        /// If AllowMapping is true the panel is shown and the other panels are closed. Otherwise
        /// show keeps the current ShowMapping value. For example, with nothing allowed and the
        /// panel hidden, show stays false, mapping mode is ended and ShowMapping is set to false
        /// again, which does nothing.
        /// </summary>
        private void EnableMapping()
        {
            var show = ShowMapping;
            if (AllowMapping) { show = true; }

            if (!show) { IsMappingInteraction = false; }
            else
            {
                ShowDetails = false;
                ShowScale = false;
                ShowAttributes = false;
            }

            ShowMapping = show;
        }

        /// <summary>
        /// Only switching on closes the other panels and ends mapping mode. Switching off just
        /// flips ShowScale, which runs ClearScale.
        /// </summary>
        private void ToggleScale()
        {
            if (!ShowScale)
            {
                ShowDetails = false;
                ShowMapping = false;
                ShowAttributes = false;
                IsMappingInteraction = false;
            }

            ShowScale = !ShowScale;
        }

        /// <summary>
        /// The same pattern as EnableDetails: other panels off first, then attributes on.
        /// </summary>
        private void EnableAttributes()
        {
            ShowDetails = false;
            ShowMapping = false;
            ShowScale = false;
            ShowAttributes = true;
        }
        #endregion
        #region Commands

        /// <summary>
        /// IsNavigating stays set while the edit screen's navigation is awaited, which blocks the
        /// other flows.
        /// </summary>
        private async Task EditPhoto()
        {
            if (!IsNavigating)
            {
                IsNavigating = true;
                await this.NavigationService.Navigate<EditPhotoViewModel, Guid>(_imageId);
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Does nothing without a selected feature. After deletion the helper's feature list is
        /// copied back so the removed feature disappears from Drawable.
        /// </summary>
        private async Task DeleteFeature()
        {
            if (Drawable.SelectedFeatureId.HasValue)
            {
                await _Drawing.DeleteFeatureAsync(Drawable.SelectedFeatureId.Value);
                Drawable.Features = _Drawing.DrawingFeatures;
            }
        }

        /// <summary>
        /// Runs only after the user confirms. It removes the local image, recomputes imagery depth
        /// for the user's current target, then closes this screen. IsNavigating is reset whether or
        /// not the user confirmed.
        /// </summary>
        private async Task DeletePhoto()
        {
            if (!IsNavigating)
            {
                IsNavigating = true;
                var res = await _dialogService.OpenDialog("Delete Photo?", "Are you sure you want to delete the selected photo?", "Delete", "Cancel");
                if (res)
                {
                    await _storeProvider.Store.RemoveLocalImageByIdAsync(_imageId);
                    var target = _profileService.UserSettings.Target;
                    await ImageryHelper.AutoIncrementImageryDepth(_storeProvider, _profileService, target);
                    await this.NavigationService.Close(this);
                }
                IsNavigating = false;
            }
        }

        /// <summary>
        /// The target is built from the selected image, so the replacement photo is tied to the
        /// same imagery. The old image is removed, and the screen closed, only when the replacement
        /// reports success.
        /// </summary>
        private async Task ReTakePhoto()
        {
            if (!IsNavigating)
            {
                IsNavigating = true;
                var res = await _dialogService.OpenDialog("Retake Photo?", "Are you sure you want to retake the selected photo?", "ReTake", "Cancel");
                if (res)
                {
                    var target = _selectedImageService.BuildImageryTarget();
                    var isSuccess = await _photoReplacer.ReplacePhoto(target, _storeProvider, _profileService);
                    if (isSuccess)
                    {
                        // Remove old image only if retake is successful
                        await _storeProvider.Store.RemoveLocalImageByIdAsync(_selectedImageService.ImageId);
                        await _selectedImageService.LoadImageAsync(Guid.Empty);
                        await this.NavigationService.Close(this);
                    }
                }
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Mapping mode is checked before drawing mode; when neither is active the message or
        /// command has no effect. The result is copied into Drawable after the helper finishes.
        /// </summary>
        private async Task Undo()
        {
            if (IsMappingInteraction)
            {
                await _Mapping.PerformUndoAsync();
                Drawable.LayerImage = _Mapping.MappingImage;
            }
            else if (IsDrawingInteraction)
            {
                await _Drawing.PerformUndoAsync();
                Drawable.Features = _Drawing.DrawingFeatures;
            }
        }

        /// <summary>
        /// Same precedence as Undo: mapping first, then drawing.
        /// </summary>
        private async Task Redo()
        {
            if (IsMappingInteraction)
            {
                await _Mapping.PerformRedoAsync();
                Drawable.LayerImage = _Mapping.MappingImage;
            }
            else if (IsDrawingInteraction)
            {
                await _Drawing.PerformRedoAsync();
                Drawable.Features = _Drawing.DrawingFeatures;
            }
        }

        /// <summary>
        /// The helper clears its mapping and the resulting image, which may be null, replaces the
        /// overlay layer.
        /// </summary>
        private async Task ClearMappingImageType(ClearMappingImageTypeMessage msg)
        {
            // Clear Mapping Image
            await _Mapping.ClearMapping();
            Drawable.LayerImage = _Mapping.MappingImage;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Raised by the touch effect tool; Post queues the batch and returns, and the work happens
        /// on the worker.
        /// </summary>
        private void OnTouchActions(object sender, IEnumerable<TouchActionEventArgs> args)
        {
            _Worker.Post(args);
        }

        /// <summary>
        /// Only press, move and release events are handled; any other event type is skipped. The
        /// point is normalised from the view's size and the shared offset and scale. Every active
        /// mode gets the same point in the order mapping, drawing, select, scale, so more than one
        /// handler can act on one touch.
        /// </summary>
        private async Task HandleTouchAction(IEnumerable<TouchActionEventArgs> args)
        {
            foreach (var arg in args)
            {
                if (arg.Type == TouchActionType.Pressed || arg.Type == TouchActionType.Moved || arg.Type == TouchActionType.Released)
                {
                    var width = _TouchEffectTool.View.Width;
                    var height = _TouchEffectTool.View.Height;
                    var normalisedPoint = Drawable.GetNormalisedPoint(arg.Location, width, height, _TouchEffectTool.SharedSettings.XOffset, _TouchEffectTool.SharedSettings.YOffset, _TouchEffectTool.SharedSettings.CurrentScale);

                    if (IsMappingInteraction)
                    {
                        // Mapping touches are ignored until a grid and a mapping image exist, and
                        // only once the touch has moved beyond the tolerance or ended.
                        if (Drawable.GridColumns != null && Drawable.GridRows != null && _Mapping.MappingImage != null && arg.BeyondTolerance)
                        {
                            try
                            {
                                await HandleMappingInteraction(arg, normalisedPoint);
                            }
                            catch (System.UnauthorizedAccessException)
                            {
                                // A permission failure while saving the mapping image is shown to
                                // the user and handling continues. Any other exception goes up to
                                // the worker delegate, which logs it.
                                _alertMessage.LongAlert("Insufficient permissions to save mapping image.");
                            }
                        }
                    }

                    if (IsDrawingInteraction)
                    {
                        await HandleDrawingInteractionAsync(arg, normalisedPoint);
                    }

                    if (IsSelectInteraction)
                    {
                        await HandleSelectInteractionAsync(arg, normalisedPoint);
                    }

                    if (ShowScale)
                    {
                        HandleScaleInteraction(arg, normalisedPoint);
                        // The ruler is saved only on release, so a drag writes once rather than on
                        // every move.
                        if (arg.Type == TouchActionType.Released) { await _Scale.SaveAsync(); }
                    }
                }
            }
        }

        /// <summary>
        /// Only the undo flag is kept; redo status in the message is not read here.
        /// </summary>
        private void OnMappingUndoRedoStatus(MappingUndoRedoStatusMessage msg)
        {
            CanUndo = msg.CanUndo;
        }

        /// <summary>
        /// Selecting a mapping image type loads its grid into Drawable and turns on the highlight.
        /// Deselecting clears the selection, hides the grid, ends mapping mode and falls back to
        /// select mode if a drawing image type is still selected. Either way the type is applied
        /// once more at the end. The grid is shown only when both Columns and Rows have values, and
        /// the helper's current image replaces the layer.
        /// </summary>
        private async Task OnMappingImageTypeMessageAsync(MappingImageTypeMessage msg)
        {
            if (msg?.MappingImageType?.Selected ?? false)
            {
                await _Mapping.ChangeMappingImageTypeAsync(msg.MappingImageType);
                Drawable.GridColumns = _Mapping.Columns;
                Drawable.GridRows = _Mapping.Rows;
                ShowMappingHighlight = true;
            }
            else
            {
                _Mapping.ClearSelected();
                await _Mapping.ChangeMappingImageTypeAsync(msg.MappingImageType);
                Drawable.GridColumns = null;
                Drawable.GridRows = null;
                IsMappingInteraction = false;
                ShowMappingHighlight = false;
                if (_Drawing.HasSelectedDrawingImageType) { IsSelectInteraction = true; }
            }

            await _Mapping.ChangeMappingImageTypeAsync(msg.MappingImageType);
            Drawable.ShowGrid = _Mapping.Columns.HasValue && _Mapping.Rows.HasValue;
            Drawable.LayerImage = _Mapping.MappingImage;
        }

        /// <summary>
        /// Selecting a mapping feature type clears the active drawing item and leaves select mode.
        /// Deselecting sets changed, so after the helper updates, select mode returns when a
        /// drawing image type is selected without a drawing feature type. Interaction modes turn on
        /// only while the mapping panel is shown.
        /// </summary>
        private void OnMappingFeatureTypeMessage(MappingFeatureTypeMessage msg)
        {
            var changed = false;
            if (msg?.MappingFeatureType?.Selected ?? false)
            {
                _Drawing.ClearActive();
                IsSelectInteraction = false;
                IsDrawingInteraction = ShowMapping && _Drawing.HasSelectedDrawingFeatureType;
            }
            else { changed = true; }

            _Mapping.ChangeMappingFeatureType(msg.MappingFeatureType);
            IsMappingInteraction = ShowMapping && _Mapping.HasSelectedMappingFeatureType;
            if (changed) { IsSelectInteraction = _Drawing.HasSelectedDrawingImageType && !_Drawing.HasSelectedDrawingFeatureType; }

            Drawable.GridColumns = _Mapping.Columns;
            Drawable.GridRows = _Mapping.Rows;
        }

        /// <summary>
        /// Features are shown only when the type is selected and the mapping panel is visible. For
        /// example, with ShowMapping false, Drawable.Features becomes null even for a selected
        /// type. Deselecting also drops the highlight unless a mapping image type is still
        /// selected.
        /// </summary>
        private async Task OnDrawingImageTypeMessageAsync(DrawingImageTypeMessage msg)
        {
            var show = ShowMapping;

            if (msg?.DrawingImageType?.Selected ?? false)
            {
                IsSelectInteraction = !_Drawing.HasSelectedDrawingFeatureType;
                ShowMappingHighlight = true;
            }
            else
            {
                IsSelectInteraction = false;
                show = false;
                _Drawing.ClearActive();
                if (!_Mapping.HasSelectedMappingImageType) { ShowMappingHighlight = false; }
            }

            await _Drawing.ChangeDrawingImageTypeAsync(msg.DrawingImageType);

            if (show) { Drawable.Features = _Drawing.DrawingFeatures; }
            else { Drawable.Features = null; }
        }

        /// <summary>
        /// Selecting a drawing feature type ends mapping mode, hides the grid and leaves select
        /// mode before drawing mode is evaluated. Deselecting goes back to select mode while a
        /// drawing image type is still selected.
        /// </summary>
        private void OnDrawingFeatureTypeMessage(DrawingFeatureTypeMessage msg)
        {
            if (msg?.DrawingFeatureType?.Selected ?? false)
            {
                _Mapping.ClearActive();
                IsMappingInteraction = false;
                Drawable.GridColumns = null;
                Drawable.GridRows = null;
                IsSelectInteraction = false;
                _Drawing.ChangeDrawingFeatureType(msg.DrawingFeatureType);
                IsDrawingInteraction = ShowMapping && _Drawing.HasSelectedDrawingFeatureType;
            }
            else
            {
                _Drawing.ChangeDrawingFeatureType(msg.DrawingFeatureType);
                IsDrawingInteraction = ShowMapping && _Drawing.HasSelectedDrawingFeatureType;
                IsSelectInteraction = _Drawing.HasSelectedDrawingImageType;
            }
        }

        /// <summary>
        /// Lengths of zero or below are ignored. The new length is written onto the shown scale
        /// before the helper recomputes the world scale, and the recomputed scale is then shown and
        /// saved.
        /// </summary>
        private async Task OnScaleRulerLengthMessage(ScaleRulerLengthMessage msg)
        {
            if (msg.RulerLength > 0)
            {
                Drawable.Scale.RulerLength = msg.RulerLength;
                _Scale.UpdateWorldScale();
                Drawable.Scale = _Scale.Scale;
                await _Scale.SaveAsync();
            }
        }

        #endregion

        /// <summary>
        /// Both helpers load before the title and feature types are read from them. The image is
        /// fetched through its local record by id, and the layer is reset so no overlay shows until
        /// a mapping image type is chosen.
        /// </summary>
        private async Task LoadData()
        {
            await _Mapping.LoadData();
            await _Drawing.LoadData();

            Title = $"{MessageHelper.GetImageryTypeName(_selectedImageService.ImageryType.Name, _selectedImageService.ImageType.Name)} {_selectedImageService.ImageryName}";
            Drawable.FeatureTypes = _Drawing.FeatureTypes;
            Drawable.Image = await _storeProvider.Store.GetMultibandImageAsync(
                    await _storeProvider.Store.GetLocalImageByIdAsync(_imageId));
            Drawable.LayerImage = null;
        }


        /// <summary>
        /// Called from the ShowDetails setter without being awaited, so the setter returns before
        /// navigation completes. ClearMapping navigates to the plain menu before the details panel
        /// replaces it.
        /// </summary>
        private async Task SetupDetails()
        {
            ClearMapping();
            ShowMapping = false;
            ShowAttributes = false;
            await this.NavigationService.Navigate<ImageMenuDetailsViewModel, ImageMenuDetailsViewModelConfig>(new ImageMenuDetailsViewModelConfig());
            MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
        }

        /// <summary>
        /// Returns the side menu to its default view.
        /// </summary>
        private void ClearDetails()
        {
            this.NavigationService.Navigate<MenuViewModel>();
        }

        /// <summary>
        /// Builds the mapping panel's choices on a background task. Image types from stored mapping
        /// images come first, deduplicated by image type ignoring case. The profile's overlay and
        /// drawing mappings are added only for image types not already listed, so stored metadata
        /// wins over the profile for the same type.
        /// </summary>
        private void SetupMapping()
        {
            ShowDetails = false;
            ShowScale = false;
            ShowAttributes = false;
            ClearMappingInteraction();
            Task.Run(async () =>
            {
                var config = new ImageMenuMappingViewModelConfig();
                foreach (var image in _Mapping.GetMappingImages())
                {
                    var metadataMapping = await image.MetaDataValues.DeserializeMetaDataValuesAsync(MappingMetadataSerializer.Current);
                    if (!config.MappingImageTypes.Any(i => string.Equals(i.ImageType, metadataMapping.ImageType, System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        config.MappingImageTypes.Add(new SelectableMappingImageTypeViewModel
                        {
                            Id = Guid.NewGuid(),
                            ImageType = metadataMapping.ImageType,
                            Rows = metadataMapping.Rows,
                            Columns = metadataMapping.Columns,
                            Name = metadataMapping.Name,
                            FeatureTypes = metadataMapping.FeatureTypes.Select(f =>
                            new SelectableMappingFeatureTypeViewModel
                            {
                                Id = Guid.NewGuid(),
                                Name = f.Name,
                                Colour = SkiaSharp.SKColor.Parse(f.Colour),
                                Selected = false,
                            }).ToList(),
                            Selected = false,
                        });
                    }
                }

                // Finds the first profile image type matching the selected imagery type and image
                // type names, ignoring case. A missing name is compared as "", and a missing chain
                // leaves mapping null, so both profile loops below are skipped.
                var mapping = _profileService?.ActiveProfile?.ImageryTypes
                    ?.Where(a => string.Equals(a.Name, _selectedImageService?.ImageryType?.Name ?? "", System.StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(a => a.ImageTypes.Where(b => string.Equals(b.Name, _selectedImageService?.ImageType?.Name ?? "", System.StringComparison.InvariantCultureIgnoreCase))).FirstOrDefault();

                if (mapping?.Mappings?.Any(x => string.Equals(x.MappingType, "overlay", System.StringComparison.InvariantCultureIgnoreCase)) == true)
                {
                    foreach (var o in mapping.Mappings.Where(x => string.Equals(x.MappingType, "overlay", System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (!config.MappingImageTypes.Any(i => string.Equals(i.ImageType, o.ImageType, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Rows are derived from columns and the image's aspect ratio, rounded
                            // down. For example, 12 columns at ratio 1.5 gives 8 rows, and 10
                            // columns at 1.333 gives 7.5, floored to 7. Zero or negative columns
                            // give 0 rows.
                            config.MappingImageTypes.Add(new SelectableMappingImageTypeViewModel
                            {
                                Id = Guid.NewGuid(),
                                ImageType = o.ImageType,
                                Columns = o.Columns,
                                Rows = o.Columns > 0 ? Convert.ToInt32(Math.Floor(o.Columns / Drawable.AspectRatio)) : 0, 
                                Name = o.Name,
                                FeatureTypes = o.FeatureTypes.Select(f => 
                                new SelectableMappingFeatureTypeViewModel
                                {
                                    Id = Guid.NewGuid(),
                                    Name = f.Name,
                                    Colour = SkiaSharp.SKColor.Parse(f.Colour),
                                    Selected = false,
                                }).ToList(),
                                Selected = false,
                            });;
                        }
                    }
                }

                if (mapping?.Mappings?.Any(x => string.Equals(x.MappingType, "drawing", System.StringComparison.InvariantCultureIgnoreCase)) == true)
                {
                    foreach (var o in mapping.Mappings.Where(x => string.Equals(x.MappingType, "drawing", System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (!config.DrawingImageTypes.Any(i => string.Equals(i.ImageType, o.ImageType, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Drawing types carry a shape type for each feature type and no grid
                            // size, unlike overlay types.
                            config.DrawingImageTypes.Add(new SelectableDrawingImageTypeViewModel
                            {
                                Id = Guid.NewGuid(),
                                ImageType = o.ImageType,
                                Name = o.Name,
                                FeatureTypes = o.FeatureTypes.Select(f => 
                                new SelectableDrawingFeatureTypeViewModel
                                {
                                    Id = Guid.NewGuid(),
                                    Name = f.Name,
                                    ShapeType = f.ShapeType,
                                    Colour = SkiaSharp.SKColor.Parse(f.Colour),
                                    Selected = false,
                                }).ToList(),
                                Selected = false,
                            });;
                        }
                    }
                }

                // show ImageMenuMappingView as detail
                await this.NavigationService.Navigate<ImageMenuMappingViewModel, ImageMenuMappingViewModelConfig>(config);
                // Runs after navigation, so the menu is shown with the mapping panel already in
                // place.
                MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
            });
        }

        /// <summary>
        /// Drops the mapping image and every mapping and drawing selection. Because the mapping
        /// selection is cleared first, mapping mode normally ends here, and drawing and select
        /// modes are always ended. The layer and grid are hidden and the menu is reset.
        /// </summary>
        private void ClearMapping()
        {
            ClearMappingInteraction();
            _Mapping.ClearMappingImage();
            _Mapping.ClearSelected();
            _Drawing.ClearSelected();
            ShowMappingHighlight = false;
            IsMappingInteraction = ShowMapping && _Mapping.HasSelectedMappingFeatureType;
            IsDrawingInteraction = false;
            IsSelectInteraction = false;
            Drawable.LayerImage = null;
            Drawable.ShowGrid = false;
            this.NavigationService.Navigate<MenuViewModel>();
        }

        /// <summary>
        /// Pan needs two fingers so that one finger reaches the touch effect tool. On iOS pan is
        /// removed entirely; zoom and double-tap are removed on every platform.
        /// </summary>
        private void SetupMappingInteraction()
        {
            DoubleTapTool.Deregister();
            _PanTool.TouchPoints = 2;
            if (_isIOS) { PanTool.Deregister(); }

            ZoomTool.Deregister();
            TouchEffectTool.Register();
        }

        /// <summary>
        /// Reverses SetupMappingInteraction and also clears the mapping helper's in-progress
        /// interaction.
        /// </summary>
        private void ClearMappingInteraction()
        {
            _Mapping.ClearInteraction();
            DoubleTapTool.Register();
            _PanTool.TouchPoints = 1;
            if (_isIOS) { PanTool.Register(); }

            TouchEffectTool.Deregister();
            ZoomTool.Register();
        }

        /// <summary>
        /// Uses the same tool arrangement as mapping mode, so one-finger touches draw.
        /// </summary>
        private void SetupDrawingInteraction()
        {
            DoubleTapTool.Deregister();
            _PanTool.TouchPoints = 2;
            if (_isIOS) { PanTool.Deregister(); }

            ZoomTool.Deregister();
            TouchEffectTool.Register();
        }

        /// <summary>
        /// Restores single-finger pan, zoom and double-tap after drawing mode.
        /// </summary>
        private void ClearDrawingInteraction()
        {
            _Mapping.ClearInteraction();
            DoubleTapTool.Register();
            _PanTool.TouchPoints = 1;
            if (_isIOS) { PanTool.Register(); }

            TouchEffectTool.Deregister();
            ZoomTool.Register();
        }

        /// <summary>
        /// Unlike the other modes, zoom and double-tap stay registered. Pan stays registered too,
        /// but set to ignore touches so taps go to selection.
        /// </summary>
        private void SetupSelectInteraction()
        {
            TouchEffectTool.Register();
            PanTool.IgnoreTouch = true;
        }

        /// <summary>
        /// Clears the drawing selection, which also drives OnSelectedFeatureChanged through the
        /// helper's event.
        /// </summary>
        private void ClearSelectInteraction()
        {
            PanTool.IgnoreTouch = false;
            _Mapping.ClearInteraction();
            _Drawing.ClearSelection();
            TouchEffectTool.Deregister();
        }

        /// <summary>
        /// Touches that don't map to a point on the image are ignored.
        /// </summary>
        private async Task HandleMappingInteraction(TouchActionEventArgs arg, Point? normalisedPoint)
        {
            if (!normalisedPoint.HasValue) { return; }

            await _Mapping.HandleMappingInteractionAsync(arg.Type, normalisedPoint);
            Drawable.LayerImage = _Mapping.MappingImage;
        }

        /// <summary>
        /// Events without both a start and a last location are skipped, as well as points outside
        /// the image.
        /// </summary>
        private async Task HandleDrawingInteractionAsync(TouchActionEventArgs arg, Point? normalisedPoint)
        {
            if (!arg.StartLocation.HasValue || !arg.LastLocation.HasValue) { return; }
            if (!normalisedPoint.HasValue) { return; }

            await _Drawing.HandleDrawingInteractionAsync(arg.Type, normalisedPoint);

            Drawable.Features = _Drawing.DrawingFeatures;
        }

        /// <summary>
        /// Tap handling is passed to the drawing helper, and the features are copied back so a
        /// changed selection is redrawn.
        /// </summary>
        private async Task HandleSelectInteractionAsync(TouchActionEventArgs arg, Point? normalisedPoint)
        {
            if (!arg.StartLocation.HasValue || !arg.LastLocation.HasValue) { return; }
            if (!normalisedPoint.HasValue) { return; }

            await _Drawing.HandleSelectInteractionAsync(arg.Type, normalisedPoint);

            Drawable.Features = _Drawing.DrawingFeatures;
        }

        /// <summary>
        /// The scale is cleared until the background load finishes. The default ruler length falls
        /// back to 1 when no profile is active. Pan on iOS and zoom are removed straight away,
        /// before the load completes.
        /// </summary>
        private void SetupScale()
        {
            TouchEffectTool.Register();
            Drawable.Scale = null;
            Task.Run(async () =>
            {
                var scale = await _selectedImageService.GetMetaDataAsync<ImageScaleMetadata>(ImageScaleMetadataSerializer.Current);
                _Scale.LoadData(scale, _profileService?.ActiveProfile?.DefaultRulerLength ?? 1D, Drawable.ImagePixelWidth, Drawable.ImagePixelHeight, Drawable.AspectRatio);
                Drawable.Scale = _Scale.Scale;
                // A ruler never moved is stored at the points it is shown at, as a drag stores it.
                if (scale?.References?.Count != 2)
                {
                    await _Scale.SaveAsync();
                }

                // The panel is opened with the loaded ruler length and the image's pixel size.
                await this.NavigationService.Navigate<ImageMenuScaleViewModel, ImageMenuScaleViewModelConfig>(new ImageMenuScaleViewModelConfig
                {
                    RulerLength = Drawable.Scale.RulerLength,
                    ImagePixelWidth = Drawable.ImagePixelWidth,
                    ImagePixelHeight = Drawable.ImagePixelHeight
                });
            });

            if (_isIOS) { PanTool.Deregister(); }
            ZoomTool.Deregister();
        }

        /// <summary>
        /// Gives pan and zoom back and resets the menu; the saved scale is left as it is.
        /// </summary>
        private void ClearScale()
        {
            TouchEffectTool.Deregister();
            if (_isIOS) { PanTool.Register(); }
            ZoomTool.Register();
            this.NavigationService.Navigate<MenuViewModel>();
        }

        /// <summary>
        /// Uses the same location checks as drawing; the helper's updated scale is copied into
        /// Drawable after every event.
        /// </summary>
        private void HandleScaleInteraction(TouchActionEventArgs arg, Point? normalisedPoint)
        {
            if (!arg.StartLocation.HasValue || !arg.LastLocation.HasValue) { return; }
            if (!normalisedPoint.HasValue) { return; }

            _Scale.HandleScaleInteraction(arg.Type, normalisedPoint);
            Drawable.Scale = _Scale.Scale;
        }

        /// <summary>
        /// The other panels are switched off inside the background task, before navigating to the
        /// attributes panel.
        /// </summary>
        private void SetupAttributes()
        {
            Task.Run(async () =>
            {
                ShowMapping = false;
                ShowScale = false;
                ShowDetails = false;
                var config = new ImageMenuAttributesViewModelConfig();
                await this.NavigationService.Navigate<ImageMenuAttributesViewModel, ImageMenuAttributesViewModelConfig>(config);
                MasterDetailHelper.ShowMasterDetailMenuIfNeeded();
            });
        }

        /// <summary>
        /// Returns the side menu to its default view, as the other clear methods do.
        /// </summary>
        private void ClearAttributes()
        {
            this.NavigationService.Navigate<MenuViewModel>();
        }
    }
}
