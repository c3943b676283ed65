using Android.Content;
using Pribevel.Mobile.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Pribevel.Mobile.Core.Controls.PribevelRadioButton), typeof(PribevelRadioButtonRenderer))]
namespace Pribevel.Mobile.Droid.Controls
{
	/// <summary>
	/// Adds no behaviour. Registering it only means PribevelRadioButton gets the standard
	/// RadioButtonRenderer.
	/// </summary>
	public class PribevelRadioButtonRenderer : RadioButtonRenderer
	{
		public PribevelRadioButtonRenderer(Context context) : base(context)
		{
		}
	}
}
