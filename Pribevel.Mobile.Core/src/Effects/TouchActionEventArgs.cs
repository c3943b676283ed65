/*
 * Carries one touch event. The identifier, phase, position and contact state are fixed when it is
 * built, while the start location, last location and tolerance flag stay settable so that tracking
 * code can fill them in afterwards.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Effects
{
    public class TouchActionEventArgs : System.EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
            StartLocation = null;
            LastLocation = null;
            // Starts true; the handler that tracks the touch sets it from how far the touch moved.
            BeyondTolerance = true;
        }

        public long Id { private set; get; }

        public TouchActionType Type { private set; get; }

        public Point Location { private set; get; }

        public bool IsInContact { private set; get; }

        /// <summary>
        /// Null from the constructor until whoever tracks the touch sets it.
        /// </summary>
        public Point? StartLocation { set; get; }

        public Point? LastLocation { set; get; }

        public bool BeyondTolerance { set; get; }
    }
}
