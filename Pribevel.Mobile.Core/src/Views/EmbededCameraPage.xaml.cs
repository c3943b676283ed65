/*
 * Runs an embedded camera page that sizes the live preview to a chosen aspect ratio and turns each
 * captured photo into a processed image for the camera object. When a capture arrives, the page
 * shows a quick rotated preview and reads the device orientation. It then rotates and crops the
 * JPEG, gathers compass and GPS readings, builds location and scale metadata, and copies the
 * original EXIF tags onto the result. Finally it asks the view model to confirm the image and
 * hands it to the camera in the background. TakePhoto, which the view model calls through
 * TakePhotoAction, can start the compass and location tasks early, and MediaCaptured reuses them
 * when they are set. currentMode and ratio are shared by preview sizing, the ratio button and the
 * crop step.
 */
using Acr.UserDialogs;
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Cameras.Mobile.Views;
using Pribevel.Cameras.NeoSpectra;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Store.Extensions;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Navigation;
using Pribevel.Mobile.Core.Services;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ExifLibrary;
using SkiaSharp;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Pribevel.Mobile.Core.Models;
using System.Threading;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title = "Camera")]
    public partial class EmbededCameraPage : BaseContentPage<EmbededCameraViewModel>
    {
        /// <summary>
        /// Height reserved under the preview for the control row, which UpdateSize subtracts from
        /// the grid height before fitting the camera view.
        /// </summary>
        static readonly int ControlGridHeight = 90;

        readonly IMemoryImageHelper imageHelper;
        readonly IAudioService audioService;
        readonly OrientationHelper orientationHelper;
        readonly GeolocationHelper _locationHelper;
        readonly ICompassService _compassService;

        /// <summary>
        /// Selected crop and preview ratio, read by RefreshRatioMode for sizing and by GetCropRect
        /// for the saved image; it starts at the enum's first member, ratio4by3.
        /// </summary>
        RatioMode currentMode;

        /// <summary>
        /// Height divided by width of the preview, so a width of 300 at 4/3 gives a height of 400.
        /// </summary>
        double ratio = 4d / 3d;

        /// <summary>
        /// Readings that TakePhoto starts before the shutter on Android; MediaCaptured awaits these
        /// when they are set instead of starting new ones.
        /// </summary>
        Task<CompassData> _compasstask;
        Task<Location> _locationtask;

        /// <summary>
        /// Local copy of the view's flash mode; UpdateFlashDisplay sets it from the view and
        /// flash_Clicked advances it.
        /// </summary>
        CameraFlashMode currentflash;

        public EmbededCameraPage()
        {
            InitializeComponent();
            _locationHelper = new GeolocationHelper();
            orientationHelper = new OrientationHelper();
            _compassService = new CompassService();
            cameraView.CaptureMode = CameraCaptureMode.Photo;
            cameraView.MediaCaptured += CameraView_MediaCaptured;
            cameraView.MediaCaptureFailed += CameraView_MediaCaptureFailed;
            cameraView.OnAvailable += CameraView_OnAvailable;
            // Each log line is appended to the view model's CameraLogFile, whose directory is
            // created first if needed; ViewModel is read when a line is logged, and any exception
            // is swallowed so logging can't break capture.
            cameraView.CameraLogger.SetLogger(
                (str) =>
                {
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(ViewModel.CameraLogFile)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(ViewModel.CameraLogFile));
                        }
                        using (StreamWriter writer = new StreamWriter(ViewModel.CameraLogFile, true))
                        {
                            writer.WriteLine(str);
                        }
                    }
                    catch
                    {

                    }
                });
             cameraView.CameraOptions = CameraOptions.Back;   


            imageHelper = Mvx.IoCProvider.Resolve<IMemoryImageHelper>();
            audioService = Mvx.IoCProvider.Resolve<IAudioService>();

            // The "MobileEmbeded" camera settings choose the starting ratio from NativeAspect; any
            // value other than "4:3" or "16:9" keeps the 4:3 defaults.
            var emDevice = CameraManagerInstance.Current["MobileEmbeded"].GetSettings();
            if (emDevice != null)
            {
                var nativeResolution = emDevice["NativeAspect"].Value;
                switch (nativeResolution)
                {
                    case "4:3":
                        ratio = 4d / 3d;
                        currentMode = RatioMode.ratio4by3;
                        break;
                    case "16:9":
                        ratio = 16d / 9d;
                        currentMode = RatioMode.ratio16by9;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// e is true when the camera becomes available; only then is the preview sized and are the
        /// flash icons synced to the view's mode.
        /// </summary>
        private void CameraView_OnAvailable(object sender, bool e)
        {
            if (e)
            {
                RefreshRatioMode();
                UpdateFlashDisplay();
            }
        }

        /// <summary>
        /// Turns currentMode into a numeric ratio and refits the preview, for example ratio3by2
        /// gives 1.5.
        /// </summary>
        void RefreshRatioMode()
        {
            switch (currentMode)
            {

                case RatioMode.ratio1by1:
                    ratio = 1d;
                    UpdateSize();
                    break;
                case RatioMode.ratio4by3:
                    ratio = 4d / 3d;
                    UpdateSize();
                    break;
                case RatioMode.ratio3by2:
                    ratio = 1.5d;
                    UpdateSize();
                    break;
                case RatioMode.ratio16by9:
                    ratio = 16d / 9d;
                    UpdateSize();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fits the preview inside the grid minus the control row: width-bound if the full width
        /// fits, otherwise height-bound. Grid 360x800 at 4/3 gives 480 &lt; 710, so 360x480; grid
        /// 500x800 at 16/9 gives 888.9 &gt;= 710, so 710 high and about 399 wide.
        /// </summary>
        void UpdateSize()
        {
            if (CameraGrid.Width * ratio < CameraGrid.Height - ControlGridHeight)
            {
                cameraView.WidthRequest = CameraGrid.Width;
                cameraView.HeightRequest = cameraView.WidthRequest * ratio;
            }
            else
            {
                cameraView.HeightRequest = CameraGrid.Height - ControlGridHeight;
                cameraView.WidthRequest = cameraView.HeightRequest / ratio;
            }

            // The busy indicator and the captured preview image take the camera view's size so
            // they cover the same area.
            Indicator.HeightRequest = cameraView.HeightRequest;
            Indicator.WidthRequest = cameraView.WidthRequest;

            previewImage.HeightRequest = cameraView.HeightRequest;
            previewImage.WidthRequest = cameraView.WidthRequest;
        }

        /// <summary>
        /// Ignores video captures and handles a photo only when the camera is an EmbededCamera and
        /// image bytes are present; the rest of the work runs inside the orientation callback.
        /// </summary>
        private void CameraView_MediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            cameraView.CameraLogger.Log("Media Captured");
            var camera = CameraManagerInstance.Current["MobileEmbeded"];
            if (camera is null)
            {
                return;
            }
            switch (cameraView.CaptureMode)
            {
                case CameraCaptureMode.Video:
                    break;
                default:

                    var cam = camera as EmbededCamera;
                    if (cam != null && e.ImageData != null)
                    {
                        try
                        {
                            // Fast preview: the image is rotated 90 degrees into a bitmap with
                            // width and height swapped, after translating by the old height so the
                            // rotated pixels land at positive coordinates. A decode failure yields
                            // an empty stream.
                            previewImage.Source = ImageSource.FromStream(() =>
                            {
                                try
                                {
                                    using (var bitmap = SKBitmap.Decode(e.ImageData))
                                    using (var rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width))
                                    using (var canvas = new SKCanvas(rotatedBitmap))
                                    {
                                        canvas.Translate(bitmap.Height, 0);
                                        canvas.RotateDegrees(90);
                                        canvas.DrawBitmap(bitmap, new SKPoint(0, 0));

                                        var image = rotatedBitmap.Encode(SKEncodedImageFormat.Jpeg, 90);

                                        return image.AsStream();
                                    }
                                }
                                catch
                                {
                                }
                                return new MemoryStream();
                            });
                        }
                        catch
                        {
                        }
                        previewImage.IsVisible = true;
                        cameraView.CameraLogger.Log("starting compass and gps locating");
                        Task<CompassData> compassTask = null;
                        try
                        {
                            // Uses the reading started by TakePhoto if there is one, otherwise
                            // starts one now; a synchronous throw leaves compassTask null.
                            compassTask = _compasstask ?? _compassService.GetReadingAsync();
                        }
                        catch
                        {

                        }
                        var locationTask = _locationtask ?? _locationHelper.GetLocationAsync();
                        var readings = 1;
                        cameraView.CameraLogger.Log("Gettings Orientation");
                        // One orientation reading is averaged; the async callback does the
                        // rotation, metadata and confirmation steps below.
                        orientationHelper.GetAverageOrientation(readings, async measurement =>
                        {
                            cameraView.CameraLogger.Log($"Orientation Recieved: {measurement?.EulerX}, {measurement?.EulerY}, {measurement?.EulerZ}");
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                audioService.PlayShutterSound();
                            }
                            // Not awaited: the spinner is shown and the live view hidden while
                            // processing continues off the main thread.
                            Device.InvokeOnMainThreadAsync(() =>
                            {
                                Indicator.IsRunning = true;
                                cameraView.IsVisible = false;
                            });

                            var portraitMode = false;
                            var rotationEnabled = true;

                            if (measurement != null)
                            {
                                // Portrait when |EulerX| > 60, or > 40 with EulerY within 40 of
                                // ±180; for example EulerX 50 and EulerY 170 gives |170 - 180| =
                                // 10, so portrait. With no measurement the defaults give
                                // landscape, which is rotated 90 degrees.
                                portraitMode = Math.Abs(measurement.EulerX) > 60d || Math.Abs(measurement.EulerX) > 40d && Math.Abs(Math.Abs(measurement.EulerY) - 180d) < 40d;
                                rotationEnabled = measurement.EulerX > 0d;
                            }

                            // View model overrides: portrait rotation forces 0 degrees. Landscape
                            // rotation forces portraitMode, so the result is never 90 degrees; it
                            // is 180 when the sensor said landscape, otherwise it keeps the
                            // sensor's choice.
                            if (ViewModel.IsPortraitRotation)
                            {
                                rotationEnabled = true;
                                portraitMode = true;
                            }
                            else if (ViewModel.IsLandscapeRotation)
                            {
                                if (!portraitMode)
                                    rotationEnabled = false;
                                portraitMode = true;
                            }

                            var imageData = e.ImageData;
                            var w = 0;
                            var h = 0;
                            using (SKBitmap bitmap = SKBitmap.Decode(e.ImageData))
                            {
                                // Rotation table: not portrait gives 90 degrees with source width
                                // and height swapped; portrait with rotation enabled gives 0;
                                // portrait without it gives 180, both keeping the source size.
                                int rotation = 90;
                                w = bitmap.Height;
                                h = bitmap.Width;
                                if (portraitMode && rotationEnabled)
                                {
                                    rotation = 0;
                                    w = bitmap.Width;
                                    h = bitmap.Height;
                                }
                                if (portraitMode && !rotationEnabled)
                                {
                                    rotation = 180;
                                    w = bitmap.Width;
                                    h = bitmap.Height;
                                }
                                // The crop rectangle is in source pixels; when present, the output
                                // size becomes its size, swapped for a 90-degree turn.
                                var rect = GetCropRect(bitmap.Width, bitmap.Height, this.currentMode);
                                if (rect != null)
                                {
                                    if (rotation == 90)
                                    {
                                        h = (int)(rect.Value.Right - rect.Value.Left);
                                        w = (int)(rect.Value.Bottom - rect.Value.Top);

                                    }
                                    else
                                    {
                                        w = (int)(rect.Value.Right - rect.Value.Left);
                                        h = (int)(rect.Value.Bottom - rect.Value.Top);

                                    }

                                }
                                if (Math.Abs(rotation) != 0)
                                {
                                    using (SKBitmap rotatedBitmap = new SKBitmap(w, h))
                                    using (SKCanvas canvas = new SKCanvas(rotatedBitmap))
                                    {
                                        canvas.Clear();
                                        var top = rect != null ? rect.Value.Top : 0;
                                        var left = rect != null ? rect.Value.Left : 0;

                                        // Translate then rotate maps a source point (x, y) to (H -
                                        // top - y, x - left) for 90 degrees, or (W - left - x, H -
                                        // top - y) for 180; this lands the crop at the origin only
                                        // because GetCropRect centres it, so bottom = H - top and
                                        // right = W - left.
                                        if (rotation == 90)
                                            canvas.Translate(bitmap.Height - top, -left);
                                        else
                                            canvas.Translate(bitmap.Width - left, bitmap.Height - top);

                                        canvas.RotateDegrees(rotation);
                                        // Drawing with the same source and destination rectangle
                                        // copies only the cropped region before the transform
                                        // moves it.
                                        if (rect != null)
                                            canvas.DrawBitmap(bitmap, rect.Value, rect.Value, null);
                                        else
                                            canvas.DrawBitmap(bitmap, new SKPoint(0, 0));

                                        imageData = rotatedBitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
                                    }

                                }
                                else
                                {
                                    // At 0 degrees only a crop needs new pixels, shifted by -left,
                                    // -top to the origin; with no crop the original bytes are kept
                                    // unchanged.
                                    if (rect != null)
                                    {
                                        using (SKBitmap rotatedBitmap = new SKBitmap(w, h))
                                        using (SKCanvas canvas = new SKCanvas(rotatedBitmap))
                                        {
                                            canvas.Clear();
                                            var top = rect != null ? rect.Value.Top : 0;
                                            var left = rect != null ? rect.Value.Left : 0;
                                            canvas.RotateDegrees(rotation);
                                            canvas.Translate(-left, -top);
                                            canvas.DrawBitmap(bitmap, rect.Value, rect.Value, null);
                                            imageData = rotatedBitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
                                        }
                                    }
                                }
                            }

                            cameraView.CameraLogger.Log("getting compass direction");
                            CompassData? compass = null;
                            try
                            {
                                // The compass result is awaited only when its task hasn't faulted;
                                // any failure leaves compass null, so the heading is stored as
                                // null.
                                if (compassTask != null && compassTask.Exception is null)
                                {
                                    var results = await compassTask;
                                    compass = results;
                                }
                            }
                            catch
                            {
                            }
                            cameraView.CameraLogger.Log("getting gps location");
                            // Missing altitude is stored as 0.
                            var location = await locationTask;
                            var geoMetaData = new LocalImageMetaData();
                            await geoMetaData.SerializeMetaDataValuesAsync(ImageGPSLocationSerializer.Current, new ImageGPSLocationMetadata()
                            {
                                Latitude = location.Latitude,
                                Longitude = location.Longitude,
                                Altitude = location.Altitude ?? 0,
                                HeadingMagneticNorth = compass?.HeadingMagneticNorth
                            });

                            var emDevice = camera.GetSettings();
                            double hfov = 0, vfov = 0;
                            if (emDevice != null)
                            {
                                // TryParse leaves the field of view at 0 when HAOV or VAOV can't
                                // be parsed.
                                double.TryParse(emDevice["HAOV"].Value, out hfov);
                                double.TryParse(emDevice["VAOV"].Value, out vfov);
                            }

                            await geoMetaData.SerializeMetaDataValuesAsync(ImageScaleMetadataSerializer.Current, new ImageScaleMetadata()
                            {
                                Orientation = measurement == null ? null : new ImageScaleMetadata.CustomQuaternion(measurement.X, measurement.Y, measurement.Z, measurement.W),
                                HorizontalFOV = hfov,
                                VerticalFOV = vfov
                            });

                            cameraView.CameraLogger.Log("editing exif tags");
                            // Re-encoding through SkiaSharp produces a JPEG without the original
                            // tags, so each tag of the capture that the result lacks is copied
                            // across by tag, and the file is saved into a new buffer.
                            var originalExif = ImageFile.FromBuffer(e.ImageData);
                            var resultExif = ImageFile.FromBuffer(imageData);

                            foreach (var property in originalExif.Properties)
                            {
                                if (resultExif.Properties.FirstOrDefault(x => x.Tag == property.Tag) is null)
                                {
                                    resultExif.Properties.Add(property);
                                }
                            }
                            using (var stream = new MemoryStream())
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                resultExif.Save(stream);
                                imageData = stream.ToArray();
                            }
                            cameraView.CameraLogger.Log("waiting confirmation");
                            // The metadata dictionaries are taken once and used both inside the
                            // JPEGMemoryImage and as the extra argument to ToFileImageAsync.
                            var dictionaries = geoMetaData.ToOnlyDictionaries();
                            var closing = false;

                            // The view model shows the processed bytes and returns whether to keep
                            // them.
                            var confirmed = await ViewModel.ConfirmCapture(imageData);

                            if (confirmed)
                            {
                                cameraView.CameraLogger.Log("saving captured image");


                                // Saving runs in the background so the page can react at once; w
                                // and h are the final rotated and cropped dimensions.
                                Task.Run(async () =>
                                {
                                    var image = await imageHelper.ToFileImageAsync(new JPEGMemoryImage(new ArraySegment<byte>(imageData), w, h, dictionaries), null, dictionaries);

                                    cam.CaptureRecieved(image);
                                });


                                // Outside field mode the page waits briefly and then closes
                                // through DoneCommand, and closing stops the camera view from
                                // being restored; in field mode the page stays open for more
                                // shots.
                                if (!ViewModel.FieldMode)
                                {
                                    Thread.Sleep(350);
                                    closing = true;
                                    await ViewModel.DoneCommand.ExecuteAsync(null);
                                }
                            }

                            // After a rejected shot, or in field mode, the live view and shutter
                            // are restored on the main thread for the next capture.
                            if (!closing)
                            {
                                Device.InvokeOnMainThreadAsync(() =>
                                {
                                    ViewModel.CamEnabled = true;
                                    previewImage.IsVisible = false;
                                    previewImage.Source = null;
                                    cameraView.IsVisible = true;
                                    Indicator.IsRunning = false;
                                });
                            }

                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Re-enables the shutter so the user can try again after a failed capture.
        /// </summary>
        private void CameraView_MediaCaptureFailed(object sender, string e)
        {
            Console.WriteLine("Capture Failed: " + e);
            ViewModel.CamEnabled = true;
        }

        /// <summary>
        /// Returns a crop rectangle centred in a w x h image for the given ratio, or null for 4:3,
        /// meaning the full frame. For 4000x3000 at 16:9: 4000 * 9/16 = 2250, top = (3000 - 2250) /
        /// 2 = 375, giving (0, 375, 4000, 2625); at 1:1: (500, 0, 3500, 3000).
        /// </summary>
        private SKRect? GetCropRect(float w, float h, RatioMode ratio)
        {
            var landscapeFlag = w > h;
            switch (ratio)
            {
                case RatioMode.ratio4by3:
                    return null;
                case RatioMode.ratio3by2:
                    if (landscapeFlag)
                    {
                        return new SKRect(0, (h - w * 2f / 3f) / 2, w, h - (h - w * 2f / 3f) / 2f);
                    }
                    else
                    {
                        return new SKRect((w - h * 2f / 3f) / 2, 0, w - (w - h * 2f / 3f) / 2, h);
                    }
                case RatioMode.ratio16by9:
                    if (landscapeFlag)
                    {
                        return new SKRect(0, (h - w * 9f / 16f) / 2, w, h - (h - w * 9f / 16f) / 2);
                    }
                    else
                    {
                        return new SKRect((w - h * 9f / 16f) / 2, 0, w - (w - h * 9f / 16f) / 2, h);
                    }
                case RatioMode.ratio1by1:
                    if (landscapeFlag)
                    {
                        return new SKRect((w - h) / 2, 0, w - (w - h) / 2, h);
                    }
                    else
                    {
                        return new SKRect(0, (h - w) / 2, w, h - (h - w) / 2);
                    }
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Declaration order is the cycle order of RatioButton_Clicked, which increments the value:
        /// 4:3, 3:2, 16:9, 1:1, then back to 4:3.
        /// </summary>
        enum RatioMode
        {
            ratio4by3,
            ratio3by2,
            ratio16by9,
            ratio1by1
        }

        /// <summary>
        /// Wires TakePhoto into the view model as soon as it is set; OnAppearing repeats this when
        /// the page is shown again.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            if (ViewModel != null)
            {
                ViewModel.TakePhotoAction = TakePhoto;
            }
        }

        /// <summary>
        /// On Android the compass and GPS are started before the shutter so they run while the
        /// photo is taken. The shutter stays disabled until a capture is handled or fails, and the
        /// returned task completes at once because the result arrives through MediaCaptured.
        /// </summary>
        Task TakePhoto()
        {
            cameraView.CameraLogger.Log("Take photo called");

            if (Device.RuntimePlatform == Device.Android)
            {
                // start compass and gps

                _compasstask = Task.Run(() => _compassService.GetReadingAsync());
                _locationtask = Task.Run(() => _locationHelper.GetLocationAsync());
            }

            ViewModel.CamEnabled = false;
            cameraView.Shutter();
            return Task.CompletedTask;
        }



        protected override void OnAppearing()
        {
            if (ViewModel != null)
            {
                ViewModel.TakePhotoAction = TakePhoto;
            }
            // Location updates run only while the page is visible and are stopped in
            // OnDisappearing.
            _locationHelper.StartLocating();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _locationHelper.StopLocating();
            base.OnDisappearing();
        }

        private void RatioButton_Clicked(object sender, EventArgs e)
        {
            // 1:1 is the last enum member, so it wraps to 4:3 instead of incrementing past the
            // end.
            if (currentMode == RatioMode.ratio1by1)
            {
                currentMode = RatioMode.ratio4by3;
            }
            else
            {
                currentMode += 1;
            }

            RefreshRatioMode();
        }

        /// <summary>
        /// Refits the preview whenever the grid's size changes, as on rotation or first layout.
        /// </summary>
        private void CameraGrid_SizeChanged(object sender, EventArgs e)
        {
            UpdateSize();
        }

        /// <summary>
        /// Cycles Off, Auto, On, then Off, with Torch treated like On. Only the icons for the
        /// outgoing and incoming modes are toggled, which relies on UpdateFlashDisplay having shown
        /// exactly one icon.
        /// </summary>
        private void flash_Clicked(object sender, EventArgs e)
        {
            switch (currentflash)
            {
                case CameraFlashMode.Off:
                    currentflash = CameraFlashMode.Auto;
                    cameraView.FlashMode = currentflash;
                    Flashoff.IsVisible = false;
                    Flashauto.IsVisible = true;


                    break;
                case CameraFlashMode.Auto:
                    currentflash = CameraFlashMode.On;
                    cameraView.FlashMode = currentflash;
                    Flashauto.IsVisible = false;
                    Flashon.IsVisible = true;

                    break;
                case CameraFlashMode.On:
                case CameraFlashMode.Torch:
                    currentflash = CameraFlashMode.Off;
                    cameraView.FlashMode = currentflash;
                    Flashon.IsVisible = false;
                    Flashoff.IsVisible = true;

                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Hides all flash icons and shows the one for the view's current mode, with Torch using
        /// the On icon; it also resyncs currentflash for flash_Clicked.
        /// </summary>
        private void UpdateFlashDisplay()
        {
            Flashon.IsVisible = false;
            Flashoff.IsVisible = false;
            Flashauto.IsVisible = false;

            currentflash = cameraView.FlashMode;

            switch (cameraView.FlashMode)
            {
                case CameraFlashMode.Off:
                    Flashoff.IsVisible = true;
                    break;
                case CameraFlashMode.On:
                    Flashon.IsVisible = true;
                    break;
                case CameraFlashMode.Auto:
                    Flashauto.IsVisible = true;

                    break;
                case CameraFlashMode.Torch:
                    Flashon.IsVisible = true;
                    break;
                default:
                    break;
            }
        }
    }
}
