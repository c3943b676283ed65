/*
 * String constants naming standard camera settings, from exposure and focus controls to sensor
 * geometry and view angles.
 */
namespace Pribevel.Cameras
{
    public class StandardSettings
    {
        public const string CameraMode = "CameraMode";
        public const string AutoFocus = "AutoFocus";
        public const string FStop = "FStop";
        public const string LensFocusDistance = "LensFocusDistance";
        public const string ShutterSpeed = "ShutterSpeed";
        public const string ISO = "ISO";
        public const string EVCompensation = "EVCompensation";
        public const string WhiteBalance = "WhiteBalance";
        public const string GPSTagging = "GPSTagging";
        public const string JpegCompressionQuality = "JpegCompressionQuality";
        /// <summary>
        /// Unlike its neighbours, this value starts with a lower-case letter; with ordinal string
        /// keys, such as CameraSettings uses, only this exact spelling matches.
        /// </summary>
        public const string RotationDegrees = "rotationDegrees";
        public const string TargetMimeType = "TargetMimeType";
        public const string DirectoryMonitorReadMode = "DirectoryMonitorReadMode";

        public const string FocalLength = "FocalLength";
        public const string SensorWidth = "SensorWidth";
        public const string SensorHeight = "SensorHeight";
        /// <summary>
        /// The two view-angle constants store short codes that differ from their field names.
        /// </summary>
        public const string HorizontalViewAngle = "HAOV";
        public const string VerticalViewAngle = "VAOV";
        public const string NativeAspect = "NativeAspect";
    }
}
