using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    /// <summary>
    /// Label whose font the platform renderer shrinks until the text fits its width.
    /// </summary>
    public class AutoSizeLabel : Label
    {
        public static readonly BindableProperty HighlightProperty = BindableProperty.Create(nameof(Highlight), typeof(bool), typeof(AutoSizeLabel), false);

        public bool Highlight
        {
            get => (bool)GetValue(HighlightProperty);
            set => SetValue(HighlightProperty, value);
        }
    }
}
