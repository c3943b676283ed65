/*
 * Adapts the PubSub library's default Hub to IEventService, passing every publish, subscribe and
 * unsubscribe call straight through.
 */
using Pribevel.Utils;
using PubSub;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public class PubSubEventService : IEventService
    {
        public void Publish<T>(T data)
        {
            _hub.Publish(data);
        }

        public Task PublishAsync<T>(T data)
        {
            return _hub.PublishAsync(data);
        }

        public void Subscribe<T>(object subscriber, System.Action<T> handler)
        {
            _hub.Subscribe(subscriber, handler);
        }

        public void Unsubscribe<T>(object subscriber, System.Action<T> handler)
        {
            _hub.Unsubscribe(subscriber, handler);
        }

        /// <summary>
        /// Removes this subscriber's handlers for every message type.
        /// </summary>
        public void Unsubscribe(object subscriber)
        {
            _hub.Unsubscribe(subscriber);
        }

        /// <summary>
        /// Every instance of this service uses Hub.Default, so all of them share one set of
        /// subscriptions.
        /// </summary>
        private readonly Hub _hub = Hub.Default;
    }
}
