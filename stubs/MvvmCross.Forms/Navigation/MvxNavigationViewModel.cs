// Stand-in for MvvmCross' MvxNavigationViewModel classes. They live in MvvmCross.Navigation
// (not MvvmCross.ViewModels) because some view models import only that namespace, and every
// caller imports it for IMvxNavigationService.
using MvvmCross.Logging;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        protected virtual IMvxNavigationService NavigationService { get; }
    }

    public abstract class MvxNavigationViewModel<TParameter> : MvxNavigationViewModel, IMvxViewModel<TParameter>
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
        }

        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxNavigationViewModel<TParameter, TResult> : MvxNavigationViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
        }
    }
}
