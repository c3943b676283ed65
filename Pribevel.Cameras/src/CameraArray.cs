/*
 * Holds the list of camera triggers that make up one capture.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras
{
    public class CameraArray : ICameraArray
    {
        public List<ICameraTrigger> Triggers { get; set; }
    }
}
