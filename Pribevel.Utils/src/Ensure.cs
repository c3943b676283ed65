using System;
using System.Collections.Generic;

namespace Pribevel.Utils
{
    /// <summary>
    /// Guard clauses. Each returns the value it checked, so a check can sit in an assignment.
    /// </summary>
    public static class Ensure
    {
        public static T IsNotDefault<T>(T value, string paramName = null)
        {
            return Argument.IsNotDefault(value, paramName);
        }

        public static class Argument
        {
            /// <summary>
            /// Throws ArgumentException when the value equals default(T), e.g. Guid.Empty.
            /// </summary>
            public static T IsNotDefault<T>(T value, string paramName = null)
            {
                if (EqualityComparer<T>.Default.Equals(value, default(T)))
                {
                    throw new ArgumentException("Value must not be the default value.", paramName);
                }

                return value;
            }
        }

        public static class String
        {
            /// <summary>
            /// Throws ArgumentException when the value is null, empty or only white space.
            /// </summary>
            public static string IsNotNullOrWhiteSpace(string value, string paramName = null)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Value must not be null, empty or white space.", paramName);
                }

                return value;
            }
        }
    }
}
