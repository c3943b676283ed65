/*
 * Carries only its sender; its type alone marks that syncing has begun.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class SyncingStartedMessage : Message
    {
        public SyncingStartedMessage(object sender) : base(sender)
        {
        }
    }
}
