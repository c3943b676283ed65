/*
 * Key strings and event level values used as telemetry property names and values across the
 * loggers and the extension helpers.
 */
namespace Pribevel.Telemetry
{
    /// <summary>
    /// Property keys attached to telemetry. The pribevel keys are the ones that AddGlobals and the
    /// sign-in helpers set and overwrite.
    /// </summary>
    public static class TelemetryPropertyNames
    {
        /// <summary>
        /// These strings are the property names recorded on items, so changing one splits data
        /// between old and new keys. AppInsightsLogger and the extension helpers set only the
        /// pribevel keys and EVENT_LEVEL, and EVENT_LEVEL is filled in only when the caller hasn't
        /// supplied it.
        /// </summary>
        public const string IMAGOUSERNAME = "pribevelUserName",
                            IMAGOSESSIONID = "pribevelSessionId",
                            IMAGOUSERID = "pribevelUserId",
                            IMAGOSOURCE = "pribevelSource",
                            IMAGOSOURCEVERSION = "pribevelSourceVersion",
                            EVENT_LEVEL = "Event.Level",
                            TIME_START = "Time.Start",
                            TIME_ELAPSED = "Time.Elapsed",
                            TIME_ZONE = "Time.Zone",
                            CAMERA_DISPLAYNAME = "Camera.DisplayName",
                            CAMERA_DEVICENAME = "Camera.DeviceName",
                            CAMERA_SERIALNUMBER = "Camera.SerialNumber",
                            CAMERA_CAPTURESETTINGS_DELAY = "Camera.CaptureSettings.DelayAfterCaptureInMilliseconds",
                            CAMERA_CAPTURESETTINGS_ROTATION = "Camera.CaptureSettings.RotationDegrees",
                            Validator = "Validator",                
                            UploadType = "UploadType",
                            UploadFailureReason = "Upload.FailureReason",
                            ProfileType = "ProfileType",
                            PreviousProfileId = "PreviousProfileId",
                            PreviousProfileName = "PreviousProfileName",
                            ProfileId = "ProfileId",
                            ProfileName = "ProfileName";

    }

    public static class TelemetryPropertyValues
    {
        /// <summary>
        /// Sent through ToString(), so the recorded value is the member name, "Information" or
        /// "Error"; renaming a member changes the value sent.
        /// </summary>
        public enum EVENT_LEVEL
        {
            Information,
            Error
        }
    }
}
