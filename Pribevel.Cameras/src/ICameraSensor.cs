/*
 * Named, typed sensor linked back to its owning camera.
 */
namespace Pribevel.Cameras;

public interface ICameraSensor {

    ICamera Camera {
        get;
    }

    string Name { get; }
    string SensorType { get; }
}
