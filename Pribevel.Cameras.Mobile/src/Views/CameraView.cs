using System;
using Xamarin.Forms;

namespace Pribevel.Cameras.Mobile.Views
{
    /// <summary>
    /// A live camera preview that takes a photo on Shutter(). The platform renderer runs the camera and
    /// reports the photo through MediaCaptured, a failure through MediaCaptureFailed, and whether the
    /// camera can be used through OnAvailable.
    /// </summary>
    public class CameraView : View
    {
        public static readonly BindableProperty CaptureModeProperty = BindableProperty.Create(nameof(CaptureMode), typeof(CameraCaptureMode), typeof(CameraView), CameraCaptureMode.Default);

        public static readonly BindableProperty CameraOptionsProperty = BindableProperty.Create(nameof(CameraOptions), typeof(CameraOptions), typeof(CameraView), CameraOptions.Default);

        public static readonly BindableProperty FlashModeProperty = BindableProperty.Create(nameof(FlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraFlashMode.Off);

        public static readonly BindableProperty IsAvailableProperty = BindableProperty.Create(nameof(IsAvailable), typeof(bool), typeof(CameraView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((CameraView)bindable).OnAvailable?.Invoke(bindable, (bool)newValue));

        public CameraCaptureMode CaptureMode
        {
            get => (CameraCaptureMode)GetValue(CaptureModeProperty);
            set => SetValue(CaptureModeProperty, value);
        }

        public CameraOptions CameraOptions
        {
            get => (CameraOptions)GetValue(CameraOptionsProperty);
            set => SetValue(CameraOptionsProperty, value);
        }

        public CameraFlashMode FlashMode
        {
            get => (CameraFlashMode)GetValue(FlashModeProperty);
            set => SetValue(FlashModeProperty, value);
        }

        /// <summary>
        /// Set by the renderer once the camera is open and ready to take photos.
        /// </summary>
        public bool IsAvailable
        {
            get => (bool)GetValue(IsAvailableProperty);
            set => SetValue(IsAvailableProperty, value);
        }

        public CameraLogger CameraLogger { get; } = new CameraLogger();

        public event EventHandler<MediaCapturedEventArgs> MediaCaptured;

        public event EventHandler<string> MediaCaptureFailed;

        public event EventHandler<bool> OnAvailable;

        internal event EventHandler ShutterClicked;

        public void Shutter()
        {
            ShutterClicked?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseMediaCaptured(MediaCapturedEventArgs args)
        {
            MediaCaptured?.Invoke(this, args);
        }

        internal void RaiseMediaCaptureFailed(string message)
        {
            MediaCaptureFailed?.Invoke(this, message);
        }
    }
}
