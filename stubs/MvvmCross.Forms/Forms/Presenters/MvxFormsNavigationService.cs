// Stand-in for MvvmCross' navigation service on Xamarin.Forms. Navigate builds the view model
// through the IoC container (constructor injection), calls Prepare and Prepare(param), starts
// Initialize, shows its page through MvxFormsPagePresenter, waits for Initialize and raises
// AfterNavigate. A result navigation then waits until the view model is closed: Close(vm, result)
// gives the result, any other close (Close(vm), back button, page replaced) gives default.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Presenters
{
    public class MvxFormsNavigationService : IMvxNavigationService
    {
        private readonly IMvxIoCProvider _ioc;
        private readonly MvxFormsPagePresenter _presenter;
        private readonly Dictionary<IMvxViewModel, Action<object>> _pendingResults = new Dictionary<IMvxViewModel, Action<object>>();

        public MvxFormsNavigationService(IMvxIoCProvider ioc, Func<IEnumerable<Assembly>> viewAssemblies)
        {
            _ioc = ioc;
            _presenter = new MvxFormsPagePresenter(viewAssemblies, OnViewModelClosed);
        }

        /// <summary>
        /// AfterNavigate is the only navigation event raised here; MvvmCross's service also raises
        /// BeforeNavigate, BeforeClose and AfterClose.
        /// </summary>
        public event EventHandler<IMvxNavigateEventArgs> AfterNavigate;

        public Task<bool> Navigate<TViewModel>(CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            return Show(viewModel);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel);
        }

        /// <summary>
        /// Every cancellationToken in this stub is ignored; in MvvmCross cancelling a result
        /// navigation closes the view model and the caller gets default.
        /// </summary>
        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            var result = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_pendingResults)
                _pendingResults[viewModel] = value => result.TrySetResult(value is TResult typed ? typed : default);

            viewModel.Prepare();
            viewModel.Prepare(param);
            try
            {
                await Show(viewModel);
            }
            catch
            {
                lock (_pendingResults)
                    _pendingResults.Remove(viewModel);
                throw;
            }
            return await result.Task;
        }

        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var closed = await _presenter.Close(viewModel);
            // A page that had already left (or could not leave) still releases its caller.
            CompleteResult(viewModel, null);
            return closed;
        }

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            CompleteResult(viewModel, result);
            return Close(viewModel, cancellationToken);
        }

        private async Task<bool> Show(IMvxViewModel viewModel)
        {
            var initialize = viewModel.Initialize();
            await _presenter.Show(viewModel);
            await initialize;
            AfterNavigate?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            return true;
        }

        private void OnViewModelClosed(IMvxViewModel viewModel)
        {
            CompleteResult(viewModel, null);
            viewModel.ViewDestroy();
        }

        private void CompleteResult(IMvxViewModel viewModel, object result)
        {
            Action<object> complete;
            lock (_pendingResults)
            {
                if (!_pendingResults.TryGetValue(viewModel, out complete))
                    return;
                _pendingResults.Remove(viewModel);
            }
            complete(result);
        }
    }
}
