/*
 * Hosts the image backup screen and stops the hardware back button from leaving while the bound
 * view model reports that a backup is running.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [MvxContentPagePresentation(Title = "Image Backup")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageBackupPage : BaseContentPage<ImageBackupViewModel>
    {
        public ImageBackupPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press; a null view model or idle backup falls through to
            // false, allowing normal back navigation.
            if (ViewModel?.BackupProcessing == true)
                return true;

            return false;
        }
    }
}
