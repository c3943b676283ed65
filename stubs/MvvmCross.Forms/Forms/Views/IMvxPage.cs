// Stand-in for MvvmCross.Forms' page interfaces: a page that shows a view model. The presenter
// finds the page of a view model through IMvxPage<TViewModel>.
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Views
{
    public interface IMvxPage
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxPage<TViewModel> : IMvxPage where TViewModel : class, IMvxViewModel
    {
        new TViewModel ViewModel { get; set; }
    }
}
