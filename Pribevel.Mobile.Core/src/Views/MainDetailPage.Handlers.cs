using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Utils;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Pribevel.Shared.Profiles;
using Xamarin.CommunityToolkit.UI.Views;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true)]
    public partial class MainDetailPage : BaseContentPage<MainDetailViewModel>
    {
        #region - UI Element Handlers -
        protected override void OnAppearing()
        {
            // Base call runs first so MvvmCross lifecycle handling happens before the layout
            // changes below.
            base.OnAppearing();

            // Set Main page width to 60% of screen width
            App.MainPage.MinimumWidthRequest = DeviceDisplay.MainDisplayInfo.Width * .6;
            // Only single-image mode skips scrolling. Every other workflow mode falls to the
            // default branch.
            switch(ViewModel.WorkflowMode)
            {
                case WorkflowMode.SingleIRImage:
                    // This is handled slightly differently for single image and
                    // should be fine since it is only ever one image.
                    // See BaseViewModel.JustCapturedPhotoOrVideoHandler
                    break;
                default:
                    // Brings the newest capture into view each time the page reappears, such as
                    // after returning from the camera.
                    ScrollToCount(listView);
                    break;
            }
        }

        /// <summary>
        /// Whenever the screen changes (like from portrait to landscape), the
        /// the main page width needs to be adjusted.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Base layout must run before the child heights are changed. Height equal to width
            // counts as landscape.
            base.OnSizeAllocated(width, height);

            // This page is fun. Because of the weird way the page width changes
            // between portrait/landscape, but not the detail page, I need to
            // alter the map panel width size here. This panel is on the Detail
            // page
            if (height > width)
            {
                // Portrait mode - short and wide keyboard
                listView.HeightRequest = 60;
                // All three rows share one height so they stay aligned: 60 in portrait.
                takePhotoButton.HeightRequest = 60;
                listViewImageType.HeightRequest = 60;
            }
            else
            {
                // Landscape  - tall skinny keyboard
                listView.HeightRequest = 120;
                // Landscape doubles each row to 120.
                takePhotoButton.HeightRequest = 120;
                listViewImageType.HeightRequest = 120;
            }
        }
        #endregion
    }
}
