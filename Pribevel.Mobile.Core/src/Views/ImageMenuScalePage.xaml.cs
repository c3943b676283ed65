/*
 * Code-behind for a page that MvvmCross presents in the master pane of a master-detail layout,
 * typed to ImageMenuScaleViewModel through BaseContentPage.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageMenuScalePage : BaseContentPage<ImageMenuScaleViewModel>
    {
        public ImageMenuScalePage()
        {
            // Builds the controls declared in the XAML, which is compiled ahead of time; without
            // this call the page stays empty.
            InitializeComponent();
        }
    }
}
