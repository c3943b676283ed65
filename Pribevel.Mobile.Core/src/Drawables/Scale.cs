/*
 * Holds the two ruler ends and the real-world length the ruler stands for, and derives real-world
 * coordinates for the ends from their normalised positions.
 */
using System;
using Pribevel.Mobile.Core.Extensions;

namespace Pribevel.Mobile.Core.Drawables
{
    public class Scale
    {
        public ScalePoint Point1 { get; set; }

        public ScalePoint Point2 { get; set; }

        public double RulerLength { get; set; } = 1;

        /// <summary>
        /// Puts Point1 at the origin and Point2 at RulerLength along the unit direction between
        /// them; (0.1,0.1) to (0.4,0.5) gives Point2 (0.6, 0.8) times RulerLength.
        /// </summary>
        public void UpdateWorldScale()
        {
            if (Point1 != null && Point2 != null)
            {
                var x = Point2.NormalisedX - Point1.NormalisedX;
                var y = Point2.NormalisedY - Point1.NormalisedY;
                var distance = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));

                Point1.RealWorldX = 0;
                Point1.RealWorldY = 0;
                Point2.RealWorldX = Math.Cos(Math.Acos(x / distance)) * RulerLength;
                Point2.RealWorldY = Math.Sin(Math.Asin(y / distance)) * RulerLength;
            }
        }
    }
}
