/*
 * Set of camera triggers passed to ICameraManager.PrepareCaptureAsync.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras;

public interface ICameraArray {

    List<ICameraTrigger> Triggers { get; set; }
}
