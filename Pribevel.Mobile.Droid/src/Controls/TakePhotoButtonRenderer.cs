/*
 * Renders the take-photo button and runs a capture when it is tapped or its element asks for one.
 * TakePhoto blocks overlapping runs, checks camera permission and hands PhotoTaker a callback,
 * InitializeLiveView, which creates the DirectCameraFragment on demand, registers it with the
 * no-prompt device manager and waits until the device is ready. The fragment is hosted either in
 * the full-screen field-mode display or in this button's own view.
 * EnsureInternalCameraFragmentIsCleanedUp removes it and disconnects the camera again.
 */
using System;
using System.ComponentModel;
using static Android.Views.View;
using System.Linq;
using Pribevel.Mobile.Droid.Cameras;
using Android.Content;
using AndroidX.Fragment.App;
using Camera2Basic;
using Pribevel.Mobile.Core;
using Pribevel.Imaging;
using Android.Runtime;
using Pribevel.Mobile.Core.Controls;
using Android.Media;
using Android.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Pribevel.Cameras;
using Xamarin.Forms.Platform.Android;
using Pribevel.Utils;
using Plugin.CurrentActivity;
using MvvmCross;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Telemetry;
using IMvxIoCProvider = MvvmCross.IoC.IMvxIoCProvider;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using MvvmCross.Base;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Pribevel.Mobile.Core.Controls.TakePhotoButton), typeof(Pribevel.Mobile.Droid.Controls.TakePhotoButtonRenderer))]

namespace Pribevel.Mobile.Droid.Controls
{
    class TakePhotoButtonRenderer : ButtonRenderer, IOnClickListener
    {
        DirectCameraFragment _liveCamera;
        /// <summary>
        /// Scheduler of the thread that constructs the renderer; TakePhoto's work is started on it,
        /// so RequestLayout and view access happen on that thread.
        /// </summary>
        readonly TaskScheduler _ui;
        readonly ICameraManager _cameraManager = CameraManagerInstance.Current;
        readonly IProfileService _profileService;
        readonly IStoreProvider _storeProvider;

