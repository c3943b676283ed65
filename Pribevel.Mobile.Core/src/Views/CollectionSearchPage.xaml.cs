/*
 * Code-behind for a page typed to CollectionSearchViewModel, which MvvmCross presents as a content
 * page titled "Select Collection".
 */
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(Title = "Select Collection")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionSearchPage : Controls.BaseContentPage<CollectionSearchViewModel>
    {
        public CollectionSearchPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
