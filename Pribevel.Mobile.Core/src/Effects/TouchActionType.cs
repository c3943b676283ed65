/*
 * Lists the six touch phases a TouchActionEventArgs can report.
 */
namespace Pribevel.Mobile.Core.Effects
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
