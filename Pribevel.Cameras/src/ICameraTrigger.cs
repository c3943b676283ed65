/*
 * One camera, the sensors to fire on it and their settings.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras;

public interface ICameraTrigger {

    ICamera Camera { get; set; }

    List<ICameraSensor> TargetSensors { get; set; }

    CameraSettings Settings { get; set; }
}
