/*
 * Builds the field-mode page around one photo control: focus is kept pinned to it, the view model
 * borrows its take-photo call, and its camera preview starts when the page appears and is cleaned
 * up when it disappears.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms.Xaml;
using Pribevel.Mobile.Core.Controls;

namespace Pribevel.Mobile.Core.Views
{
    [MvxContentPagePresentation(Title = "Field Mode")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldModePage : BaseContentPage<FieldModeViewModel>
    {
        public FieldModePage()
        {
            InitializeComponent();

            // Hooked before the first Focus call, so every later loss of focus is immediately
            // undone.
            takePhotoButton.Unfocused += TakePhotoButton_Unfocused;
            takePhotoButton.Focus();

        }

        protected override void OnViewModelSet()
        {
            // An action already on the view model is kept; only a missing one is filled in.
            if (this.ViewModel != null && this.ViewModel.TakePhotoAction == null)
            {
                this.ViewModel.TakePhotoAction = this.takePhotoButton.RequestTakePhotoAsync;
            }
            base.OnViewModelSet();
        }

        private void TakePhotoButton_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (!e.IsFocused)
            {
                takePhotoButton.Focus();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            takePhotoButton.StartCameraPreview();
        }

        protected override void OnDisappearing()
        {
            takePhotoButton.RequestFieldModeCleanup();
            base.OnDisappearing();
        }
    }
}
