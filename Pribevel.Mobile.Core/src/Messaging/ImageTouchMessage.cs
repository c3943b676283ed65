/*
 * Mutable message holding an X and Y coordinate as doubles.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class ImageTouchMessage
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
