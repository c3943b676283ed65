/*
 * Reads and writes values in LocalAttributes, which maps a definition name to a
 * LocalAttributeValues whose Values map attribute names to objects. The typed getters read through
 * GetAttribute and turn the stored object into text with ToString before parsing it, so a number
 * stored as a double can be read back as an int and the reverse. Writes create a definition on
 * first use and overwrite repeated keys.
 */
using System.Collections.Generic;
using Pribevel.Store.Models;

namespace Pribevel.Store.Extensions
{
    public static class AttributeExtensions
    {
        public static bool HasAttribute(this LocalAttributes src, string definitionName, string attributeName)
        {
            // Whitespace-only names return false here, whereas GetAttribute rejects only null or
            // empty names and would still look a whitespace name up.
            if (string.IsNullOrWhiteSpace(definitionName) || string.IsNullOrWhiteSpace(attributeName))
            {
                return false;
            }

            // True only when both the definition and the key exist; the stored value itself may
            // still be null.
            return src.Definitions.TryGetValue(definitionName,out var definitions) && definitions.Values.ContainsKey(attributeName);
        }

        public static object GetAttribute(this LocalAttributes src, string definitionName, string attributeName)
        {
            if (!string.IsNullOrEmpty(definitionName) &&
                !string.IsNullOrEmpty(attributeName) &&
                src.Definitions.TryGetValue(definitionName, out var values) && 
                values.Values.TryGetValue(attributeName, out var value))
            {
                return value;
            }
            return null;
        }

        public static string GetStringAttribute(this LocalAttributes src, string definitionName, string attributeName)
        {
            return src.GetAttribute(definitionName, attributeName)?.ToString();
        }

        public static double? GetDoubleAttribute(this LocalAttributes value, string definitionName, string attributeName)
        {
            // A missing attribute gives a null string, which TryParse rejects, so the result is
            // null rather than zero; non-numeric text also gives null.
            if (double.TryParse(value.GetStringAttribute(definitionName, attributeName), out double result))
            {
                return result;
            }

            return null;
        }

        public static int? GetIntAttribute(this LocalAttributes value, string definitionName, string attributeName)
        {
            // Fractions do not parse: a stored 3 reads back as 3, but a stored 3.5 becomes "3.5"
            // and gives null.
            if (int.TryParse(value.GetStringAttribute(definitionName,attributeName), out int result))
            {
                return result;
            }

            return null;
        }

        public static void ClearAttribute(this LocalAttributes src, string definitionName)
        {
            // Replaces any existing entry or creates one, so the definition exists afterwards but
            // is empty.
            src.Definitions[definitionName] = new LocalAttributes.LocalAttributeValues();
        }

        public static void AddAttribute(this LocalAttributes src, string definitionName, string attributeName, object value)
        {
            if (!src.Definitions.TryGetValue(definitionName, out var values))
            {
                values = new LocalAttributes.LocalAttributeValues();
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

        public static void RemoveAttribute(this LocalAttributes src, string definitionName, string attributeName)
        {
            if (src.Definitions.TryGetValue(definitionName, out var values) && values.Values.ContainsKey(attributeName))
            {
                values.Values.Remove(attributeName);
            }
        }

        public static void Copy(this LocalAttributes target, LocalAttributes.LocalAttributeValues src, string definitionName, string attributeName, object defaultValue)
        {
            // When the source lacks the attribute, defaultValue is written instead, so the target
            // always ends up holding the key.
            if (src.Values.TryGetValue(attributeName, out var value))
            {
                target.AddAttribute(definitionName, attributeName, value);
            }
            else
            {
                target.AddAttribute(definitionName, attributeName, defaultValue);
            }
        }
    }
}
