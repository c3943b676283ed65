/*
 * Named device source with Initialise and Connect calls, raising camera connect and disconnect
 * events.
 */
namespace Pribevel.Cameras;

public interface IDeviceManager {

    string DeviceName { get; }

    void Initialise();

    void Connect();

    event CameraConnectedHandler OnCameraConnected;
    event CameraDisconnectedHandler OnCameraDisconnected;
}
