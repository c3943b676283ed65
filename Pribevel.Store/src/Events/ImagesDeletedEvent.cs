/*
 * Lists the ids of deleted images, so one event can report a single deletion or a batch.
 */
using System;

namespace Pribevel.Store.Events
{
    public class ImagesDeletedEvent
    {
        public Guid[] ImageIds { get; }

        public ImagesDeletedEvent(Guid[] imageIds)
        {
            ImageIds = imageIds;
        }

        /// <summary>
        /// shortcut to delete single image
        /// </summary>
        public ImagesDeletedEvent(Guid id)
        {
            ImageIds = new[] { id };
        }
    }
}
