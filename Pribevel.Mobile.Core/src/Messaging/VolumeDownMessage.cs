/*
 * Carries only its sender; the type itself signals volume down.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class VolumeDownMessage : Message
    {
        public VolumeDownMessage(object sender) : base(sender)
        {
        }
    }
}
