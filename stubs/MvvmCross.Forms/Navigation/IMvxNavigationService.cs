// Stand-in for MvvmCross' IMvxNavigationService (6.x shapes): navigate to a view model, with a
// parameter and/or awaiting its result, and close it.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        /// <summary>Raised after each navigation that showed its page.</summary>
        event EventHandler<IMvxNavigateEventArgs> AfterNavigate;

        Task<bool> Navigate<TViewModel>(CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        /// <summary>Completes when the view model is closed: with its result, or default when closed otherwise.</summary>
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
    }
}
