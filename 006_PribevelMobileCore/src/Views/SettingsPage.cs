using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross.Forms.Presenters.Attributes;

using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Views
{
  [MvxContentPagePresentation(Title = "Settings")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SettingsPage : BaseContentPage<SettingsViewModel>
  {
  }
}
