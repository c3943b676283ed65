/*
 * Reports a count of unsynced imagery along with its sender; the count is fixed at construction.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class UnsyncedImageryCountMessage : Message
    {
        public int Count { get; private set; }

        public UnsyncedImageryCountMessage(object sender, int unsyncedPhotoCount) : base(sender)
        {
            Count = unsyncedPhotoCount;
        }
    }
}
