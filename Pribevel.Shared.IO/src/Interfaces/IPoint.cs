/*
 * Mutable X, Y point with an integer Pen and a Clone method.
 */
namespace Pribevel.Shared.IO.Interfaces
{
    public interface IPoint
    {
        double X { get; set; }

        double Y { get; set; }

        int Pen { get; set; }

        IPoint Clone();
    }
}
