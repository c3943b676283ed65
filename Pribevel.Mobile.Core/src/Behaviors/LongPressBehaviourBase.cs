using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the attached element is held down for LongPressMilliseconds without being released.
    /// Subclasses hook OnPressed and OnReleased to the element's Pressed and Released events.
    /// </summary>
    public abstract class LongPressBehaviourBase<T> : BehaviorBase<T> where T : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LongPressBehaviourBase<T>), null);

        private const int LongPressMilliseconds = 500;

        /// <summary>
        /// Counts presses, so a timer left from an earlier press that was already released does
        /// nothing.
        /// </summary>
        private int _pressCount;
        private bool _isPressed;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected void OnPressed(object sender, EventArgs e)
        {
            _isPressed = true;
            var press = ++_pressCount;
            Device.StartTimer(TimeSpan.FromMilliseconds(LongPressMilliseconds), () =>
            {
                if (_isPressed && press == _pressCount && Command?.CanExecute(null) == true)
                {
                    Command.Execute(null);
                }
                return false;
            });
        }

        protected void OnReleased(object sender, EventArgs e)
        {
            _isPressed = false;
        }
    }
}
