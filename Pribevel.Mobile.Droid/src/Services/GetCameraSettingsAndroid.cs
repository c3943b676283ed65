/*
 * Returns the Android no-prompt internal camera settings, a new InternalCameraNoPromptSettings on
 * each call, for the core app's camera-settings service.
 */
using Android;
using Pribevel.Mobile.Core.Services;
using MvvmCross;


[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.GetCameraSettingsAndroid))]
namespace Pribevel.Mobile.Droid.Services
{
    /// <summary>
    /// Android implementation of IGetCameraSettings
    /// </summary>
    public class GetCameraSettingsAndroid : IGetCameraSettings
    {
        public Pribevel.Cameras.CameraSettings InternalCameraNoPrompt()
        {
            return new Cameras.InternalCameraNoPromptSettings();
        }
    }
}
