/*
 * Carries one touch event: its kind, a numeric Id, and float X and Y coordinates.
 */
using System;

namespace Pribevel.Mobile.Core.Effects
{
    public class TouchActionEventArgs : EventArgs
    {
        public long Id { get; set; }
        public TouchActionType Type { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}
