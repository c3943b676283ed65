/*
 * Names an image item by Guid, the action requested on it from four choices, and its MIME type.
 * All three are fixed at construction and read-only afterwards.
 */
using System;

namespace Pribevel.Mobile.Core.Messaging
{
    public class ImageItemActionMessage
    {
        public enum ItemAction
        {
            Edit,
            Delete,
            Retake,
            View
        }

        public Guid Id { get; }

        public ItemAction Action { get; }

        public string MimeType { get; }

        public ImageItemActionMessage(Guid id, ItemAction action, string mimeType)
        {
            Id = id;
            Action = action;
            MimeType = mimeType;
        }
    }
}
