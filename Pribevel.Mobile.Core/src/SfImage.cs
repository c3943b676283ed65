/*
 * A Xamarin.Forms Image subclass with no added members or behaviour.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core
{
    public class SfImage : Image
    {
        public SfImage()
        {
        }
    }
}
