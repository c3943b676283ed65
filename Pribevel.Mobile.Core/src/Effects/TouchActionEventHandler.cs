/*
 * Handler signature receiving the sender and a TouchActionEventArgs.
 */
namespace Pribevel.Mobile.Core.Effects
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
