/*
 * Declares a page typed to ImageMenuMappingViewModel through its base page, which MvvmCross shows
 * as the master pane of a master-detail layout, with its XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;	  
namespace Pribevel.Mobile.Core.Views {
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Threading.Tasks;
	using global::Xamarin.Forms;
    using global::Pribevel.Mobile.Core.Controls;
	using global::MvvmCross.Forms.Presenters.Attributes;
	using MvvmCross.Forms.Views;  
	
	[MvxMasterDetailPagePresentationAttribute(MasterDetailPosition.Master)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageMenuMappingPage : BaseContentPage<ViewModels.ImageMenuMappingViewModel> {
		public ImageMenuMappingPage() {
			// Builds the controls declared in the paired XAML, so it must run before anything
			// touches them.
			InitializeComponent();
		}
	}
}
