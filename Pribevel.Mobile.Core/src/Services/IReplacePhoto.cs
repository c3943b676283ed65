using System.Threading.Tasks;
using Pribevel.Store;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Services
{
    public interface IReplacePhoto
    {
        /// <summary>
        /// Takes a new photo into the given target; true when one was saved.
        /// </summary>
        Task<bool> ReplacePhoto(ImageryTarget imageryTarget, IStoreProvider storeProvider, IProfileService profileService);
    }
}
