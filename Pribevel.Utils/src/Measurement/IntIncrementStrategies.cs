using System;
using Pribevel.Utils.Models;

namespace Pribevel.Utils.Measurement
{
    /// <summary>
    /// Next box-number range for IncrementHelper. Box numbers are whole and inclusive: with overlap
    /// the next range starts on the last box (5 to 7 with length 2 gives 7 to 9), without overlap
    /// it starts on the box after it (5 to 7 gives 8 to 10). The length is End minus Start.
    /// </summary>
    public static class IntIncrementStrategies
    {
        /// <summary>
        /// A single box number moved by length, and by at least one box, so box 5 with length 0
        /// gives box 6.
        /// </summary>
        public static NumberRange<int> IncrementAsScalar(int start, int length)
        {
            var value = start + Math.Max(length, 1);
            return new NumberRange<int>(value, value);
        }

        public static NumberRange<int> DecrementAsScalar(int start, int length)
        {
            var value = start - Math.Max(length, 1);
            return new NumberRange<int>(value, value);
        }

        public static NumberRange<int> Increment(int start, int end, int length)
        {
            return new NumberRange<int>(end + 1, end + 1 + length);
        }

        public static NumberRange<int> IncrementWithOverlap(int start, int end, int length)
        {
            return new NumberRange<int>(end, end + length);
        }

        public static NumberRange<int> Decrement(int start, int end, int length)
        {
            return new NumberRange<int>(start - 1 - length, start - 1);
        }

        public static NumberRange<int> DecrementWithOverlap(int start, int end, int length)
        {
            return new NumberRange<int>(start - length, start);
        }
    }
}
