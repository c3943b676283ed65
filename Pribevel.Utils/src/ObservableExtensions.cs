/*
 * Lets callers subscribe to an IObservable with three delegates, which are wrapped in a
 * DelegateObserver; the returned IDisposable ends the subscription.
 */
using System;

namespace Pribevel.Utils
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> next, Action<Exception> exception, Action completed)
        {
            var observer = new DelegateObserver<T>(next, exception, completed);
            return observable.Subscribe(observer);
        }
    }
}
