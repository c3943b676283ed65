/*
 * Holds at most one InternalCameraNoPrompt and announces it through connect and disconnect events;
 * TakePhotoButtonRenderer finds this manager by DeviceName and calls AddCamera or RemoveCamera as
 * its camera fragment is created or removed.
 */
using System;
using Camera2Basic;
using Pribevel.Cameras;
using Pribevel.Imaging;
using Pribevel.Utils;

namespace Pribevel.Mobile.Droid.Cameras
{
    class InternalCameraNoPromptDeviceManager : IDeviceManager
    {
        InternalCameraNoPrompt _camera;

        public string DeviceName { get { return "AndroidInternalNoPrompt"; } }
        public event CameraConnectedHandler OnCameraConnected;
        public event CameraDisconnectedHandler OnCameraDisconnected;

        public void Initialise()
        {
        }

        public void Connect()
        {
            throw new NotImplementedException();
        }

        public void AddCamera(Camera2Basic.DirectCameraFragment cameraFragment) 
        {
            // A later AddCamera keeps the first camera and its fragment, yet still raises
            // OnCameraConnected again.
            if(_camera == null)
            {
                _camera = new InternalCameraNoPrompt(cameraFragment);
            }
            OnCameraConnected?.Invoke(_camera);
        }

        public void RemoveCamera()
        {
            if(_camera != null)
            {
                OnCameraDisconnected?.Invoke(_camera);
                _camera = null;
            }
        }
    }
}
