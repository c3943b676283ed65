/*
 * Supplies the embedded camera's settings on Android as a new InternalCameraNoPromptSettings
 * instance on each call.
 */
using Pribevel.Cameras;
using Pribevel.Cameras.Mobile;
using Pribevel.Mobile.Droid.Cameras;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.AndroidCameraSettingsProvider))]
namespace Pribevel.Mobile.Droid.Services
{
    public class AndroidCameraSettingsProvider : ICameraSettingsProvider
    {
        public CameraSettings GetEmbededCameraSettings()
        {
            return new InternalCameraNoPromptSettings();
        }
    }
}