        public TakePhotoButtonRenderer(Context context) : base(context)
        {
            _storeProvider = MvxIoCProvider.Instance.Resolve<IStoreProvider>();
            _profileService = MvxIoCProvider.Instance.Resolve<IProfileService>();
            _ui = TaskScheduler.FromCurrentSynchronizationContext();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            for (int i = 0; i < ChildCount; i++)
            {
                var view = GetChildAt(i);

                view?.Layout(0, 0, r - l, b - t);
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            for (int i = 0; i < ChildCount; ++i)
            {
                var view = GetChildAt(i);
                view?.Measure(widthMeasureSpec, heightMeasureSpec);
            }
        }


        public void OnClick(View v)
        {
            TakePhoto();
        }

        /// <summary>
        /// Stays set for one whole capture, awaits included, so taps or requests that arrive
        /// meanwhile are ignored; only the finally block resets it.
        /// </summary>
        bool _isBusy = false;
        void TakePhoto()
        {
            if (_isBusy)
            {
                return;
            }
            _isBusy = true;

            var topActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();
            // Refreshes the activity that CrossCurrentActivity reports, so code that reads it
            // during the capture sees the current top activity.
            CrossCurrentActivity.Current.Init(topActivity.Activity, null);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();

            // StartNew with an async lambda returns a task that wraps the inner one; the body
            // starts on _ui, and its finally block runs only once the whole capture has finished
            // or failed.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    RequestLayout();
                    bool permissionGranted = await CheckPermissions();
                    // InitializeLiveView is passed to PhotoTaker as a callback instead of being
                    // run here.
                    var photoTaker = new PhotoTaker(InitializeLiveView, _storeProvider, _profileService);
                    await photoTaker.TakePhotoAndSave(false);
                }
                catch (Exception e)
                {
                    // The task that StartNew returns is not observed, so a failure is reported here.
                    TelemetryLogger.Instance.LogException(e);
                    Mvx.IoCProvider.Resolve<IAlertMessage>().LongAlert("Error Taking photo. " + e.Message);
                }
                finally
                {
                    var button = Element as TakePhotoButton;
                    // The element is told the capture is over in every outcome, after success or
                    // after the error alert.
                    button?.TakePhotoCompleted();
                    _isBusy = false;
                }
            }, cancellationTokenSource.Token, TaskCreationOptions.None, _ui);
        }

        /// <summary>
        /// Asks for camera permission only when it is not already granted, and returns true only if
        /// the final status is Granted.
        /// </summary>
        async Task<bool> CheckPermissions()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            }
            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

       

        async Task InitializeLiveView()
        {
            // Profiles that do not use the no-prompt camera skip the fragment entirely, and this
            // callback completes at once.
            if (_profileService.ActiveProfile.UseInternalCameraNoPrompt)
            {
                if (_liveCamera == null)
                {
                    EnsureInternalCameraFragmentIsAvailable();
                }
                // Waits until the fragment reports its device ready, so no photo is requested from
                // a camera that is still opening.
                await _liveCamera.DeviceReady;
            }
        }

        InternalCameraNoPromptDeviceManager GetDeviceManager()
        {
            // Looked up by the same DeviceName string the manager declares; the result is null
            // when no such manager is registered, and callers handle that with ?.
            return _cameraManager.DeviceManagers().FirstOrDefault(x => x.DeviceName == "AndroidInternalNoPrompt") as InternalCameraNoPromptDeviceManager;
        }

        void EnsureInternalCameraFragmentIsAvailable()
        {

            if (_liveCamera == null)
            {
                CameraSettings settings = _profileService.ActiveProfile.InternalCameraSettings;
                // A settings object of another type is cast to null here and passed on as null.
                _liveCamera = new DirectCameraFragment(_profileService.ActiveProfile, settings as InternalCameraNoPromptSettings);

                AddLiveCameraToFragment(settings, _liveCamera);
            }
            // Runs on every call, even when the fragment already exists; the device manager keeps
            // its first camera and raises its connected event again.
            GetDeviceManager()?.AddCamera(_liveCamera);
        }

        void AddLiveCameraToFragment(CameraSettings settings, DirectCameraFragment cameraFragment)
        {
            FragmentTransaction transaction = GetFragmentManager().BeginTransaction();

            // This view gets a fresh id each time a fragment is added, giving the transaction a
            // container id to target when auto-focus is off.
            this.Id = Android.Views.View.GenerateViewId();

            // With auto-focus the fragment goes into the full-screen field-mode display; without
            // it, into this button's own view.
            if (UseAutoFocus(settings))
            {
                transaction.Add(FieldModeFullScreenDisplayRenderer.FIELD_MODE_DISPLAY_ID, cameraFragment);
            }
            else
            {
                transaction.Add(this.Id, cameraFragment);
            }

            // Commit schedules the transaction, so the fragment is attached later;
            // InitializeLiveView waits on DeviceReady rather than on this call.
            transaction.Commit();
        }

        static bool UseAutoFocus(CameraSettings settings)
        {
            // A missing AutoFocus key counts as on; only a value whose IsTrue is false turns
            // auto-focus off.
            return !settings.ContainsKey("AutoFocus") || settings["AutoFocus"].IsTrue;
        }

        FragmentManager GetFragmentManager()
        {
            return (Context as AndroidX.AppCompat.App.AppCompatActivity).GetFragmentManager();
        }
        
        void EnsureInternalCameraFragmentIsCleanedUp()
        {
            if (_liveCamera != null)
            {
                if (_liveCamera != null)
                {
                    FragmentTransaction t = GetFragmentManager().BeginTransaction();
                    t.Remove(_liveCamera);
                    t.Commit();
                }

                // Clearing the field, and then the manager's camera, lets the next
                // EnsureInternalCameraFragmentIsAvailable build a new fragment and a new
                // InternalCameraNoPrompt.
                _liveCamera = null;
            }
            GetDeviceManager()?.RemoveCamera();
        }

         
        protected override Android.Widget.Button CreateNativeControl()
        {
            var button = base.CreateNativeControl();
            // Routes taps on the native button to OnClick and from there to TakePhoto.
            button.SetOnClickListener(this);
            return button;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                if (Element is TakePhotoButton button)
                {
                    // Requests from the element reach the same guarded TakePhoto path, and the
                    // same create and clean-up methods, as a native tap.
                    button.TakePhotoRequested += () => TakePhoto();
                    button.CleanupFieldModeRequested += () => EnsureInternalCameraFragmentIsCleanedUp();
                    button.StartCameraPreviewRequested += () => EnsureInternalCameraFragmentIsAvailable();     
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (ViewGroup != null)
            {
                // Reapplied on every property change, so taps on the container view also reach
                // OnClick.
                ViewGroup.SetOnClickListener(this);
            }

        }
        
    }
}
