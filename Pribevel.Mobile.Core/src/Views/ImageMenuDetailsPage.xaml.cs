/*
 * Code-behind for a master-pane page bound to ImageMenuDetailsViewModel that chains keyboard focus
 * between entry fields: when one field raises Completed, its handler moves focus to the next
 * numeric field.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    public partial class ImageMenuDetailsPage : BaseContentPage<ImageMenuDetailsViewModel>
    {
        public ImageMenuDetailsPage()
        {
            InitializeComponent();
        }

        private void ImageryNameCompleted(object sender, EventArgs e)
        {
            // The next field gets focus only if it is visible, so focus is never sent to a hidden
            // control; each handler below uses the same check.
            if (numericStartDepth.IsVisible)
                numericStartDepth.Focus();
        }

        private void StartDepthCompleted(object sender, EventArgs e)
        {
            if (numericEndDepth.IsVisible)
                numericEndDepth.Focus();
        }

        /// <summary>
        /// The coordinate chain runs from X to Y to Z.
        /// </summary>
        private void XCompleted(object sender, EventArgs e)
        {
            if (numericY.IsVisible)
                numericY.Focus();
        }

        private void YCompleted(object sender, EventArgs e)
        {
            if (numericZ.IsVisible)
                numericZ.Focus();
        }
    }
}
