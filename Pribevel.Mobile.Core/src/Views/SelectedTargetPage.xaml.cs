/*
 * Page for SelectedTargetViewModel whose handlers move keyboard focus from one input to the next
 * when an entry is completed. Each handler focuses its target only if that control is visible;
 * otherwise focus stays put.
 */
using System;

using MvvmCross.Forms.Presenters.Attributes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Views
{

    [XamlCompilation (XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title = "Photography")]
    public partial class SelectedTargetPage : Controls.BaseContentPage<SelectedTargetViewModel>
    {
        public SelectedTargetPage ()
        {
            // Builds the controls declared in the page's XAML, such as numericStartDepth, which
            // the handlers below reference.
            InitializeComponent ();
        }

        private void ImageryNameCompleted(object sender, EventArgs e) {
            // A hidden target does not pass focus on to a later field; the move simply ends here.
            if(numericStartDepth.IsVisible) {
                numericStartDepth.Focus();
            }
        }

        private void StartDepthCompleted(object sender, EventArgs e) {
            if(numericEndDepth.IsVisible) {
                numericEndDepth.Focus();
            }
        }

        private void DistanceCompleted(object sender, EventArgs e) {
            if(numericAzimuth.IsVisible) {
                numericAzimuth.Focus();
            }
        }

        /// <summary>
        /// Inclination is the last field any handler here moves focus to.
        /// </summary>
        private void AzimuthCompleted(object sender, EventArgs e) {
            if(numericInclination.IsVisible) {
                numericInclination.Focus();
            }
        }
    }
}
