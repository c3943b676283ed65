/*
 * Base for messenger payloads; it records the object that sent them.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class Message
    {
        public object Sender { get; }

        public Message(object sender)
        {
            Sender = sender;
        }
    }
}
