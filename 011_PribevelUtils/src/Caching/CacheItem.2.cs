using System;

namespace Pribevel.Utils.Caching;

public class CacheItem<TResult>(TimeSpan expiresIn, TResult data)
{
    public TResult Data { get; } = data;

    /// <summary>
    /// Fixed at construction from the local clock; a zero span is already expired.
    /// </summary>
    public DateTime Expires { get; } = DateTime.Now + expiresIn;
}
