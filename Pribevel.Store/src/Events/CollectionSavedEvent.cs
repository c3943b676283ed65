/*
 * Carries the local collection that has just been saved to its listeners.
 */
namespace Pribevel.Store.Events
{
    using Models;

    public class CollectionSavedEvent
    {
        public LocalCollectionModel Collection { get; }

        public CollectionSavedEvent(LocalCollectionModel collection)
        {
            Collection = collection;
        }
    }
}
