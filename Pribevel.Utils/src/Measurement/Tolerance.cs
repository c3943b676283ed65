/*
 * Compares doubles within a non-negative decimal tolerance, defaulting to 0.001 with any sign
 * dropped. Values are converted to decimal first, so NaN, infinities or magnitudes beyond decimal
 * range make Convert.ToDecimal throw.
 */
using System;

namespace Pribevel.Utils.Measurement
{
    public class Tolerance
    {
        public decimal Value { get; }

        public Tolerance(decimal value = 0.001M)
        {
            Value = Math.Abs(value);
        }

        public bool AreEqual(double a, double b)
        {
            return AreEqual(Convert.ToDecimal(a), Convert.ToDecimal(b), Value);
        }

        public static bool AreEqual(decimal a, decimal b, decimal tolerance)
        {
            // Zero tolerance means exact equality; otherwise the difference must be strictly below
            // it, so with 0.001, 1.0 and 1.0009 are equal but 1.0 and 1.001 are not.
            return tolerance == 0 ? (a == b) : Math.Abs(a - b) < tolerance;
        }

        public bool LessThan(double left, double right)
        {
            return LessThan(Convert.ToDecimal(left), Convert.ToDecimal(right), Value);
        }

        public bool GreaterThan(double left, double right)
        {
            return GreaterThan(Convert.ToDecimal(left), Convert.ToDecimal(right), Value);
        }

        /// <summary>
        /// Lenient: left may exceed right by less than the tolerance, so with 0.001, 1.0005 counts
        /// as less than 1.0.
        /// </summary>
        public static bool LessThan(decimal left, decimal right, decimal tolerance)
        {
            return left < right + tolerance;
        }

        public static bool GreaterThan(decimal left, decimal right, decimal tolerance)
        {
            return left > right - tolerance;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
