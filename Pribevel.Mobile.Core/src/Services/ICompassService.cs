/*
 * Returns one Xamarin.Essentials CompassData asynchronously; avg defaults to 1.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Services
{
    public interface ICompassService
    {
        Task<CompassData> GetReadingAsync(int avg = 1);
    }
}
