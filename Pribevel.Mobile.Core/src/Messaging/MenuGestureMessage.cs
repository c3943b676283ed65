/*
 * Passes a sender to the Message base and carries one flag allowing or blocking the menu gesture.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class MenuGestureMessage : Message
    {
        public bool AllowMenuGesture { get; private set; }

        public MenuGestureMessage(object sender, bool allowMenuGesture) : base(sender)
        {
            AllowMenuGesture = allowMenuGesture;
        }
    }
}
