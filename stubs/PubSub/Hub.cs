// Stand-in for PubSub.Hub: an event aggregator. Publish<T> delivers the data, on the publisher's
// thread, to every handler whose subscribed type is T or a base type or interface of T. Subscribers
// are held weakly; handlers of subscribers that have been collected are dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PubSub
{
    public class Hub
    {
        public static Hub Default { get; } = new Hub();

        readonly List<Handler> handlers = new List<Handler>();
        readonly object locker = new object();

        public void Publish<T>(T data = default)
        {
            List<Handler> matching;
            lock (locker)
            {
                handlers.RemoveAll(x => !x.Subscriber.IsAlive);
                matching = handlers.Where(x => x.Type.IsAssignableFrom(typeof(T))).ToList();
            }
            foreach (var handler in matching)
            {
                (handler.Action as Action<T>)?.Invoke(data);
            }
        }

        public Task PublishAsync<T>(T data = default)
        {
            return Task.Run(() => Publish(data));
        }

        public void Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (locker)
            {
                handlers.Add(new Handler { Subscriber = new WeakReference(subscriber), Type = typeof(T), Action = handler });
            }
        }

        public void Unsubscribe<T>(object subscriber, Action<T> handler = null)
        {
            lock (locker)
            {
                handlers.RemoveAll(x => x.Subscriber.Target == subscriber && x.Type == typeof(T)
                    && (handler == null || x.Action.Equals(handler)));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (locker)
            {
                handlers.RemoveAll(x => x.Subscriber.Target == subscriber);
            }
        }

        class Handler
        {
            public WeakReference Subscriber;
            public Type Type;
            public Delegate Action;
        }
    }
}
