using System;

using Pribevel.Cameras.Actions;
using Pribevel.Imaging;
using Pribevel.Utils;

namespace Pribevel.Cameras.Capture
{
    /// <summary>
    /// One sensor result, paired with the capture target that was requested and, when known, the
    /// imagery target it belongs to.
    /// </summary>
    public class CaptureImageResult
    {
        // Result of a given run of the camera for a Single Target
        public CameraTriggerResult SensorResult { get; set; }

        // The target requested for the camera
        public ICaptureOperationTarget CaptureTarget { get; set; }

        // The location the image was targeted at; may be null
        public INamedImageryTarget ImageryTarget { get; set; }
    }
}
