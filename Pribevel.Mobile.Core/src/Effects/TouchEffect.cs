/*
 * A touch effect resolved by its id string, which must match the group and export names of a
 * platform effect. OnTouchAction raises TouchAction with the element as sender and does nothing
 * when there are no subscribers.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base($"Pribevel.Mobile.Core.Effects.{nameof(TouchEffect)}")
        {
        }

        public bool Capture { set; get; }

        public bool MarkEventsAsHandled { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
