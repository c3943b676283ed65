/*
 * Turns Android touch events on attached views into the shared TouchEffect's touch actions,
 * tracking each finger by pointer id across all views that carry the effect. A press claims the
 * pointer for this effect. Moves and lifts either stay with that effect when capture is on, or are
 * hit-tested against every registered view, producing Exited and Entered actions as the finger
 * crosses view boundaries. FireEvent converts screen pixels into the target view's local
 * Xamarin.Forms units before invoking the element's OnTouchAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Android.Content;
using Android.Views;
using Pribevel.Mobile.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using TouchActionType = Pribevel.Mobile.Core.Effects.TouchActionType;

[assembly: ExportEffect(typeof(TouchEffect), "TouchEffect")]
namespace Pribevel.Mobile.Droid.Effects
{
	public partial class TouchEffect : PlatformEffect
	{
		/// <summary>
		/// Shared by all instances: registered views and their effects, used for hit-testing;
		/// OnDetached removes entries.
		/// </summary>
		static readonly Dictionary<View, TouchEffect> viewDictionary = new Dictionary<View, TouchEffect>();
		/// <summary>
		/// Maps each pointer id to the effect that currently owns that finger; it is shared, so a
		/// finger pressed on one view can be reported to another.
		/// </summary>
		static readonly ConcurrentDictionary<int, TouchEffect> idToEffectDictionary = new ConcurrentDictionary<int, TouchEffect>();
		/// <summary>
		/// Reused buffer for GetLocationOnScreen, which writes the view's x and y in screen pixels.
		/// </summary>
		readonly int[] twoIntArray = new int[2];

		View view;
		Element formsElement;
		Pribevel.Mobile.Core.Effects.TouchEffect libTouchEffect;
		bool capture;
		Func<double, double> fromPixels;

		protected override void OnDetached()
		{
			if (viewDictionary.ContainsKey(view))
			{
				viewDictionary.Remove(view);
				view.Touch -= OnTouch;
			}
		}

		void OnTouch(object sender, View.TouchEventArgs args)
		{
			// Two object common to all the events
			View senderView = sender as View;
			MotionEvent motionEvent = args.Event;

			// Get the pointer index
			int pointerIndex = motionEvent.ActionIndex;

			// Get the id that identifies a finger over the course of its progress
			int id = motionEvent.GetPointerId(pointerIndex);

			senderView.GetLocationOnScreen(twoIntArray);
			// Screen position is the view's screen origin plus the pointer's view-local offset; a
			// view at (100, 200) with a pointer at (30, 40) gives (130, 240).
			Point screenPointerCoords = new Point(twoIntArray[0] + motionEvent.GetX(pointerIndex), twoIntArray[1] + motionEvent.GetY(pointerIndex));

			switch (args.Event.ActionMasked)
			{
				case MotionEventActions.Down:
				case MotionEventActions.PointerDown:
					FireEvent(this, id, TouchActionType.Pressed, screenPointerCoords, true);
					idToEffectDictionary.TryAdd(id, this);
					// Capture is fixed at press time, so a change to the setting mid-gesture only
					// takes effect from the next press.
					capture = libTouchEffect.Capture;
					break;
				case MotionEventActions.Move:
					// Move events carry every active pointer, so each one is reported, not only
					// the pointer at ActionIndex.
					for (pointerIndex = 0; pointerIndex < motionEvent.PointerCount; pointerIndex++)
					{
						id = motionEvent.GetPointerId(pointerIndex);
						senderView.GetLocationOnScreen(twoIntArray);
						screenPointerCoords = new Point(twoIntArray[0] + motionEvent.GetX(pointerIndex), twoIntArray[1] + motionEvent.GetY(pointerIndex));
						if (capture)
						{
							FireEvent(this, id, TouchActionType.Moved, screenPointerCoords, true);
						}
						else
						{
							CheckForBoundaryHop(id, screenPointerCoords);
							if (idToEffectDictionary.ContainsKey(id))
							{
								FireEvent(idToEffectDictionary[id], id, TouchActionType.Moved, screenPointerCoords, true);
							}
						}
					}
					break;
				case MotionEventActions.Up:
				case MotionEventActions.PointerUp:
					if (capture)
					{
						FireEvent(this, id, TouchActionType.Released, screenPointerCoords, false);
					}
					else
					{
						CheckForBoundaryHop(id, screenPointerCoords);
						if (idToEffectDictionary.ContainsKey(id))
						{
							FireEvent(idToEffectDictionary[id], id, TouchActionType.Released, screenPointerCoords, false);
						}
					}
					// The pointer is forgotten after its lift, so a reused id starts fresh on the
					// next press.
					idToEffectDictionary.TryRemove(id, out TouchEffect touchEffect);
					break;
				case MotionEventActions.Cancel:
					if (capture)
					{
						FireEvent(this, id, TouchActionType.Cancelled, screenPointerCoords, false);
					}
					else
					{
						if (idToEffectDictionary.ContainsKey(id))
						{
							FireEvent(idToEffectDictionary[id], id, TouchActionType.Cancelled, screenPointerCoords, false);
						}
					}
					idToEffectDictionary.TryRemove(id, out TouchEffect idDictEffect);
					break;
			}
			// When the setting is false, the event is left unhandled and continues through
			// Android's normal touch handling.
			args.Handled = libTouchEffect.MarkEventsAsHandled;
		}

		void CheckForBoundaryHop(int id, Point pointerLocation)
		{
			TouchEffect touchEffectHit = null;

			foreach (View view in viewDictionary.Keys)
			{
				// Get the view rectangle
				try
				{
					view.GetLocationOnScreen(twoIntArray);
				}
				catch  // Xamairn.Forms bug
				{
					continue;
				}
				Rectangle viewRect = new Rectangle(twoIntArray[0], twoIntArray[1], view.Width, view.Height);

				// When views overlap, the last enumerated view that contains the point wins.
				if (viewRect.Contains(pointerLocation))
				{
					touchEffectHit = viewDictionary[view];
				}
			}

			// Only a change of owner produces Exited and then Entered; a pointer that leaves every
			// view gets a null owner, so later moves fire nothing until it enters a view again.
			if (touchEffectHit != idToEffectDictionary[id])
			{
				if (idToEffectDictionary.ContainsKey(id))
				{
					FireEvent(idToEffectDictionary[id], id, TouchActionType.Exited, pointerLocation, true);
				}

				// Enter new effect
				if (touchEffectHit != null)
				{
					FireEvent(touchEffectHit, id, TouchActionType.Entered, pointerLocation, true);
				}

				if (idToEffectDictionary.TryGetValue(id, out TouchEffect prevEvent))
				{
					idToEffectDictionary.TryUpdate(id, touchEffectHit, prevEvent);
				}
				else
				{
					idToEffectDictionary.TryAdd(id, touchEffectHit);
				}
			}
		}

		void FireEvent(TouchEffect touchEffect, int id, TouchActionType actionType, Point pointerLocation, bool isInContact)
		{
			if (touchEffect != null)
			{
				Action<Element, Pribevel.Mobile.Core.Effects.TouchActionEventArgs> formsAction = touchEffect.libTouchEffect.OnTouchAction;

				// Convert pixels to Xamarin.Forms units
				touchEffect.view.GetLocationOnScreen(twoIntArray);
				// Subtracting the target view's screen origin gives coordinates local to that
				// view, even when it is not the view that received the touch.
				double x = (pointerLocation.X - twoIntArray[0]);
				double y = (pointerLocation.Y - twoIntArray[1]);

				// fromPixels turns device pixels into Xamarin.Forms units.
				var centerPoint = new Point(fromPixels(x), fromPixels(y));

				var touchArgs = new Pribevel.Mobile.Core.Effects.TouchActionEventArgs(id, actionType, centerPoint, isInContact);

				formsAction(touchEffect.formsElement, touchArgs);
			}
		}
	}
}
