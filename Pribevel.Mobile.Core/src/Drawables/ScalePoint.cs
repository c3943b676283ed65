/*
 * Holds one end of the scale ruler: its normalised image position, the real-world coordinates that
 * Scale assigns, and whether it can move, which draws a highlight.
 */
using System;

namespace Pribevel.Mobile.Core.Drawables
{
    public class ScalePoint
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// In pixels, the red ring reaches 4 + 4 = 8 around a white dot of radius 4.
        /// </summary>
        public static int PointRadius
        {
            get => 4;
        }

        public static int PointBorderThickness
        {
            get => 4;
        }

        public static float NormalisedHighlightRadius
        {
            get => 0.025f;
        }

        public double NormalisedX { get; set; }

        public double NormalisedY { get; set; }

        public double RealWorldX { get; set; }

        public double RealWorldY { get; set; }

        public bool CanMove { get; set; }
    }
}
