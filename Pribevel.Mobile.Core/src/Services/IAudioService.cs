/*
 * Contract with a single call that plays the shutter sound.
 */
namespace Pribevel.Mobile.Core.Services
{
    public interface IAudioService
    {
        void PlayShutterSound();
    }
}
