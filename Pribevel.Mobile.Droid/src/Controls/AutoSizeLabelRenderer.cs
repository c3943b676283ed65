using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Pribevel.Mobile.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;

[assembly: ExportRenderer(typeof(Pribevel.Mobile.Core.Controls.AutoSizeLabel), typeof(AutoSizeLabelRenderer))]
namespace Pribevel.Mobile.Droid.Controls
{
	class AutoSizeLabelRenderer : LabelRenderer
	{
		public AutoSizeLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
			{
				e.OldElement.SizeChanged -= Element_SizeChanged;
			}
			if (e.NewElement != null)
			{
				e.NewElement.SizeChanged += Element_SizeChanged;
			}
		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == Label.TextProperty.PropertyName)
			{
				UpdateLabelFontSize(sender as Xamarin.Forms.Label);
			}
		}
		private void Element_SizeChanged(object sender, EventArgs e)
		{
			UpdateLabelFontSize(sender as Xamarin.Forms.Label);
		}

		/// <summary>
		/// firstRun causes exactly one recursive second pass, so the size is worked out twice and
		/// never more.
		/// </summary>
		private void UpdateLabelFontSize(Xamarin.Forms.Label label, bool firstRun = true)
		{
			if (label == null)
				return;

			//runs on internal UI thread, could not access DisplayMetrics from main thread
			DisplayMetrics metrics = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.Resources.DisplayMetrics;

			//figure out text width, this estimate yeilds almost the exact width we need and adding some left and right pads
			//since, image as text, it has the same charwidth for all chars of same font (styles)
			//in case other custom font has different width per char, will need to redo this using division of text width
			double textwidth = CalculateTextWidth(label.Text) + (metrics.ScaledDensity * 10);

			//how many shrink ratio this width text has to fit in the parent width
			double widthfitratio = (label.Width - metrics.ScaledDensity * 10) / textwidth;

			//suppose if shrink down to how much would be based on height
			double heightfitsize = label.FontSize * widthfitratio;

			//max font size we allowed to fin in the parent
			int width_fit_fontsize = RoundDownTen(Math.Floor(Math.Min(heightfitsize, 265))); //scaled to px and round down //scaled to px and round down

			//apply new font size
			label.FontSize = width_fit_fontsize;

			//on rare situation we got wrong estimate, needs to rerun sizing function
			if (firstRun)
				UpdateLabelFontSize(label, false);
		}

		private int RoundDownTen(double fontSize)
		{
			// Convert.ToInt32 rounds, but the input has already been floored, so the value is
			// unchanged.
			int fontSizeInt = Convert.ToInt32(fontSize);
			return fontSizeInt - (fontSizeInt % 10);
		}

		private double CalculateTextWidth(string text)
		{
			//this block helps us to select the font type face/style to be displayed on the label
			//this way we get the right measurement of text width
			Typeface plain = Typeface.Create("monospace", TypefaceStyle.Normal);
			// Sets a monospace typeface on the control's Paint before measuring, and it stays set
			// afterwards.
			Control.Paint.SetTypeface(plain);

			//The column field is an instance of a Java Paint object and our workhorse. The column field keeps tracks of things like the font type, font size, and text encoding. Java expects font sizes in scaled pixels.
			float width = Control.Paint.MeasureText(text ?? "");

			//calculate density of image to pixel to text unit of the image, 
			//by diving image width with scaleddensity, we get maximum text that can fir inside
			DisplayMetrics metrics = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.Resources.DisplayMetrics;
			// MeasureText returns pixels. Dividing by ScaledDensity turns them into the same units
			// as label.Width and FontSize.
			return width / metrics.ScaledDensity; //NOTE: Problem solver
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}
	}
}
