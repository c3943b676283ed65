/*
 * Content page for ConfirmCaptureViewModel, compiled from XAML and shown by MvvmCross as a content
 * page titled "Confirm Capture"; its constructor only builds the declared layout.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;

using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title="Confirm Capture")]
    public partial class ConfirmCapturePage : BaseContentPage<ConfirmCaptureViewModel>
    {
        public ConfirmCapturePage()
        {
            // Builds the controls declared in the page's XAML; without this call the page would
            // show none of them.
            InitializeComponent ();
        }
    }
}
