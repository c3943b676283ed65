/*
 * Supplies the digit key listener for numeric entries, carrying the signed and decimal flags of
 * the requested input type over to it.
 */
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using Android.Text.Method;
using Android.Text;
using Pribevel.Mobile.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Pribevel.Mobile.Core.Controls.NumericEntry), typeof(Pribevel.Mobile.Droid.Controls.NumericEntryRenderer))]
namespace Pribevel.Mobile.Droid.Controls
{
	public class NumericEntryRenderer : EntryRenderer
	{
		public NumericEntryRenderer(Context context) : base(context)
		{
		}

		protected override NumberKeyListener GetDigitsKeyListener(InputTypes inputTypes)
		{
			bool allowSign = inputTypes.HasFlag(InputTypes.NumberFlagSigned);
			bool allowDecimal = inputTypes.HasFlag(InputTypes.NumberFlagDecimal);

			// NMr1 is API 25, so API 26 and later use the locale-aware overload, which lets the
			// decimal separator follow Locale.Default; older versions fall back to the overload
			// without a locale.
			if (Build.VERSION.SdkInt > BuildVersionCodes.NMr1)
			{
				return DigitsKeyListener.GetInstance(Java.Util.Locale.Default, allowSign, allowDecimal);
			}
			return DigitsKeyListener.GetInstance(allowSign, allowDecimal);
		}
	}
}
