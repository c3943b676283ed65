/*
 * Pairs a camera with the sensors to capture from and the settings to apply first.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras
{
    public class CameraTrigger : ICameraTrigger
    {

        public ICamera Camera { get; set; }

        public List<ICameraSensor> TargetSensors { get; set; }

        public CameraSettings Settings { get; set; }
    }
}
