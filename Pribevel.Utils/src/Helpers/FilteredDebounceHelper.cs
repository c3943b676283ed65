/*
 * Runs keyed actions once each after a delay, where adding an action under an existing key
 * replaces the pending one and restarts its wait. A background task started by the constructor
 * polls the shared dictionary every Delay and runs each due action on that task, until Dispose
 * cancels the token. Actions therefore fire up to about one polling interval after their due time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Utils.Helpers
{
    /// <summary>
    /// RunAt is fixed when the item is built, as the local clock plus the requested wait.
    /// </summary>
    class DebounceItem
    {
        public Action Action { get; private set; }

        public DateTime RunAt { get; private set; }

        public DebounceItem(Action action, TimeSpan runIn)
        {
            Action = action;
            RunAt = DateTime.Now.Add(runIn);
        }
    }

    public class FilteredDebounceHelper : IDisposable
    {
        public TimeSpan Delay { get; private set; } = TimeSpan.FromMilliseconds(100);

        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        private readonly ConcurrentDictionary<string, DebounceItem> _debounceItems = new ConcurrentDictionary<string, DebounceItem>();

        public FilteredDebounceHelper()
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                Task.Run(async () =>
                {
                    while (!_tokenSource.IsCancellationRequested)
                    {
                        CheckItems();
                        await Task.Delay(Delay, _tokenSource.Token);
                    }
                }, _tokenSource.Token);
            }
            catch { }
        }

        private void CheckItems()
        {
            var now = DateTime.Now;

            _debounceItems.ToArray();
            // Actions run in RunAt order on the polling task. An exception thrown by an action
            // is ignored.
            foreach (var item in _debounceItems.OrderBy(x => x.Value.RunAt))
            {
                if (item.Value.RunAt < now)
                {
                    // Removes the entry only if the key still maps to this same item, so an action
                    // replaced by Add while this loop ran is not invoked and the newer one stays
                    // pending.
                    if (((ICollection<KeyValuePair<string, DebounceItem>>)_debounceItems).Remove(item))
                    {
                        try
                        {
                            item.Value.Action.Invoke();
                        }
                        catch { }
                    }
                }
            }
        }

        public bool Add(string key, Action action, TimeSpan debounce)
        {
            var item = new DebounceItem(action, debounce);

            DebounceItem existingItem;
            // Returns false if another thread changed or added the key between the lookup and the
            // write.
            if (_debounceItems.TryGetValue(key, out existingItem))
            {
                return _debounceItems.TryUpdate(key, item, existingItem);
            }

            return _debounceItems.TryAdd(key, item);
        }

        public void Dispose()
        {
            _tokenSource.Cancel();
        }
    }
}
