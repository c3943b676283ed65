/*
 * Dotted names for error conditions, grouped by area prefix. CameraPipelineSensorEvent and
 * UnknownError have the same values as constants in TelemetryEvents and UploadFailureReasons, so
 * the string alone doesn't show which set it came from.
 */
namespace Pribevel.Telemetry
{
    public class TelemetryErrors
    {
        public const string CameraBusy = "Camera.Busy";
        public const string CameraNotConnected = "Camera.NotConnected";
        public const string SignInNoCredentials = "SignIn.Failed.NoCredentials";
        public const string SignInFailed = "SignIn.Failed";
        public const string SignInFailedOfflineFailed = "SignIn.Failed.OfflineSignInFailed";
        public const string UploadFailed = "Upload.Failed";
        public const string CameraPipelineSensorEvent = "CameraPipeline.SensorEvent";
        public const string UnknownError = "UnknownError";
    }
}
