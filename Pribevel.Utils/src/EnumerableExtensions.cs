using System;
using System.Collections.Generic;
using System.Linq;

namespace Pribevel.Utils
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Groups the items into lists by key, keeping their order within each list.
        /// </summary>
        public static Dictionary<TKey, List<T>> ToGroupedDictionary<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            return items
                .GroupBy(keySelector)
                .ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// Groups by the first key, then within each group by the second key.
        /// </summary>
        public static Dictionary<TKey1, Dictionary<TKey2, List<T>>> ToGroupedDictionary<T, TKey1, TKey2>(this IEnumerable<T> items, Func<T, TKey1> keySelector1, Func<T, TKey2> keySelector2)
        {
            return items
                .GroupBy(keySelector1)
                .ToDictionary(group => group.Key, group => group.ToGroupedDictionary(keySelector2));
        }
    }
}
