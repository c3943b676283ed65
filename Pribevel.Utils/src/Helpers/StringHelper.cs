/*
 * Adds string extensions for case-insensitive equality, appending a line only when it has text,
 * and formatting two optional numbers as a range.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pribevel.Utils.Helpers
{
    public static class StringHelper
    {
        public static bool EqualsIgnoreCase(this string a, string b)
        {
            // Uses the current culture's rules, so results can differ between cultures; two nulls
            // compare as equal.
            return string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);
        }

        public static void AppendLineWithValue(this StringBuilder sb, string value)
        {
            // Null or empty values are skipped, so no blank line is added.
            if(!string.IsNullOrEmpty(value))
            {
                sb.AppendLine(value);
            }
        }

        public static string NumberRange<T>(T? a, T? b, string seperator= " to ") where T: struct
        {
            var equalityComparer = EqualityComparer<T?>.Default;
            
            // For example, (1, 3) gives "1 to 3", (2, 2) gives "2", (null, 5) gives "5", and
            // (null, null) gives an empty string.
            if (a.HasValue && b.HasValue)
            {
                if(!equalityComparer.Equals(a, b))
                {
                    return $"{a}{seperator}{b}";
                }
                return a.ToString();
            }
            else if (a.HasValue)
            {
                return a.ToString();
            }
            else if(b.HasValue)
            {
                return b.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
