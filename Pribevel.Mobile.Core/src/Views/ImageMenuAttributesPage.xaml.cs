/*
 * Declares a compiled-XAML page bound to ImageMenuAttributesViewModel, which MvvmCross shows in
 * the master pane of a master-detail layout.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Extensions;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
	public partial class ImageMenuAttributesPage : BaseContentPage<ImageMenuAttributesViewModel>
	{
		public ImageMenuAttributesPage()
		{
			// Builds the controls declared in the page's XAML; named elements stay null until this
			// runs.
			InitializeComponent();
		}
	}
}
