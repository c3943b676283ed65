/*
 * Message object carrying one settable string, set at construction.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class CleanupMessage
    {
        public string Message { get; set; }

        public CleanupMessage(string msg)
        {
            Message = msg;
        }
    }
}
