/*
 * Holds objects under string keys until each entry's expiry time passes, in one concurrent
 * dictionary shared by callers and a background loop. The constructor starts that loop, which
 * removes expired entries about once a second. Get also drops an expired entry it finds. Dispose
 * stops the loop and empties the dictionary, after which Get and Set throw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Utils.Caching;

public class MemoryCache : IDisposable
{
    private readonly ConcurrentDictionary<string, CacheItem<object>> _cache = new ConcurrentDictionary<string, CacheItem<object>>();
    private readonly CancellationTokenSource _cancellationToken;
    private bool _disposedValue;

    public MemoryCache()
    {
        _cancellationToken = new CancellationTokenSource();
        StartCleanupTask();
    }

    private void StartCleanupTask()
    {
        // The task is not kept, so it ends only through the token cancelled in Dispose.
        _ = Task.Run(async () =>
        {
            try
            {
                while (!_cancellationToken.IsCancellationRequested)
                {
                    // The delay observes the token, so Dispose ends a pending wait at once; the
                    // resulting OperationCanceledException is caught below.
                    await Task.Delay(TimeSpan.FromSeconds(1), _cancellationToken.Token);
                    // Works on a snapshot array, so the scan runs over a fixed set of entries
                    // while other threads add or remove keys.
                    var list = _cache.ToArray();
                    var now = DateTime.Now;
                    foreach (KeyValuePair<string, CacheItem<object>> kvp in list)
                    {
                        if (kvp.Value.Expires <= now)
                            _ = _cache.TryRemove(kvp.Key, out _);
                    }
                }
            }
            catch (OperationCanceledException) { }
        });
    }

    public int Count => _cache.Count;

    public object Get(string key)
    {
        ThrowIfDisposed();

        if (_cache.TryGetValue(key, out CacheItem<object> item))
        {
            if (item.Expires > DateTime.Now)
                return item.Data;

            _ = _cache.TryRemove(key, out _);
        }
        // A missing key, an expired entry and a stored null all give the same null result.
        return null;
    }

    public bool Set(string key, object value, TimeSpan expiresIn)
    {
        ThrowIfDisposed();

        var newItem = new CacheItem<object>(expiresIn, value);
        // Replaces the entry only if it is still the one just read; returns false if another
        // thread changed or removed it in between, and likewise TryAdd fails if a key appeared
        // meanwhile.
        if (_cache.TryGetValue(key, out var currentItem))
            return _cache.TryUpdate(key, newItem, currentItem);

        return _cache.TryAdd(key, newItem);
    }

    public void Clear()
    {
        _cache.Clear();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _cancellationToken.Cancel();
                _cache.Clear();
            }

            _disposedValue = true;
        }
    }

    private void ThrowIfDisposed()
    {
        if (_disposedValue)
            throw new ObjectDisposedException(nameof(MemoryCache));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
