/*
 * Button renderer whose view serves as a full-size container: every instance takes the same view
 * id, so TakePhotoButtonRenderer can add the camera fragment into it, and its layout and measure
 * passes size each child to the renderer's own bounds.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Pribevel.Mobile.Droid.Controls;
using Xamarin.Forms;
using Pribevel.Mobile.Core.Controls;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Android.Net;
using Android.Webkit;
using Android.Views.InputMethods;
using Android.OS;
using Android.Media;
using Android.Util;
using Java.IO;
using Pribevel.Mobile.Core;
using Pribevel.Cameras;
using Pribevel.Imaging;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using Plugin.CurrentActivity; 

[assembly: ExportRenderer(typeof(Pribevel.Mobile.Core.Controls.FieldModeFullScreenDisplay), typeof(Pribevel.Mobile.Droid.Controls.FieldModeFullScreenDisplayRenderer))]
namespace Pribevel.Mobile.Droid.Controls
{
	class FieldModeFullScreenDisplayRenderer : ButtonRenderer
	{
	
		/// <summary>
		/// Generated once when the type is first used, so the id stays the same for the life of the
		/// process and matches the container TakePhotoButtonRenderer targets.
		/// </summary>
		public static readonly int FIELD_MODE_DISPLAY_ID = GenerateViewId();

		public FieldModeFullScreenDisplayRenderer(Context context) : base(context)
		{
			this.Id = FIELD_MODE_DISPLAY_ID;
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b) 
		{
		    base.OnLayout (changed, l, t, r, b);
		 
		    for (int i = 0; i < ChildCount; i++) {
		        var view = GetChildAt (i);
        
		        // Each child is placed at the local origin with the renderer's full width and
		        // height; bounds of 0 to 1080 by 0 to 1920 give every child 1080 by 1920.
		        view?. Layout (0, 0, r - l, b - t);
		    }
		}
 
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec) 
		{
		    base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
		 
		    for (int i = 0; i < ChildCount; ++i) {
		        var view = GetChildAt(i);
		        // Children receive the same measure specs as the renderer, so they ask for the
		        // same space it was offered.
		        view?.Measure (widthMeasureSpec, heightMeasureSpec);
		    }
		}
	}

}
