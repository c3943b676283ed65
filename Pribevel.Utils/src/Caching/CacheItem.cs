/*
 * Pairs a value with an expiry time, computed once from the local clock when the item is created.
 */
using System;

namespace Pribevel.Utils.Caching
{
    public class CacheItem<T>
    {
        public DateTime Expires { get; private set; }
        public T Data { get; private set; }

        public CacheItem(TimeSpan expiresIn, T data)
        {
            Expires = DateTime.Now.Add(expiresIn);
            Data = data;
        }
    }
}
