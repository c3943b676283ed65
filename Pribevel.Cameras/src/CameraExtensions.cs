/*
 * Gathers the sensors of all cameras, or, when a camera is given, only of cameras whose name
 * exactly equals its name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pribevel.Cameras
{
    public static class CameraExtensions
    {
        public static IEnumerable<ICameraSensor> GetSensors(this IEnumerable<ICamera> cameras, ICamera camera = null)
        {
            return cameras.Where(x => (camera?.Name ?? x.Name) == x.Name).SelectMany(x => x.Sensors);
        }
    }
}
