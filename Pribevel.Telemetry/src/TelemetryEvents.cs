/*
 * Event names passed to the loggers as eventName, each made of an area prefix and one or more
 * action parts joined by dots. The lifecycle helpers in TelemetryLoggerExtensions use
 * ApplicationStart, ApplicationExit, ApplicationSignIn and ApplicationSignOut. All names are
 * declarators of one const statement, so a new name goes into the comma list before the closing
 * semicolon. The string value, not the identifier, is what reaches the telemetry, so renaming a
 * constant leaves recorded data alone, while changing a value splits records between the old and
 * new names.
 */
namespace Pribevel.Telemetry
{
    public class TelemetryEvents
    {
        /// <summary>
        /// Several identifiers differ from their values, so searches should use the value:
        /// ValidateCollections is "Validation.Collections.Complete", ValidateOverlappingImagery and
        /// ValidateDuplicateImages likewise end in "Complete", CameraReadLocalFileEXIFData is
        /// "Camera.ReadingLocalFileEXIFData", CameraChangeMimeType ends in lowercase "Mimetype",
        /// and AndroidCaptureError uses the "MobileCamera" prefix. CameraPipelineSensorEvent has
        /// the same value as TelemetryErrors.CameraPipelineSensorEvent.
        /// </summary>
        public const string ApplicationStart = "Application.Start",
                            ApplicationSignIn = "Application.SignIn",
                            ApplicationSignOut = "Application.SignOut",
                            ApplicationSignInOffline = "Application.SignInOffline",
                            ApplicationError = "Application.Error",
                            ApplicationEvent = "Application.Event",
                            ApplicationExit = "Application.Exit",

                            CameraConnected = "Camera.Connected",
                            CameraDisconnected = "Camera.Disconnected",
                            CameraTakingPhoto = "Camera.TakingPhoto",

                            MirrorImagesStarted = "Mirror.Images.Started",
                            MirrorImagesStopped = "Mirror.Images.Stopped",
                            MirrorImagesBuildingJobs = "Mirror.Images.BuildingJobs",

                            ProfileChanged = "Profile.Changed",
                            ProfileDownloadCloudProfiles = "Profile.DownloadCloudProfiles",
                            ProfileImportJsonProfiles = "Profile.ImportJsonProfiles",
                            ProfileSyncing = "Profile.Syncing",

                            SupportPackageGenerate = "SupportPackage.Generate",

                            UploadPreparationStarted = "UploadPreparation.Started",
                            UploadPreparationCompleted = "UploadPreparation.Completed",
                            UploadStarted = "Upload.Started",
                            UploadStopped = "Upload.Stopped",
                            UploadSucceeded = "Upload.Succeeded",
                            UploadCancelled = "Upload.Cancelled",

                            ValidationStarted = "Validation.Started",
                            ValidationStopped = "Validation.Stopped",
                            ValidateCollections = "Validation.Collections.Complete",
                            ValidateOverlappingImagery = "Validation.OverlappingImagery.Complete",
                            ValidateDuplicateImages = "Validation.DuplicateImages.Complete",

                            ValidatorStarted = "Validator.Started",
                            ValidatorStopped = "Validator.Stopped",

                            StoreManagerGetAllLookups = "StoreManager.GetAllLookups",

                            CameraPipelineSensorEvent = "CameraPipeline.SensorEvent",
                            CameraPipelineImageResult = "CameraPipeline.ImageResult",
                            CameraPipleineCaptureStarted = "CameraPipeline.Capture.Started",
                            ApplicationSignInFailedOffline = "Application.SignInFailed.Offline",
                            CameraPhotoCaptureStart = "Camera.PhotoCapture.Start",
                            CameraPhotoCaptureProcess = "Camera.PhotoCapture.Process",
                            CameraTransferringFile = "Camera.TransferringFile",
                            CameraReadLocalFileEXIFData = "Camera.ReadingLocalFileEXIFData",
                            CameraDeletingLocalFiles = "Camera.DeletingLocalFiles",
                            CameraDeletingTemporaryFile = "Camera.DeletingTemporaryFile",
                            CameraSetDeviceNotBusy = "Camera.SetDeviceNotBusy",
                            CameraRotatingImage = "Camera.RotatingImage",
                            CameraSaveWithCompression = "Camera.SaveWithCompression",
                            CameraChangeMimeType = "Camera.ChangeMimetype",

                            ClientUploadFeatures = "Client.UploadFeatures",
                            ClientAddImagery = "Client.AddImagery",
                            ClientHttpResponse = "Client.HttpResponse",

                            AndroidCaptureError = "MobileCamera.Android.Error";

    }
}
