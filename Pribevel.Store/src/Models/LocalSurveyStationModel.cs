/*
 * Local record of a named survey station in a workspace. It holds a category, X/Y/Z position,
 * height, azimuth, inclination, and which side of a centre line it lies on, with an offset.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalSurveyStationModel
    {
        /// <summary>
        /// Center has the value 0, so a newly created station defaults to Center.
        /// </summary>
        public enum CenterLineSide
        {
            Center,
            Left,
            Right
        }

        public Guid Id { get; set; } = Guid.Empty;

        public Guid WorkspaceId { get; set; } = Guid.Empty;

        public string Name { get; set; }

        public string Category { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Height { get; set; }

        public double Azimuth { get; set; }

        public double Inclination { get; set; }

        public CenterLineSide CenterLine { get; set; }

        public double CenterOffset { get; set; }
    }
}
