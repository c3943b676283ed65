/*
 * A Button subclass that adds nothing beyond what Button provides.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    public class FieldModeFullScreenDisplay : Button
    {
        public FieldModeFullScreenDisplay()
        {
        }
    }
}
