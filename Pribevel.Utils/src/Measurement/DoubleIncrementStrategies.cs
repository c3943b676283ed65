using Pribevel.Utils.Models;

namespace Pribevel.Utils.Measurement
{
    /// <summary>
    /// Next depth interval for IncrementHelper. Depths are continuous, so the next interval starts
    /// where the last one ends, with or without overlap: ranges that only share an end point
    /// neither overlap nor leave a gap (see RangeWithId). For example 10 to 10.5 with length 0.5
    /// gives 10.5 to 11 going up and 9.5 to 10 going down.
    /// </summary>
    public static class DoubleIncrementStrategies
    {
        /// <summary>
        /// A single value moved up by length: 10 with length 0.5 gives 10.5.
        /// </summary>
        public static NumberRange<double> IncrementAsScalar(double start, double length)
        {
            var value = start + length;
            return new NumberRange<double>(value, value);
        }

        public static NumberRange<double> DecrementAsScalar(double start, double length)
        {
            var value = start - length;
            return new NumberRange<double>(value, value);
        }

        public static NumberRange<double> Increment(double start, double end, double length)
        {
            return new NumberRange<double>(end, end + length);
        }

        public static NumberRange<double> IncrementWithOverlap(double start, double end, double length)
        {
            return new NumberRange<double>(end, end + length);
        }

        public static NumberRange<double> Decrement(double start, double end, double length)
        {
            return new NumberRange<double>(start - length, start);
        }

        public static NumberRange<double> DecrementWithOverlap(double start, double end, double length)
        {
            return new NumberRange<double>(start - length, start);
        }
    }
}
