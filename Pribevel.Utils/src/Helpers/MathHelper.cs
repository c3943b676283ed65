/*
 * Clamp pins a double into [min, max], checking min first; IsBetweenInclusive tests membership in
 * that closed interval.
 */
namespace Pribevel.Utils.Helpers
{
    public static class MathHelper
    {
        public static double Clamp(double value, double min, double max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static bool IsBetweenInclusive(double value, double min, double max)
        {
            return value >= min && value <= max;   
        }
    }
}
