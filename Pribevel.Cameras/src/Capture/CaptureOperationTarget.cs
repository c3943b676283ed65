/*
 * One requested output: the sensor source to capture from, the settings to use, and an image type
 * name.
 */
using Pribevel.Imaging;

namespace Pribevel.Cameras.Capture
{
    public class CaptureOperationTarget : ICaptureOperationTarget
    {
        public CameraSettings Settings { get; set; }

        public SensorSources TargetSensorSource { get; set; }

        public string ImageTypeName { get; set; }
    }
}
