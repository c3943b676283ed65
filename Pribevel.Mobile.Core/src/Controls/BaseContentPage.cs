using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.Controls
{
    /// <summary>
    /// Common base of the app's MvvmCross content pages, typed by their view model.
    /// </summary>
    public class BaseContentPage<TViewModel> : MvxContentPage<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
    }
}
