/*
 * Code-behind for an MvvmCross-presented content page backed by EnviViewModel, whose page title
 * follows the bound Title value.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation]
	public partial class EnviPage : BaseContentPage<EnviViewModel> {

		public EnviPage () {
			InitializeComponent ();
			// Binds to the Title path of the binding context, so the page title updates whenever
			// that property raises change notification.
			SetBinding (TitleProperty, new Binding ("Title"));
		}
	}
}
