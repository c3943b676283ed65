/*
 * Wraps Json.NET serialization and deserialization so that failure yields a caller-chosen fallback
 * instead of an exception. Each serialize overload returns the fallback when the item is null or
 * when JsonConvert throws, and each deserialize overload returns it when the text is null, empty,
 * whitespace or fails to parse. The overloads without a fallback use an empty string.
 */
using System;
using Newtonsoft.Json;

namespace Pribevel.Utils.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// Forwards to the fallback overload with an empty-string default.
        /// </summary>
        public static string TrySerialize<T>(T item) => 
            TrySerialize(item, () => string.Empty);

        public static string TrySerialize<T>(T item, JsonConverter converter) =>
            TrySerialize(item, () => string.Empty, converter);

        /// <summary>
        /// Unlike its siblings, this overload is an extension method, so it can be called as
        /// item.TrySerialize(settings).
        /// </summary>
        public static string TrySerialize<T>(this T item, JsonSerializerSettings jsonSerializerSettings) =>
            TrySerialize(item, () => string.Empty, jsonSerializerSettings);

        public static string TrySerialize<T>(T item, Formatting formatting) =>
            TrySerialize(item, () => string.Empty, formatting);

        /// <summary>
        /// The fallback delegate is invoked only when needed, so it can build an expensive default
        /// lazily; for a value-type T the null test never fails.
        /// </summary>
        public static string TrySerialize<T>(T item, Func<string> defaultvalue)
        {
            if (item != null)
            {
                try
                {
                    return JsonConvert.SerializeObject(item);
                }
                catch { }
            }

            return defaultvalue();
        }

        public static string TrySerialize<T>(T item, Func<string> defaultvalue, JsonConverter converter)
        {
            if (item != null)
            {
                try
                {
                    return JsonConvert.SerializeObject(item, converter);
                }
                catch { }
            }

            return defaultvalue();
        }

        public static string TrySerialize<T>(T item, Func<string> defaultvalue, JsonSerializerSettings jsonSerializerSettings)
        {
            if (item != null)
            {
                try
                {
                    return JsonConvert.SerializeObject(item, jsonSerializerSettings);
                }
                catch { }
            }

            return defaultvalue();
        }

        public static string TrySerialize<T>(T item, Func<string> defaultvalue, Formatting formatting)
        {
            if (item != null)
            {
                try
                {
                    return JsonConvert.SerializeObject(item, formatting);
                }
                catch { }
            }

            return defaultvalue();
        }

        /// <summary>
        /// Whitespace text goes straight to the fallback without calling Json.NET; every exception
        /// from DeserializeObject is swallowed the same way.
        /// </summary>
        public static T TryDeserialize<T>(string json, Func<T> defaultvalue)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    // Valid JSON that deserializes to null, such as the literal null, is returned
                    // as-is rather than replaced by the fallback.
                    return JsonConvert.DeserializeObject<T>(json);
                }
                catch { }
            }

            return defaultvalue();
        }

        public static T TryDeserialize<T>(string json, Func<T> defaultvalue, JsonConverter converter)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(json, converter);
                }
                catch { }
            }

            return defaultvalue();
        }

        public static T TryDeserialize<T>(string json, Func<T> defaultvalue, JsonSerializerSettings jsonSerializerSettings)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings);
                }
                catch { }
            }

            return defaultvalue();
        }
    }
}
