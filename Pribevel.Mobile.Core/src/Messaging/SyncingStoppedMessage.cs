/*
 * Marks the end of syncing. ErrorMessage starts as the constructor's text and can still be set
 * afterwards.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class SyncingStoppedMessage : Message
    {
        public string ErrorMessage { get; set; }
        public SyncingStoppedMessage(object sender, string message) : base(sender)
        {
            ErrorMessage = message;
        }
    }
}
