/*
 * Settings screen: a XAML-compiled page tied to SettingsViewModel, which MvvmCross shows as a
 * content page titled Settings.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title = "Settings")]
    public partial class SettingsPage : BaseContentPage<SettingsViewModel>
    {
        public SettingsPage()
        {
            // Builds the page from its compiled XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
