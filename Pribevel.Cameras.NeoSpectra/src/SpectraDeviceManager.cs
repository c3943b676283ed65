/*
 * Keeps the current spectral camera. Each connect attempt builds a new SpectraCamera named
 * CamName, and only one that reports a status other than NOT_CONNECTED replaces Camera and raises
 * OnCameraConnected. Renaming disconnects, stores the new name and reconnects, in that order. The
 * void methods start the async work without awaiting it.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    using System;

    using System.Threading.Tasks;

    public class SpectraDeviceManager : IDeviceManager
    {
        /// <summary>
        /// Starts as an unconnected SpectraCamera, so it is not null unless a caller assigns null.
        /// </summary>
        public ISpectraCamera Camera;

        /// <summary>
        /// Very Important , since the camera only has this name used to identify hardware
        /// </summary>
        public string DeviceName => "NeoSpectraScanner";

        /// <summary>
        /// Passed by InitialiseAsync as the new camera's Name.
        /// </summary>
        public string CamName { get; private set; } = "";

        public event CameraConnectedHandler OnCameraConnected;
        public event CameraDisconnectedHandler OnCameraDisconnected;
        public SpectraDeviceManager()
        {
            Camera = new SpectraCamera();
        }

        /// <summary>
        /// Returns before connecting finishes, so Camera may still be the previous one.
        /// </summary>
        public void Connect()
        {
            InitialiseAsync();
        }

        public void Initialise()
        {
            InitialiseAsync();
        }

        public void Disconnect()
        {
            DisconnectAsync();
        }


        /// <summary>
        /// The work is not awaited; ChangeDeviceNameAsync runs the disconnect and reconnect in order.
        /// </summary>
        public void ChangeDeviceName(string name)
        {
            ChangeDeviceNameAsync(name);
        }

        /// <summary>
        /// The disconnect finishes before CamName changes, so the release acts on the old camera
        /// and the reconnect uses the new name.
        /// </summary>
        public async Task ChangeDeviceNameAsync(string name)
        {
            await DisconnectAsync();
            CamName = name;
            await InitialiseAsync();
        }

        /// <summary>
        /// A camera that fails to connect is dropped; Camera keeps its previous value and no event
        /// fires.
        /// </summary>
        public async Task InitialiseAsync()
        {
            var cam = new SpectraCamera();
            cam.Name = CamName;
            await cam.InitializeAsync();

            // For a SpectraCamera, GetStatus tries Init again if the first attempt left it
            // unconnected.
            if (await cam.GetStatus() != CameraStatus.NOT_CONNECTED)
            {
                Camera = cam;
                OnCameraConnected?.Invoke(Camera);
            }
        }

        public async Task DisconnectAsync()
        {
            // For a SpectraCamera the status check itself tries to connect, so an unconnected
            // camera may connect here and then be released.
            if (Camera == null || await Camera.GetStatus() == CameraStatus.NOT_CONNECTED)
            {
                return;
            }

            await Camera.ReleaseAsync();
            OnCameraDisconnected?.Invoke(Camera);
        }
    }
}
