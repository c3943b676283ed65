using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// Connects the embedded camera "MobileEmbeded" as soon as it is registered; its settings come from
    /// the platform's provider (none when no provider is registered).
    /// </summary>
    public class EmbededDeviceManager : IDeviceManager
    {
        readonly ICameraSettingsProvider _settingsProvider;
        EmbededCamera _camera;

        public string DeviceName { get { return CommonCameras.MobileEmbeded; } }
        public event CameraConnectedHandler OnCameraConnected;
        public event CameraDisconnectedHandler OnCameraDisconnected;

        public EmbededDeviceManager(ICameraSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public void Initialise()
        {
            Connect();
        }

        public void Connect()
        {
            if (_camera == null)
            {
                _camera = new EmbededCamera(_settingsProvider?.GetEmbededCameraSettings());
            }
            OnCameraConnected?.Invoke(_camera);
        }
    }
}
