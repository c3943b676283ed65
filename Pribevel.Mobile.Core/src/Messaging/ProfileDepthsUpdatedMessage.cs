/*
 * Carries only its sender; its type alone signals updated profile depths.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class ProfileDepthsUpdatedMessage : Message
    {
        public ProfileDepthsUpdatedMessage(object sender) : base(sender)
        {
        }
    }
}
