/*
 * Code-behind for a page bound to DataSetsViewModel, which MvvmCross presents as a content page
 * titled "Select Dataset", with its XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Mobile.Core.Controls;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title = "Select Dataset")]
    public partial class DataSetsPage : BaseContentPage<DataSetsViewModel>
    {
        public DataSetsPage()
        {
            // Builds the page's XAML-defined layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
