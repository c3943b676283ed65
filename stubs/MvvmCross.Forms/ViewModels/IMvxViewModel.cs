// Stand-in for MvvmCross' view model interfaces: the lifecycle the navigation and the pages drive.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void Prepare();

        Task Initialize();

        void ViewAppearing();

        void ViewAppeared();

        void ViewDisappearing();

        void ViewDisappeared();

        void ViewDestroy();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    /// <summary>A view model that hands a result back to the Navigate call that showed it.</summary>
    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }
}
