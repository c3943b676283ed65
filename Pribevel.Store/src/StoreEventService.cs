/*
 * Forwards the events of whichever store the provider currently holds to the application event
 * service, wrapping each payload in a matching event object. It listens to the provider's
 * StoreChanging and StoreChanged notifications, detaching its seven handlers from the outgoing
 * store before a swap and attaching them to the incoming store afterwards. Because both steps read
 * the provider's Store property at the moment they run, the changing-then-changed order is what
 * keeps handlers off replaced stores. Dispose detaches only from the provider.
 */
using Pribevel.Store.Events;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;

namespace Pribevel.Store
{
    public class StoreEventService : IStoreEventService, IDisposable
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IEventService _eventService;

        public StoreEventService(IStoreProvider storeProvider, IEventService eventService)
        {
            _storeProvider = storeProvider;
            _eventService = eventService;

            // Only the provider is subscribed here; handlers reach a store the next time
            // StoreChanged fires.
            _storeProvider.StoreChanged += StoreChanged;
            _storeProvider.StoreChanging += StoreChanging;
        }

        private void StoreChanging(object sender, EventArgs e)
        {
            // Still the store about to be replaced, so the handlers come off it; a null store
            // means nothing was attached.
            var store = _storeProvider.Store;
            if (store != null)
            {
                store.CollectionSaved -= OnCollectionSaved;
                store.ImagerySaved -= OnImagerySaved;
                store.ImageSaved -= OnImageSaved;
                store.ImageDeleted -= OnImageDeleted;
                store.ImagesDeleted -= OnImagesDeleted;
                store.CleanupStarted -= OnCleanupStarted;
                store.CleanupStopped -= OnCleanupStopped;
            }
        }

        private void StoreChanged(object sender, EventArgs e)
        {
            // The newly installed store; the seven events attached here mirror the seven removed
            // in StoreChanging, so any event added to one list must be added to the other.
            var store = _storeProvider.Store;
            if (store != null)
            {
                store.CollectionSaved += OnCollectionSaved;
                store.ImagerySaved += OnImagerySaved;
                store.ImageSaved += OnImageSaved;
                store.ImageDeleted += OnImageDeleted;
                store.ImagesDeleted += OnImagesDeleted;
                store.CleanupStarted += OnCleanupStarted;
                store.CleanupStopped += OnCleanupStopped;
            }
        }

        private void OnCollectionSaved(object sender, LocalCollectionModel collection)
        {
            _eventService.Publish(new CollectionSavedEvent(collection));
        }

        private void OnImagerySaved(object sender, LocalImageryModel imagery)
        {
            _eventService.Publish(new ImagerySavedEvent(imagery));
        }

        private void OnImageSaved(object sender, LocalImageModel image)
        {
            _eventService.Publish(new ImageSavedEvent(image));
        }

        private void OnImagesDeleted(object sender, Guid[] iamgeIds)
        {
            _eventService.Publish(new ImagesDeletedEvent(iamgeIds));
        }

        private void OnImageDeleted(object sender, Guid imageId)
        {
            // A single id is wrapped in a one-element array so subscribers handle single and batch
            // deletions through the same event type.
            _eventService.Publish(new ImagesDeletedEvent(new Guid[] { imageId }));
        }

        private void OnCleanupStarted(object sender, EventArgs e)
        {
            // Start of cleanup: running is true, there is no error and no message.
            _eventService.Publish(new CleanupEvent(true, false, null));
        }

        private void OnCleanupStopped(object sender, string errmsg)
        {
            // The error flag is true only when the message has non-whitespace text, so null or "
            // " publishes (false, false, message) and "disk full" publishes (false, true, "disk
            // full").
            _eventService.Publish(new CleanupEvent(false, !string.IsNullOrWhiteSpace(errmsg), errmsg));
        }

        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the provider subscriptions from the constructor are removed here.
                    _storeProvider.StoreChanged -= StoreChanged;
                    _storeProvider.StoreChanging -= StoreChanging;
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
