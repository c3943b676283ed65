using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the ImageButton is held down for LongPressMilliseconds without being released.
    /// </summary>
    public class LongPressImageButtonBehaviour : BehaviorBase<ImageButton>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LongPressImageButtonBehaviour), null);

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

        private void OnPressed(object sender, EventArgs e)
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

        private void OnReleased(object sender, EventArgs e)
        {
            _isPressed = false;
        }
    }
}
