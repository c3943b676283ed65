/*
 * Registers the gallery camera with whoever subscribes to OnCameraConnected. Initialise connects
 * at once, and each Connect reports the same AndroidGallery instance, which is made on the first
 * call.
 */
using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// Connects the gallery camera "AndroidGallery" as soon as it is registered.
    /// </summary>
    public class GalleryDeviceManager : IDeviceManager
    {
        ICamera _camera;

        public string DeviceName { get { return CommonCameras.AndroidGallery; } }
        public event CameraConnectedHandler OnCameraConnected;
        public event CameraDisconnectedHandler OnCameraDisconnected;

        public void Initialise()
        {
            Connect();
        }

        public void Connect()
        {
            if (_camera == null)
            {
                // Kept across calls, so repeated Connect calls hand out one camera and subscribers
                // to its events stay attached.
                _camera = new AndroidGallery();
            }
            OnCameraConnected?.Invoke(_camera);
        }
    }
}
