using System;
using System.Threading.Tasks;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Callers pass a delegate that changes a settings object, rather than building and saving the
    /// object themselves.
    /// </summary>
    public interface IProfileManagerProvider<G, U>
        where G: BaseProfile, new()
        where U: BaseUserProfile, new()
    {
        /// <summary>
        /// Gets the loaded instance of the profile manager
        /// </summary>
        /// <value>The manager.</value>
        IProfileManager<G, U> Manager { get; }

        /// <summary>
        /// Notifies the container to update the specified profile values.
        /// </summary>
        /// <param name="action">Delegate function to update the global profile.</param>
        Task<G> SaveGlobalSettings(Action<G> action);

        /// <summary>
        /// Notifies the container to update the specified profile values.
        /// </summary>
        /// <param name="action">Delegate function to update the device (metabase) profile.</param>
        Task<U> SaveUserSettings(Action<U> action);

    }
}
