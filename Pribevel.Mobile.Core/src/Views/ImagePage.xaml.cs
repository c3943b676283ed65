/*
 * A page for ImageViewModel, shown by MvvmCross as a content page, loads its compiled XAML and
 * keeps its title in step with the view model's Title.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation]
    public partial class ImagePage : BaseContentPage<ImageViewModel>
    {
        public ImagePage()
        {
            InitializeComponent();

            // With no Source set, this binding resolves against the page's BindingContext.
            SetBinding(TitleProperty, new Binding(nameof(ImageViewModel.Title)));
        }
    }
}
