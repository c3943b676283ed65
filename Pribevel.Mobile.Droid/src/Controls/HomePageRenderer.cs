/*
 * Closes an open start-side drawer when a touch that reaches the drawer layout ends, then lets the
 * base class process the same event as usual.
 */
using Android.Content;
using Android.Widget;
using Pribevel.Mobile.Droid.Controls;
using AndroidX.DrawerLayout.Widget;
using System;
using Xamarin.Forms.Platform.Android.AppCompat;
using Android.Views; 

[assembly: Xamarin.Forms.ExportRenderer(typeof(Pribevel.Mobile.Core.Views.HomePage), typeof(Pribevel.Mobile.Droid.Controls.HomePageRenderer))]
namespace Pribevel.Mobile.Droid.Controls
{
	public class HomePageRenderer : MasterDetailPageRenderer
	{
		public HomePageRenderer(Context context) : base(context)
		{
		}
		public override bool OnTouchEvent(MotionEvent e)
		{
			
			// Only the lift closes the drawer, so a press or drag on its own leaves it open.
			if (e.Action == MotionEventActions.Up)
			{
				if (this.IsDrawerOpen((int)GravityFlags.Start))
				{
					this.CloseDrawers();
				}
			}

            return base.OnTouchEvent(e);
		}
	}
}
