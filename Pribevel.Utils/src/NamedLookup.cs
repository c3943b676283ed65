/*
 * Keeps a thread-safe map from string ids to display text and wraps results in IdAndTextValue
 * pairs. Set stores or overwrites an entry, and Get returns the stored text, or a caller-supplied
 * default when the id is empty or unknown.
 */
using System;
using System.Collections.Concurrent;

namespace Pribevel.Utils
{
    public class IdAndTextValue
    {
        protected IdAndTextValue()
        {
        }
        public IdAndTextValue(string id, string text)
        {
            Id = id;
            Text = text;
        }
        /// <summary>
        /// A null or empty Guid becomes a null Id, since ToKey maps Guid.Empty to null.
        /// </summary>
        public IdAndTextValue(Guid? newId, string newText)
            : this((newId ?? Guid.Empty).ToKey(), newText)
        {
        }

        public string Id { get; set; }
        public string Text { get; set; }
    }

    public class NamedLookup
    {
        public IdAndTextValue Get(Guid id, string defaultText = "")
        {
            // Guid.ToString() yields the same lowercase text as ToKey for a non-empty Guid, so
            // this finds entries stored by Set(Guid).
            return Get(id.ToString(), defaultText);
        }
        public IdAndTextValue Get(string id, string defaultText = "")
        {
            if (string.IsNullOrEmpty(id))
                return new IdAndTextValue(string.Empty, defaultText);

            data.TryGetValue(id, out string nameOrNull);
            return new IdAndTextValue(id, nameOrNull ?? defaultText);
        }

        public void Set(string id, string text)
        {
            // Last write wins; a null id is stored under the empty key.
            data.AddOrUpdate(id ?? string.Empty, text, (keyedId, oldValue) => { return text; });
        }
        public void Set(Guid id, string text)
        {
            data.AddOrUpdate(id.ToKey(), text, (keyedId, oldValue) => { return text; });
        }

        private ConcurrentDictionary<string, string> data = new ConcurrentDictionary<string, string>();
    }

}
