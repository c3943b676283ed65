// Stand-in for MvvmCross.Forms' MvxContentPage: setting ViewModel sets the BindingContext and
// calls OnViewModelSet; appearing and disappearing are forwarded to the view model.
using MvvmCross.Forms.Bindings;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public class MvxContentPage : ContentPage, IMvxPage
    {
        private IMvxViewModel _viewModel;

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }

        /// <summary>A one-way binding set from the view model (the BindingContext) to this page.</summary>
        public MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>()
            where TTarget : class
            where TSource : class
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(BindingContext as TSource);
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage, IMvxPage<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
