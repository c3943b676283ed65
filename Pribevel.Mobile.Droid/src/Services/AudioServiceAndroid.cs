/*
 * Plays the system shutter-click sound, creating a new MediaActionSound on each call.
 */
using Android.Media;
using Pribevel.Mobile.Core;
using Pribevel.Mobile.Core.Services;
using MvvmCross;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.AudioServiceAndroid))]
namespace Pribevel.Mobile.Droid.Services
{
    public class AudioServiceAndroid : IAudioService
    {
        public void PlayShutterSound()
        {
            var player = new Android.Media.MediaActionSound();
            player.Play(Android.Media.MediaActionSoundType.ShutterClick);
        }
    }
}
