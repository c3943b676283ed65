using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the Button is held down for LongPressMilliseconds without being released.
    /// </summary>
    public class LongPressButtonBehaviour : LongPressBehaviourBase<Button>
    {
        protected override void OnAttachedTo(Button bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Pressed += OnPressed;
            bindable.Released += OnReleased;
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            bindable.Pressed -= OnPressed;
            bindable.Released -= OnReleased;
            base.OnDetachingFrom(bindable);
        }
    }
}
