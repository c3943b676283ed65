using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// The core effect asks for "Pribevel.Mobile.Core.Effects.TouchEffect": this group and the name
// TouchEffect is exported under.
[assembly: ResolutionGroupName("Pribevel.Mobile.Core.Effects")]
namespace Pribevel.Mobile.Droid.Effects
{
	public partial class TouchEffect
	{
		protected override void OnAttached()
		{
			// The native view of the element: its control, else its container
			view = Control == null ? Container : Control;

			// The core effect carries the handler and the Capture and MarkEventsAsHandled choices
			Pribevel.Mobile.Core.Effects.TouchEffect touchEffect =
				(Pribevel.Mobile.Core.Effects.TouchEffect)Element.Effects.FirstOrDefault(e => e is Pribevel.Mobile.Core.Effects.TouchEffect);

			if (touchEffect != null && view != null)
			{
				viewDictionary.Add(view, this);
				formsElement = Element;
				libTouchEffect = touchEffect;

				// Pixels to Xamarin.Forms units, by the density of the view's context
				fromPixels = view.Context.FromPixels;

				view.Touch += OnTouch;
			}
		}
	}
}
