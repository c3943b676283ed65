/*
 * Outcome of one capture for a camera sensor: a copied image list, the camera, the sensor and a
 * success flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Pribevel.Imaging;

namespace Pribevel.Cameras
{
    public class CameraTriggerResult
    {
        /// <summary>
        /// Checks the disk on every read: true only if at least one image's file exists at that
        /// moment, and false for an empty list.
        /// </summary>
        public bool HasImages => Images.Any(x => File.Exists(x.Filename));

        public List<IMultibandImage> Images { get; }

        public ICamera Camera { get; }

        public ICameraSensor Sensor { get; }

        public bool Success { get; }

        public CameraTriggerResult(IEnumerable<IMultibandImage> images, ICamera camera, ICameraSensor sensor, bool success)
        {
            Images = images != null ? new List<IMultibandImage>(images) : new List<IMultibandImage>();
            Camera = camera;
            Sensor = sensor;
            Success = success;
        }
    }
}
