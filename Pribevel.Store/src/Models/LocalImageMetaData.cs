/*
 * Stores image metadata as named groups of key/value pairs. An instance can be built from
 * read-only nested dictionaries, deep-copied through a JSON round trip, or exported as plain
 * nested dictionaries whose inner maps are JSON copies.
 */
using System.Collections.Generic;
using System.Linq;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Newtonsoft.Json;

namespace Pribevel.Store.Models
{
    public class LocalImageMetaData : IDeepCopy<LocalImageMetaData>
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json serialize this internal field, which the JSON round
        /// trip in DeepCopy needs in order to carry any data.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, LocalImageMetaDataValues> Definitions = new Dictionary<string, LocalImageMetaDataValues>();

        public LocalImageMetaData() { }

        public LocalImageMetaData(IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> values)
        {
            // Null input leaves Definitions empty instead of throwing.
            if (values == null)
            {
                return;
            }

            foreach (var outer in values)
            {
                // Each inner map is rebuilt with ToDictionary, so later changes to the source
                // dictionaries do not reach this object, but the values themselves are shared
                // references; a null inner dictionary makes ToDictionary throw
                // ArgumentNullException.
                Definitions.Add(outer.Key, new LocalImageMetaDataValues()
                {
                    Values = outer.Value.ToDictionary(pair => pair.Key, pair => pair.Value)
                });
            }
        }

        public LocalImageMetaData DeepCopy()
        {
            return JsonHelper.TryDeserialize(
                       JsonHelper.TrySerialize(this), // attempt to serialize current state
                       () => new LocalImageMetaData()); // fallback to new state
        }

        public Dictionary<string, Dictionary<string, object>> ToOnlyDictionaries()
        {
            var dictionaries = new Dictionary<string, Dictionary<string, object>>();

            foreach (KeyValuePair<string, LocalImageMetaDataValues> definition in Definitions)
            {
                // Each group comes back as its own JSON copy, so callers can change the result
                // without affecting this object.
                dictionaries.Add(definition.Key, definition.Value.CopyValues());
            }

            return dictionaries;
        }

        public class LocalImageMetaDataValues
        {
            /// <summary>
            /// Marked JsonProperty for the same reason as Definitions: without it the JSON copies
            /// would lose the values.
            /// </summary>
            [JsonProperty]
            internal Dictionary<string, object> Values = new Dictionary<string, object>();

            public Dictionary<string, object> CopyValues()
            {
                var importedValues = Values;

                // A failed round trip returns an empty dictionary instead of an error, so a failed
                // copy cannot be told apart from a group with no values.
                return JsonHelper.TryDeserialize(
                       JsonHelper.TrySerialize(importedValues),
                       () => new Dictionary<string, object>());
            }
        }
    }
}
