/*
 * Code-behind for a page whose XAML is compiled at build time; MvvmCross presents it as a content
 * page titled "Select Collection".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;

namespace Pribevel.Mobile.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation(Title = "Select Collection")]
	public partial class CollectionsPage : BaseContentPage<CollectionsViewModel>
	{
		public CollectionsPage()
		{
		// Builds the controls declared in the page's XAML, so they exist only after this call
		// returns.
		InitializeComponent();
		}
	}
}
