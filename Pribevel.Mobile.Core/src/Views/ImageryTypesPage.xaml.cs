/*
 * Declares the page for ImageryTypesViewModel, which MvvmCross shows as a content page titled
 * "Select Imagery Type", with its XAML compiled at build time.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views {
  [MvxContentPagePresentation( Title = "Select Imagery Type" )]
  [XamlCompilation( XamlCompilationOptions.Compile )]
  public partial class ImageryTypesPage : BaseContentPage<ImageryTypesViewModel> {
    public ImageryTypesPage() {
      // Builds the controls declared in the page's XAML, so the page is empty until this runs.
      InitializeComponent();
    }
  }
}
