/*
 * Message with no data; its type alone is its content.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class MappingUndoMessage
    {
        public MappingUndoMessage()
        {
        }
    }
}
