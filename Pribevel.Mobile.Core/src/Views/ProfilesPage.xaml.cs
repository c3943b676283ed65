/*
 * Defines a Profiles page that MvvmCross presents as a content page titled "Profiles", with
 * compiled XAML, typed to ProfilesViewModel through its generic base.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;

using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(Title = "Profiles")]
    public partial class ProfilesPage
        : BaseContentPage<ProfilesViewModel>
    {
        public ProfilesPage()
        {
            // Builds the page from its compiled XAML; any named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
