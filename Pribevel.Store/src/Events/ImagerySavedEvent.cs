/*
 * Carries the local imagery record that has just been saved.
 */
namespace Pribevel.Store.Events
{
    using Models;

    public class ImagerySavedEvent
    {
        public LocalImageryModel Imagery { get; }

        public ImagerySavedEvent(LocalImageryModel imagery)
        {
            Imagery = imagery;
        }
    }
}
