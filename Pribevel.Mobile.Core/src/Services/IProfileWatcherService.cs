namespace Pribevel.Mobile.Core.Services
{
    public interface IProfileWatcherService
    {
        /// <summary>
        /// Applies the active profile's settings to the services that depend on them.
        /// </summary>
        void ProfileChanged();
    }
}
