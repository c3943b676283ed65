using System;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// A surveyed point of a workspace.
    /// </summary>
    public class SurveyStation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
