using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the ImageButton is held down for LongPressMilliseconds without being released.
    /// </summary>
    public class LongPressImageButtonBehaviour : LongPressBehaviourBase<ImageButton>
    {
        protected override void OnAttachedTo(ImageButton bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Pressed += OnPressed;
            bindable.Released += OnReleased;
        }

        protected override void OnDetachingFrom(ImageButton bindable)
        {
            bindable.Pressed -= OnPressed;
            bindable.Released -= OnReleased;
            base.OnDetachingFrom(bindable);
        }
    }
}
