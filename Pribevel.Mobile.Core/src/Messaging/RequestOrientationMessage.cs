/*
 * Requests a screen orientation. The nested enum offers Portrait, Landscape or Unspecified, and
 * the value is fixed at construction.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class RequestOrientationMessage : Message
    {
        public OrientationOption Orientation { get; private set; }

        public RequestOrientationMessage(
            object sender,
            OrientationOption orientation
        ) : base(sender)
        {
            Orientation = orientation;
        }
        public enum OrientationOption
        {
            Portrait,
            Landscape,
            Unspecified
        }
    }
}
