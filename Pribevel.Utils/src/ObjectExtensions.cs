using System;
using System.Linq;
using System.Reflection;

namespace Pribevel.Utils
{
    /// <summary>
    /// Reflection and Guid key helpers.
    /// </summary>
    public static class ObjectExtensions
    {

        /// <summary>
        /// Copies each readable source property whose same-named destination property has a
        /// non-private instance setter and an assignable type. Unmatched or mismatched properties
        /// are skipped silently.
        /// </summary>
        public static void CopyPropertiesShallowReflection(this object source, object destination, bool ignoreNullProperties = false)
        {
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");
            var typeDest = destination.GetType();
            var q =
                from srcProp in source.GetType().GetProperties()
                let targetProperty = typeDest.GetProperty(srcProp.Name)
                where srcProp.CanRead
                && targetProperty != null
                && (targetProperty.GetSetMethod(true) != null && !targetProperty.GetSetMethod(true).IsPrivate)
                && (targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
                select new { sourceProperty = srcProp, targetProperty = targetProperty };


            foreach (var props in q)
            {
                var propValue = props.sourceProperty.GetValue(source, null);
                // When ignoreNullProperties is set, a null source value leaves the existing
                // destination value unchanged instead of clearing it.
                if (propValue == null && ignoreNullProperties)
                    continue;
                props.targetProperty.SetValue(destination, propValue, null);
            }
        }


        /// <summary>
        /// Return true if g is an empty GUID value.
        /// </summary>
        /// <param name="g">The Guid to test.</param>
        /// <returns></returns>
        public static bool IsEmpty(this Guid g) => g == Guid.Empty;


        /// <summary>
        /// Returns null if the Guid is an Empty guid, otherwise it returns a lower cased string conversion of the Guid.
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        public static string ToKey(this Guid g) => g == Guid.Empty ? null : g.ToString().ToLowerInvariant();

        /// <summary>
        /// Same as IsEmpty, but allows you to test against a Guid? nullable value.
        /// </summary>
        /// <param name="idMyabe">The value to test.</param>
        /// <returns>true if empty or null; otherwise false</returns>
        public static bool IsEmpty(this Guid? idMyabe) => (idMyabe ?? Guid.Empty) == Guid.Empty;

        /// <summary>
        /// Same as ToKey() except for nullable values.
        /// </summary>
        /// <param name="idMyabe">The value to convert to a key.</param>
        /// <returns>Returns null if the Guid is an Empty guid (or NULL), otherwise it returns a lower cased string conversion of the Guid.</returns>
        public static string ToKey(this Guid? idMyabe)
        {
            var val = idMyabe ?? Guid.Empty;
            return val == Guid.Empty ? null : val.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Same as ToKey() for a boxed Guid; any other value gives its ToString(), and null gives
        /// null.
        /// </summary>
        public static string ToKey(this object value) => value is Guid g ? g.ToKey() : value?.ToString();

        /// <summary>
        /// Converts the string to a guid if it can, otherwise we return an empty guid value.
        /// </summary>
        /// <param name="val">The guid as string.</param>
        /// <returns>If parsing succeeds, the Guid value. Otherwise the Empty Guid value (which may be valid semantically).</returns>
        public static Guid ToGuid(this string val)
        {
            // Guid.TryParse accepts a null string and returns false, so null gives Guid.Empty. A
            // parsed all-zero Guid cannot be told apart from a failed parse.
            if (Guid.TryParse(val, out var result))
            {
                return result;
            }
            return Guid.Empty;
        }


        /// <summary>
        /// Converts the string to a nullable guid type if the string can be parsed into a guid. Otherwise null is returned.
        /// </summary>
        /// <param name="val">The string to parse.</param>
        /// <returns>If parsing succeeds, the Guid value. Otherwise null.</returns>
        public static Guid? ToNullableGuid(this string val)
        {
            if (Guid.TryParse(val, out var result))
            {
                return new Guid?(result);
            }
            return null;
        }
    }


}
