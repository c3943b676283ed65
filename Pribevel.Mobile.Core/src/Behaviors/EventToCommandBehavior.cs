/*
 * Looks up the event named by EventName on the attached view's runtime type by reflection and
 * subscribes a delegate built from OnEvent that matches the event's handler type. When the event
 * fires, its arguments go to Command, which runs only if it can execute them. Detaching removes
 * the same delegate.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    /// <summary>
    /// Runs Command, with the event's arguments, whenever the attached view raises the event named
    /// by EventName.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        private EventInfo _eventInfo;
        private Delegate _eventHandler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // EventName is read only here, at attach time, so changing it later does not move the
            // subscription. A name the view's type does not have throws.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
            {
                throw new ArgumentException($"EventToCommandBehavior: can't find an event named '{EventName}'");
            }

            // OnEvent takes (object, object), so CreateDelegate can bind it to any handler type
            // whose sender and argument types are reference types, such as
            // EventHandler<FocusEventArgs>.
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _eventHandler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removal needs a delegate equal to the one that was added, which is why it is kept in
            // _eventHandler.
            _eventInfo?.RemoveEventHandler(bindable, _eventHandler);
            _eventHandler = null;

            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // Command is read on every event, so a rebound command takes effect at once. A null
            // command means the event is ignored.
            if (Command != null && Command.CanExecute(eventArgs))
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
