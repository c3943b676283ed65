/*
 * Carries only its sender; the type itself signals volume up.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class VolumeUpMessage : Message
    {
        public VolumeUpMessage(object sender) : base(sender)
        {
        }
    }
}
