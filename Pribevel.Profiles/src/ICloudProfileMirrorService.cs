using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Interface for various device level mirroring tasks.
    /// </summary>
    public interface ICloudProfileMirrorService
    {
        /// <summary>
        /// Downloads all profiles of a particular type from any cloud hosting services and saves them to the local database.
        /// </summary>
        /// <typeparam name="P">The profile type parameter.</typeparam>
        Task DownloadProfiles <P>(IProfileSerializer<P> profileSerializer) where P : BaseProfile, new();

        /// <summary>
        /// Downloads the cloud profiles when the device comes online.
        /// </summary>
        Task DownloadCloudProfiles();
    }
}
