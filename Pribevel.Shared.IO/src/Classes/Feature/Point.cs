using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Shared.IO.Classes.Feature
{
    /// <summary>
    /// A point of a feature; Pen tells how the line to it is drawn.
    /// </summary>
    public class Point : IPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public int Pen { get; set; }

        public IPoint Clone() => new Point
        {
            X = X,
            Y = Y,
            Pen = Pen
        };
    }
}
