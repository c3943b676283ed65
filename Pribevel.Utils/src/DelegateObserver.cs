/*
 * Wraps three delegates, one for each observer notification, so lambdas can stand in wherever an
 * IObserver<T> is expected.
 */
using System;

namespace Pribevel.Utils
{
    /// <summary>
    /// An IObserver that hands each notification to the delegate given for it.
    /// </summary>
    public class DelegateObserver<T> : IObserver<T>
    {
        private readonly Action<T> _next;
        private readonly Action<Exception> _error;
        private readonly Action _completed;

        /// <summary>
        /// Any argument may be null, and its notification is then ignored without error, because
        /// each method calls its delegate through a null-conditional invoke.
        /// </summary>
        public DelegateObserver(Action<T> next, Action<Exception> error, Action completed)
        {
            _next = next;
            _error = error;
            _completed = completed;
        }

        public void OnNext(T value)
        {
            _next?.Invoke(value);
        }

        public void OnError(Exception error)
        {
            _error?.Invoke(error);
        }

        public void OnCompleted()
        {
            _completed?.Invoke();
        }
    }
}
