/*
 * Which sensor source captures, with what settings, into which image type.
 */
using Pribevel.Imaging;

namespace Pribevel.Cameras.Capture;

public interface ICaptureOperationTarget {
    CameraSettings Settings { get; set; }
    SensorSources TargetSensorSource { get; set; }
    string ImageTypeName { get; set; }
}
