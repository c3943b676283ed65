/*
 * Drives the Android Camera2 device for a CameraView. When an element is attached, it opens camera
 * "0" with a one-image JPEG ImageReader, builds a capture session on that reader's surface and,
 * once the session is configured, marks the view available. The view's Shutter sends a
 * still-capture request: the reader's listener copies the JPEG bytes and raises MediaCaptured, or
 * the capture callback raises MediaCaptureFailed. Camera and reader callbacks run on the main
 * looper, and CloseCamera releases the session, device and reader when the element changes or the
 * renderer is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Widget;
using Pribevel.Cameras.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CameraView), typeof(CameraViewRenderer))]
namespace Pribevel.Cameras.Mobile.Views
{
    /// <summary>
    /// Runs the back camera (Camera2) for a CameraView: opens it when the view is shown, takes a still
    /// JPEG on the shutter and hands its bytes to the view.
    /// </summary>
    public class CameraViewRenderer : ViewRenderer<CameraView, FrameLayout>
    {
        /// <summary>
        /// Set by DeviceStateCallback.OnOpened and cleared on disconnect, error or close; the
        /// capture session and each request are built from it.
        /// </summary>
        CameraDevice _device;
        CameraCaptureSession _session;
        ImageReader _imageReader;
        /// <summary>
        /// True from a sent capture request until its image arrives or the capture fails; while it
        /// is true, further shutters are refused.
        /// </summary>
        bool _capturing;

        public CameraViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            base.OnElementChanged(e);
            // Detaches from the previous view first, so that view's Shutter no longer reaches this
            // camera.
            if (e.OldElement != null)
            {
                e.OldElement.ShutterClicked -= OnShutterClicked;
                CloseCamera();
            }
            if (e.NewElement != null)
            {
                // The native control is made once; a later element reuses the same FrameLayout.
                if (Control == null)
                {
                    SetNativeControl(new FrameLayout(Context));
                }
                e.NewElement.ShutterClicked += OnShutterClicked;
                OpenCamera();
            }
        }

        void OpenCamera()
        {
            Element.CameraLogger.Log("opening camera");
            var manager = (Android.Hardware.Camera2.CameraManager)Context.GetSystemService(Context.CameraService);
            // The reader uses the first JPEG output size the device lists for camera "0".
            var sizes = ((Android.Hardware.Camera2.Params.StreamConfigurationMap)manager.GetCameraCharacteristics("0")
                .Get(CameraCharacteristics.ScalerStreamConfigurationMap)).GetOutputSizes((int)ImageFormatType.Jpeg);
            // With maxImages 1 the reader holds one image at a time, so the listener must close
            // each image before the next capture can land.
            _imageReader = ImageReader.NewInstance(sizes[0].Width, sizes[0].Height, ImageFormatType.Jpeg, 1);
            // The listener runs on the main looper, like the device, session and capture callbacks
            // below.
            _imageReader.SetOnImageAvailableListener(new ImageAvailableListener(this), new Handler(Looper.MainLooper));
            // Opening is asynchronous: the view stays unavailable until OnOpened creates the
            // session and OnConfigured sets IsAvailable.
            manager.OpenCamera("0", new DeviceStateCallback(this), new Handler(Looper.MainLooper));
        }

        void CloseCamera()
        {
            // The session closes first, then the device it runs on, then the reader whose surface
            // it writes to.
            _session?.Close();
            _session = null;
            _device?.Close();
            _device = null;
            _imageReader?.Close();
            _imageReader = null;
            if (Element != null)
            {
                // When the view was available, this change raises its OnAvailable with false.
                Element.IsAvailable = false;
            }
        }

        void OnShutterClicked(object sender, EventArgs e)
        {
            // Refuses while no session is configured or a photo is still pending, so at most one
            // request is in flight.
            if (_session == null || _capturing)
            {
                Element?.RaiseMediaCaptureFailed("Camera not ready");
                return;
            }
            _capturing = true;
            Element.CameraLogger.Log("capturing");
            var builder = _device.CreateCaptureRequest(CameraTemplate.StillCapture);
            builder.AddTarget(_imageReader.Surface);
            builder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);
            // Auto lets auto-exposure fire the flash; On and Torch fire a single flash; Off keeps
            // plain auto-exposure with the flash off.
            builder.Set(CaptureRequest.ControlAeMode, (int)(Element.FlashMode == CameraFlashMode.Auto ? ControlAEMode.OnAutoFlash : ControlAEMode.On));
            builder.Set(CaptureRequest.FlashMode, (int)(Element.FlashMode == CameraFlashMode.On || Element.FlashMode == CameraFlashMode.Torch ? FlashMode.Single : FlashMode.Off));
            // A successful capture is seen only in ImageAvailableListener; CaptureCallback handles
            // just the failure.
            _session.Capture(builder.Build(), new CaptureCallback(this), new Handler(Looper.MainLooper));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes before closing, so a later Shutter from the view no longer reaches
                // this renderer.
                if (Element != null)
                {
                    Element.ShutterClicked -= OnShutterClicked;
                }
                CloseCamera();
            }
            base.Dispose(disposing);
        }

        class DeviceStateCallback : CameraDevice.StateCallback
        {
            readonly CameraViewRenderer _renderer;

            public DeviceStateCallback(CameraViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnOpened(CameraDevice camera)
            {
                _renderer._device = camera;
                // The reader surface is the session's only output, so every capture ends in
                // ImageAvailableListener.
                camera.CreateCaptureSession(new List<Android.Views.Surface> { _renderer._imageReader.Surface }, new SessionStateCallback(_renderer), new Handler(Looper.MainLooper));
            }

            public override void OnDisconnected(CameraDevice camera)
            {
                camera.Close();
                _renderer._device = null;
            }

            public override void OnError(CameraDevice camera, CameraError error)
            {
                camera.Close();
                _renderer._device = null;
                _renderer.Element?.CameraLogger.Log("camera error " + error);
            }
        }

        class SessionStateCallback : CameraCaptureSession.StateCallback
        {
            readonly CameraViewRenderer _renderer;

            public SessionStateCallback(CameraViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnConfigured(CameraCaptureSession session)
            {
                _renderer._session = session;
                // The element may already be detached when configuration completes; the session is
                // then kept but nothing is reported.
                if (_renderer.Element != null)
                {
                    _renderer.Element.CameraLogger.Log("camera ready");
                    _renderer.Element.IsAvailable = true;
                }
            }

            public override void OnConfigureFailed(CameraCaptureSession session)
            {
                _renderer.Element?.CameraLogger.Log("camera configuration failed");
            }
        }

        class CaptureCallback : CameraCaptureSession.CaptureCallback
        {
            readonly CameraViewRenderer _renderer;

            public CaptureCallback(CameraViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
            {
                // Clears the pending flag, so the next Shutter is accepted again.
                _renderer._capturing = false;
                _renderer.Element?.RaiseMediaCaptureFailed("Capture failed");
            }
        }

        class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
        {
            readonly CameraViewRenderer _renderer;

            public ImageAvailableListener(CameraViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public void OnImageAvailable(ImageReader reader)
            {
                // This can return null when no new image is queued; nothing is raised then.
                var image = reader.AcquireLatestImage();
                if (image == null)
                {
                    return;
                }
                // A JPEG image has one plane whose buffer holds the whole encoded file, so its
                // remaining bytes are the photo.
                var buffer = image.GetPlanes()[0].Buffer;
                var bytes = new byte[buffer.Remaining()];
                buffer.Get(bytes);
                // Closing frees the reader's single slot for the next capture.
                image.Close();
                _renderer._capturing = false;
                _renderer.Element?.RaiseMediaCaptured(new MediaCapturedEventArgs(bytes));
            }
        }
    }
}
