/*
 * Names the camera and sensor chosen as the default for one sensor source.
 */
using Pribevel.Imaging;



namespace Pribevel.Cameras
{
    public class DefaultSensorDefinition
    {
        public SensorSources SensorSource { get; set; }

        public string CameraName { get; set; }

        public string SensorName { get; set; }
    }
}
