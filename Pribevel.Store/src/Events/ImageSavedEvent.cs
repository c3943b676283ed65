/*
 * Carries the local image that has just been saved.
 */
namespace Pribevel.Store.Events
{
    using Models;

    public class ImageSavedEvent
    {
        public LocalImageModel Image { get; }

        public ImageSavedEvent(LocalImageModel image)
        {
            Image = image;
        }
    }
}
