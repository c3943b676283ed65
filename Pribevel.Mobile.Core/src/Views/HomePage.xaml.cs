using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    //usually you wouldn't have to provide the configuration here
    //and navigation is completely controlled in the view model
    //however in this sample we've got no real navigation
    //so we're  hijacking that for it to work
    [MvxMasterDetailPagePresentation(MvvmCross.Forms.Presenters.Attributes.MasterDetailPosition.Root, NoHistory = true, WrapInNavigationPage = false)]
    public partial class HomePage : MvxMasterDetailPage<HomeViewModel>
    {
        public HomePage()
        {
            // Loads the XAML, which binds menu swiping to AllowMenuGesture and shows the menu as a
            // popover.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Keep the base call, or the base page's own appearing handling never runs.
            base.OnAppearing();
        }
    }
}
