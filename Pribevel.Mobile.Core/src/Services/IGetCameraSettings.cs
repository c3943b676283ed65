/*
 * Single-method contract whose InternalCameraNoPrompt returns a CameraSettings object.
 */
using Pribevel.Cameras;

namespace Pribevel.Mobile.Core.Services
{
    public interface IGetCameraSettings
    {
        CameraSettings InternalCameraNoPrompt();
    }
}
