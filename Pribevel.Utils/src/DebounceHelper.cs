using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Utils
{
    /// <summary>
    /// Runs a function once calls have stopped for the delay. Each call cancels the one pending
    /// before it, whose task then completes without running its function.
    /// </summary>
    public class DebounceHelper
    {
        private readonly int _delayMs;
        private CancellationTokenSource _pending;

        public DebounceHelper(int delayMs)
        {
            _delayMs = delayMs;
        }

        public async Task DebounceFunc(Func<Task> func)
        {
            var current = new CancellationTokenSource();
            var previous = Interlocked.Exchange(ref _pending, current);
            previous?.Cancel();

            try
            {
                await Task.Delay(_delayMs, current.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            await func();
        }
    }
}
