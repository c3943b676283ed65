/*
 * Picks which increment strategy builds the next NumberRange from an options object, with one
 * overload for double and one for int that follow the same decision order. IsScalar is checked
 * first, then Increment, then ApplyOverlap, so a scalar request ignores both End and ApplyOverlap.
 */
using Pribevel.Utils.Measurement;
using Pribevel.Utils.Models;

namespace Pribevel.Utils.Helpers
{
    /// <summary>
    /// Increment and ApplyOverlap start true, so a new options object selects the forward
    /// overlapping strategy unless changed.
    /// </summary>
    public class IncrementOptions<T> where T : struct
    {
        public bool Increment { get; set; } = true;

        public bool ApplyOverlap { get; set; } = true;

        public bool IsScalar { get; set; }

        /// <summary>
        /// Start and End are set only through the constructor, unlike the other options.
        /// </summary>
        public T Start { get; }

        public T End { get; }

        /// <summary>
        /// Not set by the constructor; it stays default(T), which is zero, until assigned.
        /// </summary>
        public T RequiredLength { get; set; }

        public IncrementOptions(T start, T end)
        {
            Start = start;
            End = end;
        }
    }

    public static class IncrementHelper
    {
        /// <summary>
        /// The returned range comes straight from the chosen DoubleIncrementStrategies call; the
        /// options are not checked here.
        /// </summary>
        public static NumberRange<double> Next(IncrementOptions<double> options)
        {
            if (options.IsScalar)
            {
                return options.Increment ?
                    DoubleIncrementStrategies.IncrementAsScalar(options.Start, options.RequiredLength) :
                    DoubleIncrementStrategies.DecrementAsScalar(options.Start, options.RequiredLength);
            }
            
            if (options.Increment)
            {
                return options.ApplyOverlap ?
                    DoubleIncrementStrategies.IncrementWithOverlap(options.Start, options.End, options.RequiredLength) :
                    DoubleIncrementStrategies.Increment(options.Start, options.End, options.RequiredLength);
            }
            
            return options.ApplyOverlap 
                ? DoubleIncrementStrategies.DecrementWithOverlap(options.Start, options.End, options.RequiredLength) 
                : DoubleIncrementStrategies.Decrement(options.Start, options.End, options.RequiredLength);
        }

        /// <summary>
        /// Same branching as the double overload, routed to IntIncrementStrategies.
        /// </summary>
        public static NumberRange<int> Next(IncrementOptions<int> options)
        {
            if (options.IsScalar)
            {
                return options.Increment ?
                    IntIncrementStrategies.IncrementAsScalar(options.Start, options.RequiredLength) :
                    IntIncrementStrategies.DecrementAsScalar(options.Start, options.RequiredLength);
            }

            if (options.Increment)
            {
                return options.ApplyOverlap ?
                    IntIncrementStrategies.IncrementWithOverlap(options.Start, options.End, options.RequiredLength) :
                    IntIncrementStrategies.Increment(options.Start, options.End, options.RequiredLength);
            }

            return options.ApplyOverlap
                ? IntIncrementStrategies.DecrementWithOverlap(options.Start, options.End, options.RequiredLength)
                : IntIncrementStrategies.Decrement(options.Start, options.End, options.RequiredLength);
        }
    }
}
