/*
 * Button that turns a tap into a guarded photo request. The command calls RequestTakePhotoAsync,
 * which runs AlternativeCommand or sends the user to target selection when CheckCanTakePhotoAsync
 * rejects the profile's target. Otherwise it may move to the embedded camera or field mode page,
 * or raise TakePhotoRequested so a listener can capture. Store, profile and navigation services
 * come from the MvvmCross IoC container at construction. Raising TakePhotoRequested disables the
 * button until TakePhotoCompleted is called.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Profiles;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Forms.Views;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    public class TakePhotoButton : Button
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(string), typeof(TakePhotoButton), "Test", BindingMode.TwoWay);

        public static readonly BindableProperty AlternativeCommandProperty = BindableProperty.Create(nameof(AlternativeCommand), typeof(ICommand), typeof(TakePhotoButton), null, BindingMode.TwoWay);

        public static readonly BindableProperty HighlightProperty = BindableProperty.Create(nameof(Highlight), typeof(bool), typeof(TakePhotoButton), false, BindingMode.TwoWay);

        public static readonly BindableProperty AllowTakePhotoProperty = BindableProperty.Create(nameof(AllowTakePhoto), typeof(bool), typeof(TakePhotoButton), true, BindingMode.TwoWay);

        private readonly IStoreProvider _storeProvider;
        private readonly IProfileService _profileService;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Stays set while RequestTakePhotoAsync runs, so a second tap arriving during navigation
        /// or store lookups returns immediately.
        /// </summary>
        private bool _requestInProgress;

        public string Camera
        {
            get => (string)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public ICommand AlternativeCommand
        {
            get => (ICommand)GetValue(AlternativeCommandProperty);
            set => SetValue(AlternativeCommandProperty, value);
        }

        public bool Highlight
        {
            get => (bool)GetValue(HighlightProperty);
            set => SetValue(HighlightProperty, value);
        }

        public bool AllowTakePhoto
        {
            get => (bool)GetValue(AllowTakePhotoProperty);
            set => SetValue(AllowTakePhotoProperty, value);
        }

        public event Action TakePhotoRequested;
        public event Action CleanupFieldModeRequested;
        public event Action StartCameraPreviewRequested;

        public TakePhotoButton()
        {
            _storeProvider = Mvx.IoCProvider.Resolve<IStoreProvider>();
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _profileService = Mvx.IoCProvider.Resolve<IProfileService>();
            // Can-execute follows IsEnabled, which the photo path switches off until
            // TakePhotoCompleted.
            Command = new MvxCommand(async () => { await RequestTakePhotoAsync(); }, () => { return IsEnabled; });
        }

        internal async Task RequestTakePhotoAsync()
        {
            // A disabled button or an unfinished earlier request makes the call a no-op.
            if (!IsEnabled || _requestInProgress)
            {
                return;
            }

            _requestInProgress = true;
            try
            {
            // When AllowTakePhoto is false, all target checks are skipped and the tap goes to
            // AlternativeCommand, if any.
            if (AllowTakePhoto)
            {
                if (await CheckCanTakePhotoAsync())
                {
                    bool takephoto = true;
                    // With the internal camera on, a tap from any detail page other than the
                    // embedded camera does not capture. From the main detail page it opens the
                    // embedded camera with IsFieldMode false, and from other pages it does
                    // nothing. If the main page is not a master-detail page with a navigation
                    // detail, the photo is still requested.
                    if (_profileService.ActiveProfile.UseInternalCamera)
                    {
                        if (Application.Current.MainPage is MvxMasterDetailPage main
                            && main.Detail is NavigationPage navigation
                            && !navigation.CurrentPage.IsViewModelTypeOf(typeof(EmbededCameraViewModel)))
                        {
                            takephoto = false;

                            if (navigation.CurrentPage.IsViewModelTypeOf(typeof(MainDetailViewModel)))
                            {
                                await _navigationService.Navigate<EmbededCameraViewModel, EmbededCameraViewModelParameter>(new EmbededCameraViewModelParameter() { IsFieldMode = false });
                            }
                        }
                    }
                    else if (_profileService.ActiveProfile.UseInternalCameraNoPrompt)
                    {
                        // Reached only when UseInternalCamera is false and the no-prompt flag is
                        // set. It follows the same pattern: capture happens on the field mode
                        // page, and the main detail page navigates there instead.
                        if (Application.Current.MainPage is MvxMasterDetailPage main
                            && main.Detail is NavigationPage navigation
                            && !navigation.CurrentPage.IsViewModelTypeOf(typeof(FieldModeViewModel)))
                        {
                            takephoto = false;

                            if (navigation.CurrentPage.IsViewModelTypeOf(typeof(MainDetailViewModel)))
                            {
                                await _navigationService.Navigate<FieldModeViewModel>();
                            }
                        }
                    }

                    if (takephoto)
                    {
                        TelemetryLogger.Instance.LogEvent("Camera.TakingPhoto");

                        // Disabled before raising the event so later taps are ignored during
                        // capture; within this class only TakePhotoCompleted sets IsEnabled back
                        // to true.
                        IsEnabled = false;
                        TakePhotoRequested?.Invoke();
                    }
                }
                else
                {
                    // A target failing any check sends the user to target selection instead of
                    // leaving the tap without feedback.
                    await _navigationService.Navigate<SelectedTargetViewModel>();
                }
            }
            else if (AlternativeCommand?.CanExecute(null) == true)
            {
                // Reached only when AllowTakePhoto is false and CanExecute returned true; a null
                // or refusing command makes the tap do nothing.
                AlternativeCommand?.Execute(null);
            }
            }
            finally
            {
                // Cleared in finally so an exception from navigation or the store does not leave
                // every later tap rejected.
                _requestInProgress = false;
            }
        }

        /// <summary>
        /// Raises CleanupFieldModeRequested; nothing happens when nobody is subscribed.
        /// </summary>
        internal void RequestFieldModeCleanup()
        {
            CleanupFieldModeRequested?.Invoke();
        }

        internal void StartCameraPreview()
        {
            StartCameraPreviewRequested?.Invoke();
        }

        public void TakePhotoCompleted()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// False when there is no target, an id property is missing, the imagery type is unknown, a
        /// Well target lacks either depth, or an Embedded target has no name. Also false when the
        /// start depth reaches or passes the collection's max depth.
        /// </summary>
        private async Task<bool> CheckCanTakePhotoAsync()
        {
            // Missing user settings are treated like a missing target.
            var target = _profileService.UserSettings?.Target;
            if (target == null || !target.HasAllIdProperties)
            {
                return false;
            }

            // The imagery type decides which extra fields the target needs.
            LocalImageryTypeModel imageryType = await _storeProvider.Store.GetLocalImageryTypeByIdAsync(target.ImageryTypeTargetId);

            if (imageryType == null)
            {
                return false;
            }

            if (imageryType.GeometryType == LocalImageryTypeModel.GeometryTypes.Well && (!target.StartDepth.HasValue || !target.EndDepth.HasValue))
            {
                return false;
            }

            if (imageryType.GeometryType == LocalImageryTypeModel.GeometryTypes.Embedded && string.IsNullOrWhiteSpace(target.ImageryName))
            {
                return false;
            }

            // Check collection for max depth

            LocalCollectionModel collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(target.CollectionTargetId);
            // An unknown collection skips the depth limit and lets the photo go ahead.
            if (collection != null)
            {
                double? maxdepth = collection.AttributeValues.GetDoubleAttribute(CollectionAttributeTypes.CollectionSettingsDefinition, CollectionAttributeTypes.MaxDepthType);
                // Max 120.0 with start 120.0 or 121 blocks, start 119.5 passes. A null max or
                // start never blocks.
                if (maxdepth != null && target.StartDepth != null && target.StartDepth >= maxdepth)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
