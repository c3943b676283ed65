/*
 * A Xamarin.Forms image source that holds a deferred async loader for a multiband image; GetImage
 * runs the loader again on every call.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Imaging;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Helper
{

    public class StoreDatabaseImageSource : ImageSource
    {
        private readonly Func<Task<IMultibandImage>> _getImage;
        public StoreDatabaseImageSource(Func<Task<IMultibandImage>> imageGetter)
        {
            _getImage = imageGetter;
        }

        public Task<IMultibandImage> GetImage()
        {
            return _getImage();
        }
    }
}
