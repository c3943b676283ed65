/*
 * Times either a synchronous action or an awaited task and passes the elapsed time to a callback;
 * the generic overload also returns the task's result.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Pribevel.Utils.Diagnostics
{
    public static class StopwatchHelper
    {
        public static void Measure(Action action, Action<TimeSpan> onComplete)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            action.Invoke();
            watch.Stop();

            // If the action throws, this line is never reached, so the callback runs only after
            // the action completes successfully.
            onComplete.Invoke(watch.Elapsed);
        }

        public static async Task MeasureAsync(Func<Task> action, Action<TimeSpan> onComplete)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // The watch keeps running across the await, so the elapsed time covers the whole
            // asynchronous operation, not just its synchronous start.
            await action.Invoke();
            watch.Stop();

            onComplete.Invoke(watch.Elapsed);
        }

        public static async Task<T> MeasureAsync<T>(Func<Task<T>> action, Action<TimeSpan> onComplete)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            T result = await action.Invoke();
            watch.Stop();
            
            onComplete.Invoke(watch.Elapsed);

            return result;
        }
    }
}
