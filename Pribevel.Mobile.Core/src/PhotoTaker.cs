/*
 * Runs one photo capture at a time from a camera picked by the active profile and stores the
 * result as a local image with its imagery target. TakePhotoAndSave picks the camera, attaches
 * handlers to the camera manager's events and starts capture without awaiting it, returning a task
 * that completes later. The outcome arrives through OnCameraTriggerResult or OnCameraSensorEvent.
 * On a successful trigger result, the first image is rotated or compressed, tagged with GPS
 * location and heading in its EXIF, and saved to the store, and the user's target depths are
 * advanced. The returned task is completed by CompleteTask or CancelCapture, which also clear the
 * busy flag and detach the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using MvvmCross;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core
{
    /// <summary>
    /// While _isBusy is set, further TakePhotoAndSave calls return false instead of starting
    /// another capture, so the per-capture fields below describe a single capture.
    /// </summary>
    public class PhotoTaker
    {
        /// <summary>
        /// Awaited by GetCamera just before the no-prompt internal camera is looked up, so the
        /// caller can set that camera up first.
        /// </summary>
        private readonly Func<Task> _initializeNoPromptCamera;

        /// <summary>
        /// Read once when the object is built; handlers are attached to this instance and captures
        /// run on it.
        /// </summary>
        private readonly ICameraManager _cameraManager = CameraManagerInstance.Current;
        private readonly IProfileService _profileService;
        private readonly IStoreProvider _storeProvider;
        private readonly IEventService _eventService;
        private readonly IAlertMessage _alertService;
        private readonly IExifService _exifService;
        private readonly IBitmapService _bitmapService;
        private readonly ICompassService _compassService;
        private readonly OrientationHelper _orientationHelper;
        private readonly INeoSpectraScanner _neoSpectraScanner;

        /// <summary>
        /// Target passed to TakePhotoAndSave for the current capture. Null means a new capture,
        /// which turns on image type checking when saving and makes the user's target depths and
        /// settings update afterwards.
        /// </summary>
        private ImageryTarget _existingTarget = null;
        /// <summary>
        /// Set when a capture starts and cleared by CompleteTask or CancelCapture; while it is set,
        /// TakePhotoAndSave returns false at once.
        /// </summary>
        private bool _isBusy = false;

        public Func<string> FileDirectory { get; set; }

        /// <summary>
        /// Replaced at the start of each capture; its task is what TakePhotoAndSave returns, and
        /// CompleteTask or CancelCapture completes it.
        /// </summary>
        private TaskCompletionSource<bool> _completionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// Reset and restarted for each capture and stopped by CancelCapture.
        /// </summary>
        private Stopwatch _captureStopwatch = new Stopwatch();

        /// <summary>
        /// The other services come from the MvvmCross IoC container, so IAlertMessage,
        /// IEventService, IExifService, IBitmapService, ICompassService and INeoSpectraScanner must
        /// be registered before a PhotoTaker is built.
        /// </summary>
        public PhotoTaker(Func<Task> initializeNoPromptCamera, IStoreProvider storeProvider, IProfileService profileService)
        {
            _profileService = profileService;
            _storeProvider = storeProvider;
            _initializeNoPromptCamera = initializeNoPromptCamera;
            _alertService = Mvx.IoCProvider.Resolve<IAlertMessage>();
            _eventService = Mvx.IoCProvider.Resolve<IEventService>();
            _exifService = Mvx.IoCProvider.Resolve<IExifService>();
            _bitmapService = Mvx.IoCProvider.Resolve<IBitmapService>();
            _compassService = Mvx.IoCProvider.Resolve<ICompassService>();
            _neoSpectraScanner = Mvx.IoCProvider.Resolve<INeoSpectraScanner>();
            _orientationHelper = new OrientationHelper();
        }

        /// <summary>
        /// The returned task yields true only when an image was captured and processed. It yields
        /// false on a busy call, a missing camera, a failing sensor event, an error or
        /// cancellation. When replacementTarget is given, it is used as the image's target instead
        /// of a clone of the settings target.
        /// </summary>
        public Task<bool> TakePhotoAndSave(bool forceInternalCamera = false, ImageryTarget replacementTarget = null)
        {
            if (_isBusy)
            {
                return Task.FromResult(false);
            }

            _isBusy = true;
            _completionSource = new TaskCompletionSource<bool>();
            _existingTarget = replacementTarget;

            if (_captureStopwatch.IsRunning)
            {
                _captureStopwatch.Stop();
            }
            _captureStopwatch.Reset();
            _captureStopwatch.Start();

            // Not awaited: the capture goes on after this method returns, and StartCapture catches
            // its own exceptions, so results reach the caller only through _completionSource.
            StartCapture(forceInternalCamera);

            return _completionSource.Task;
        }

        private async Task StartCapture(bool forceInternalCamera)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                var camera = await GetCamera(forceInternalCamera);
                if (camera == null)
                {
                    CompleteTask(false);
                    return;
                }

                // Handlers are attached before PrepareCaptureAsync and StartCaptureAsync so that
                // any sensor event or trigger result raised during them is handled.
                SubscribeToCameraManagerEvents();

                // The capture uses a single trigger on the chosen camera, aimed at that camera's
                // sensors among those currently connected.
                await _cameraManager.PrepareCaptureAsync(new CameraArray
                {
                    Triggers = new List<ICameraTrigger>
                    {
                        new CameraTrigger ()
                        {
                            Camera = camera,
                            TargetSensors = _cameraManager.ConnectedCameras().GetSensors(camera).ToList()
                        }
                    }
                });

                await _cameraManager.StartCaptureAsync();
            }
            catch (Exception e)
            {
                // A failure in GetCamera, prepare or start detaches the handlers, logs the
                // exception, shows its message and fails the task.
                UnsubscribeFromCameraManagerEvents();
                TelemetryLogger.Instance.LogException(e);
                _alertService.LongAlert("Error Taking photo. " + e.Message);
                CompleteTask(false);
            }

            sw.Stop();
        }

        public void CancelCapture()
        {
            // The task may have completed already, when the capture finished or failed before the
            // cancel call; it then keeps that result.
            _completionSource?.TrySetResult(false);

            if ((_captureStopwatch != null) && (_captureStopwatch.IsRunning))
            {
                _captureStopwatch.Stop();
            }

            UnsubscribeFromCameraManagerEvents();
            _isBusy = false;
        }

        /// <summary>
        /// Picks the camera by a fixed order of precedence: the forced internal camera, then the
        /// profile flags for no-prompt internal, GoPro, gallery and NeoSpectra, then the embedded
        /// camera. For example, a profile with both UseGoProCamera and UseImageGallery set gets
        /// GoProHERO5. A null camera from any branch makes StartCapture fail the task.
        /// </summary>
        private async Task<ICamera> GetCamera(bool forceInternalCamera)
        {
            if (forceInternalCamera)
                return _cameraManager["AndroidInternal"];

            if (_profileService.ActiveProfile.UseInternalCameraNoPrompt)
            {
                await _initializeNoPromptCamera();
                return _cameraManager["AndroidInternalNoPrompt"];
            }

            if (_profileService.ActiveProfile.UseGoProCamera)
                return _cameraManager["GoProHERO5"];

            if (_profileService.ActiveProfile.UseImageGallery)
                return _cameraManager["AndroidGallery"];
            if (_profileService.ActiveProfile.UseNeoSpectraScanner)
            {
                return await GetNeoSpectra();
            }

            return _cameraManager["MobileEmbeded"];
        }
        private async Task<ICamera> GetNeoSpectra()
        {
            return await _neoSpectraScanner.GetNeoSpectraCameraAsync();
        }
        private void SubscribeToCameraManagerEvents()
        {
            _cameraManager.OnCameraSensorEvent += OnCameraSensorEvent;
            _cameraManager.OnCameraTriggerResult += OnCameraTriggerResult;
        }

        /// <summary>
        /// Called from cancellation, the capture error path, the trigger result handler and
        /// CompleteTask, so it can run more than once for the same capture.
        /// </summary>
        private void UnsubscribeFromCameraManagerEvents()
        {
            _cameraManager.OnCameraSensorEvent -= OnCameraSensorEvent;
            _cameraManager.OnCameraTriggerResult -= OnCameraTriggerResult;
        }

        /// <summary>
        /// Only the first image of the first result is used. A list that is empty, or whose first
        /// result has no images, just completes the task with false. Because this is async void,
        /// exceptions are caught here and shown rather than passed back to the camera manager.
        /// </summary>
        private async void OnCameraTriggerResult(List<CameraTriggerResult> imageCaptureResults)
        {
            bool success = false;
            try
            {
                // Detached first so that a second trigger result cannot start another save for the
                // same capture.
                UnsubscribeFromCameraManagerEvents();
                if (imageCaptureResults.FirstOrDefault()?.HasImages == true)
                {
                    // A replacement target is filled in as given. Otherwise the clone of the
                    // settings target is used, and UpdateImageryTargetDepthsAndProfileForNewImages
                    // later saves it back to settings.
                    var imagery = _existingTarget ?? _profileService.UserSettings.Target.Clone();
                    var imageCaptureResult = imageCaptureResults.First();

                    var image = imageCaptureResult.Images.First();
                    // Images of MIME type image/envi skip rotation, compression and EXIF tagging
                    // and go straight to the store.
                    if (!image.MimeType.Equals("image/envi"))
                    {
                        await UpdateImageQualityAndOrientation(image);
                        // Location and heading EXIF are written after the bitmap step, so they
                        // apply to the file as that step left it. The third argument is false only
                        // for a profile using the no-prompt internal camera, which then takes the
                        // last known location instead of a fresh fix. With no service or profile,
                        // it is true.
                        await TrySetLocationData(imagery, image, !_profileService?.ActiveProfile?.UseInternalCameraNoPrompt ?? true);
                        await TrySetDirection(image);
                    }
                    //Save a new image to the database
                    var newImage = await _storeProvider.Store.CreateLocalImageAsync(new CreateImageParameters
                    {
                        Image = image,
                        Target = imagery,
                        CheckImageType = _existingTarget == null,
                        MetaData = new LocalImageMetaData(image.MetaData)
                    });

                    // Survey station attributes and coordinates are added only when the store
                    // returned an image; the stored imagery is then updated with them.
                    if (newImage != null)
                    {
                        LocalSurveyStationModel surveyStation = null;
                        if (_profileService.UserSettings.SurveyedLocationStationId.HasValue)
                        {
                            surveyStation = await _storeProvider.Store.GetLocalSurveyStationByIdAsync(
                                _profileService.UserSettings.SurveyedLocationStationId.Value);


                            newImage.Imagery.AddOrUpdateSurveyedLocationAttributes(
                                surveyStation,
                                _profileService.UserSettings.SurveyedLocationDistance,
                                _profileService.UserSettings.SurveyedLocationAzimuth,
                                _profileService.UserSettings.SurveyedLocationInclination);
                        }

                        newImage.Imagery.UpdateLocationCoordinates();

                        await _storeProvider.Store.UpdateLocalImageryAsync(newImage.Imagery);
                    }

                    // Runs whether or not the store returned an image record.
                    await UpdateImageryTargetDepthsAndProfileForNewImages(imagery);
                    success = true;
                }
            }
            catch (Exception e)
            {
                _alertService.LongAlert(e.Message);
            }
            finally
            {
                // Runs on every exit path, including when the result list is empty or has no
                // images, so the returned task always completes and _isBusy is cleared.
                CompleteTask(success);
            }
        }

        /// <summary>
        /// Only for new captures. With auto-increment on, the target is moved to its next depth
        /// using the profile's interval, start/end setting and direction. The target is then stored
        /// as the settings target, and a ProfileDepthsUpdatedMessage is published. Replacement
        /// captures leave the settings untouched.
        /// </summary>
        private async Task UpdateImageryTargetDepthsAndProfileForNewImages(ImageryTarget target)
        {
            if (_existingTarget == null)
            {
                //Save the image data back to the user profile
                //Only adjust the target if we are taking a new image
                if (_profileService.ActiveProfile.UseAutoIncrement)
                {
                    await _storeProvider.Store.AdjustTargetToNextDepth(new AdjustTargetDepthSettings
                    {
                        Target = target,
                        DefaultInterval = _profileService.ActiveProfile.DefaultInterval,
                        IncrementStartAndEndDepths = _profileService.ActiveProfile.IncrementStartAndEndDepth,
                        IncrementUp = _profileService.ActiveProfile.AutoIncrementUp
                    });
                }
                await _profileService.SaveUserSettings(settings => settings.Target = target);
                _eventService.Publish(new ProfileDepthsUpdatedMessage(this)); //update the UI
            }

        }

        /// <summary>
        /// Chooses a location in this order: GPS values already in the image metadata; then, when
        /// useBestAccuracy is true, a best-accuracy fix with a 5 second timeout; otherwise the
        /// device's last known location. A found location goes to the target as X longitude, Y
        /// latitude and Z altitude, and into the image's EXIF. Errors are logged and shown, and
        /// false is returned, but OnCameraTriggerResult goes on either way.
        /// </summary>
        private async Task<bool> TrySetLocationData(
            ImageryTarget target,
            IMultibandImage image,
            bool useBestAccuracy = true)
        {
            bool success = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                Location location = null;

                if (image.MetaData.ContainsKey(ImageGPSLocationSerializer.Current.DefinitionKey))
                {
                    //get the gps info that we got from matchbook or the camera
                    var gpsMetaData = await new LocalImageMetaData(image.MetaData).DeserializeMetaDataValuesAsync(ImageGPSLocationSerializer.Current);
                    location = new Location(gpsMetaData.Latitude, gpsMetaData.Longitude, gpsMetaData.Altitude);
                }
                else if (useBestAccuracy)
                {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Best,
                        Timeout = TimeSpan.FromSeconds(5)
                    });
                }
                else
                {
                    location = await Geolocation.GetLastKnownLocationAsync();
                }

                if (location != null)
                {
                    target.X = location.Longitude;
                    target.Y = location.Latitude;
                    target.Z = location.Altitude;

                    _exifService.SetGPSLocation(image.Filename, location.Latitude, location.Longitude, location.Altitude);

                    success = true;
                }
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance.LogException(e);
                _alertService.LongAlert(e.Message ?? "");
            }

            sw.Stop();

            return success;
        }

        /// <summary>
        /// The heading comes from the magnetic north heading in the image metadata, else from the
        /// compass service, where a NaN reading counts as none. Compass errors and any other error
        /// are swallowed, so a missing heading only leaves the EXIF direction unset and returns
        /// false.
        /// </summary>
        private async Task<bool> TrySetDirection(IMultibandImage image)
        {
            bool success = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                double? heading = null;
                if (image.MetaData.ContainsKey(ImageGPSLocationSerializer.Current.DefinitionKey))
                {
                    //get the heading that we got from matchbook or the camera
                    var gpsMetaData = await new LocalImageMetaData(image.MetaData).DeserializeMetaDataValuesAsync(ImageGPSLocationSerializer.Current);
                    heading = gpsMetaData.HeadingMagneticNorth;
                }

                if (heading == null)
                {
                    //get the heading from the device
                    try
                    {
                        var headingReading = await _compassService.GetReadingAsync(1);
                        if (!double.IsNaN(headingReading.HeadingMagneticNorth))
                        {
                            heading = headingReading.HeadingMagneticNorth;
                        }
                    }
                    catch { }
                }

                if (heading != null)
                {
                    _exifService.SetGPSImageDirection(image.Filename, heading.Value);

                    success = true;
                }
            }
            catch
            {
            }

            sw.Stop();

            return success;
        }

        /// <summary>
        /// Rewrites the image file using the profile's camera orientation and JPEG quality,
        /// carrying its EXIF across the rewrite.
        /// </summary>
        private async Task UpdateImageQualityAndOrientation(IMultibandImage image)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Quality defaults to 100. A JpegCompressionQuality setting that is present and not
            // NotSupported is parsed into it instead.
            int jpegCompressionQuality = 100;
            CameraSettingValue val = _profileService.ActiveProfile.CommonCameraSettings?["JpegCompressionQuality"];
            if (val != null && val != CameraSettingValue.NotSupported)
            {
                int.TryParse(val.Value, out jpegCompressionQuality);
            }

            //first read and save any exif data from this image
            var exif = _exifService.Read(image.Filename);

            //camera space orientation
            var orientation = _profileService.ActiveProfile.CameraOrientation;

            // RotateBitmap is given the quality too. When it reports a rotation, the EXIF read
            // before the rotation is written back, so only the rotated branch relies on that
            // earlier read.
            var rotated = await _bitmapService.RotateBitmap(image.Filename, orientation, jpegCompressionQuality);

            if (rotated)
            {
                await _exifService.SaveAsync(image.Filename, exif);

                //in case this jpeg was rotated reset the exif orientation and pixel dimensions to the rotated image dimensions
                _exifService.ClearOrientationAndPixelDimension(image.Filename);
            }
            else
            {
                //the image was not rotated, but it could still have been compressed - so reread the exif
                //data and save it to the compressed bitmap
                exif = _exifService.Read(image.Filename);

                // When CompressBitmap reports no change, the file stays as it is and its EXIF is
                // not rewritten.
                var compressed = await _bitmapService.CompressBitmap(image.Filename, jpegCompressionQuality);
                if (compressed)
                {
                    await _exifService.SaveAsync(image.Filename, exif);
                }
            }

            sw.Stop();
        }

        /// <summary>
        /// Busy, NoCameras, NoSensors and NotConnected fail the capture with an alert. Idle, and
        /// any status not listed here, leave the capture pending.
        /// </summary>
        private void OnCameraSensorEvent(CameraSensorEvent cameraSensorEvent)
        {
            switch (cameraSensorEvent.Status)
            {
                case CameraSensorStatus.Busy:
                    _alertService.LongAlert("Camera is busy");
                    CompleteTask(false);
                    break;

                case CameraSensorStatus.Idle:
                    //ignore
                    break;

                case CameraSensorStatus.NoCameras:
                    _alertService.LongAlert("No sensors found");
                    CompleteTask(false);
                    break;

                case CameraSensorStatus.NoSensors:
                    _alertService.LongAlert("Capture failed");
                    CompleteTask(false);
                    break;

                case CameraSensorStatus.NotConnected:
                    _alertService.LongAlert("Camera is not connected");
                    CompleteTask(false);
                    break;
            }
        }

        /// <summary>
        /// The busy flag is cleared before the task completes, so code continuing from the returned
        /// task can start a new capture right away.
        /// </summary>
        private void CompleteTask(bool result)
        {
            _isBusy = false;
            // The handlers are detached here too, so after a failing sensor event a later trigger
            // result (of this or another taker's capture) cannot complete the task again.
            UnsubscribeFromCameraManagerEvents();
            _completionSource?.SetResult(result);
        }
    }
}
