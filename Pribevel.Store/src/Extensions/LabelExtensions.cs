/*
 * Reads, writes and removes label values in LocalLabels, which uses the same two-level layout as
 * the attribute helpers: a definition name maps to a LocalLabelValues whose Values map label names
 * to objects.
 */
using Pribevel.Store.Models;
using System.Collections.Generic;

namespace Pribevel.Store.Extensions
{
    public static class LabelExtensions
    {
        public static object GetLabel(this LocalLabels src, string definitionName, string attributeName)
        {
            if (src.Definitions.TryGetValue(definitionName, out var values))
            {
                if (values.Values.TryGetValue(attributeName, out var value))
                {
                    return value;
                }
            }
            return null;
        }

        public static string GetStringLabel(this LocalLabels src, string definitionName, string attributeName)
        {
            // Unlike GetStringAttribute, this casts instead of calling ToString, so a label stored
            // as a number or any other non-string type reads as null.
            return src.GetLabel(definitionName, attributeName) as string;
        }

        public static void AddLabel(this LocalLabels src, string definitionName, string attributeName, object value)
        {
            // The definition is created on first write, and an existing key is overwritten rather
            // than rejected.
            if (!src.Definitions.TryGetValue(definitionName, out var values))
            {
                values = new LocalLabels.LocalLabelValues();
                src.Definitions[definitionName] = values;
            }

            if (values.Values.ContainsKey(attributeName))
            {
                values.Values[attributeName] = value;
            }
            else
            {
                values.Values.Add(attributeName, value);
            }
        }

        public static void RemoveLabel(this LocalLabels src, string definitionName, string attributeName)
        {
            // Missing labels are ignored, and a definition emptied by removal stays in place.
            if (src.Definitions.TryGetValue(definitionName, out var values) && values.Values.ContainsKey(attributeName))
            {
                values.Values.Remove(attributeName);
            }
        }
    }
}
