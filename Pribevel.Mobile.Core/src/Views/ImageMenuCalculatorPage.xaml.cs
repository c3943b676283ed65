/*
 * Code-behind for a Xamarin.Forms page bound to ImageMenuCalculatorViewModel, shown by MvvmCross
 * as a content page with its XAML compiled at build time.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;

namespace Pribevel.Mobile.Core.Views
{
    [MvxContentPagePresentation(Title = "Calculator Page")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageMenuCalculatorPage : BaseContentPage<ImageMenuCalculatorViewModel>
    {
        public ImageMenuCalculatorPage()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
