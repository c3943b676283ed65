/*
 * Code-behind for an image-editing page whose handlers chain keyboard focus from the imagery name
 * field to the start depth and then to the end depth, moving only to fields that are visible.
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
    [MvxContentPagePresentation(Title = "Edit Image")]
    public partial class EditPhotoPage : BaseContentPage<EditPhotoViewModel>
    {
        public EditPhotoPage()
        {
            InitializeComponent();
        }

        private void ImageryNameCompleted(object sender, EventArgs e)
        {
            // When the start depth field is hidden, focus stays where it is rather than jumping
            // ahead to the end depth.
            if (numericStartDepth.IsVisible)
			{
                numericStartDepth.Focus();
			}
        }

        private void StartDepthCompleted(object sender, EventArgs e)
		{
            // Focus moves only if the end depth field is visible.
            if (numericEndDepth.IsVisible)
            {
                numericEndDepth.Focus();
            }
        }
    }
}
