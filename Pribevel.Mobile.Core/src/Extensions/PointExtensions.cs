/*
 * Maps normalised points onto a canvas rect and measures distances and midpoints for IPoint and
 * ScalePoint, where ScalePoint holds both normalised and real-world coordinates. Normalised values
 * are fractions of the rect, so conversion scales them by the rect's size and offsets them by its
 * left and top edges.
 */
using System;
using Pribevel.Mobile.Core.Drawables;
using Pribevel.Shared.IO.Interfaces;
using SkiaSharp;


namespace Pribevel.Mobile.Core.Extensions
{
    public static class PointExtensions
    {
        /// <summary>
        /// Convert normalized point to skpoint in rect.
        /// </summary>
        public static SKPoint ToSKPoint(this IPoint point, SKRect rect)
        {
            // Example: (0.5, 0.25) in a rect at Left 10, Top 20 that is 200 wide and 100 high
            // gives (110, 45). Values outside 0 to 1 fall outside the rect, because nothing clamps
            // them.
            return new SKPoint(rect.Left + rect.Width * Convert.ToSingle(point.X), rect.Top + rect.Height * Convert.ToSingle(point.Y));
        }

        /// <summary>
        /// Get distance between two normalised points in normalised coordinates.
        /// <param name="point">point.</param>
        /// <param name="endPoint">end point.</param>
        /// <returns>distance between points</returns>
        /// </summary>
        public static double CalculateDistanceTo(this IPoint point, IPoint endPoint)
        {
            return Math.Sqrt(Math.Pow(endPoint.Y - point.Y, 2) + Math.Pow(endPoint.X - point.X, 2));
        }

        public static SKPoint ToSKPoint(this ScalePoint point, SKRect rect)
        {
            return new SKPoint(rect.Left + rect.Width * Convert.ToSingle(point.NormalisedX), rect.Top + rect.Height * Convert.ToSingle(point.NormalisedY));
        }

        /// <summary>
        /// The result is in whatever units the real-world coordinates use and does not depend on
        /// the normalised ones.
        /// </summary>
        public static double CalculateRealWorldDistanceTo(this ScalePoint point, ScalePoint endPoint)
        {
            return Math.Sqrt(Math.Pow(endPoint.RealWorldY - point.RealWorldY, 2) + Math.Pow(endPoint.RealWorldX - point.RealWorldX, 2));
        }

        public static double CalculateNormalisedDistanceTo(this ScalePoint point, ScalePoint endPoint)
        {
            return Math.Sqrt(Math.Pow(endPoint.NormalisedY - point.NormalisedY, 2) + Math.Pow(endPoint.NormalisedX - point.NormalisedX, 2));
        }

        public static ScalePoint CalculateMidpointTo(this ScalePoint point, ScalePoint endPoint)
        {
            // Each coordinate is averaged, but CanMove comes from the first point alone, so
            // argument order matters for that flag.
            return new ScalePoint
            {
                NormalisedX = (point.NormalisedX + endPoint.NormalisedX) / 2,
                NormalisedY = (point.NormalisedY + endPoint.NormalisedY) / 2,
                RealWorldX = (point.RealWorldX + endPoint.RealWorldX) / 2,
                RealWorldY = (point.RealWorldY + endPoint.RealWorldY) / 2,
                CanMove = point.CanMove
            };
        }
    }
}
