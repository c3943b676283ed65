using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    /// <summary>
    /// RadioButton given its own type so the platform renderer can be registered against it.
    /// </summary>
    public class PribevelRadioButton : RadioButton
    {
    }
}
