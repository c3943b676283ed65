/*
 * Lets the view model scroll the page's list. Once the view model is set, a binding links
 * ScrollToInteraction to the view model's interaction, and each request scrolls listView to the
 * requested value. When the page disappears, the photo button is asked for cleanup.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(
            position: MasterDetailPosition.Detail,
            NoHistory = true
    )]
	public partial class MainDetailPage : BaseContentPage<MainDetailViewModel>
    {
        private IMvxInteraction<int> _scrollToInteraction;
        public IMvxInteraction<int> ScrollToInteraction
        {
            get => _scrollToInteraction;
            set
            {
                // Detach from the previous interaction before replacing it, so a rebinding neither
                // leaves this page subscribed to the old source nor attaches the handler twice.
                if (_scrollToInteraction != null)
                    _scrollToInteraction.Requested -= OnScrollToRequested;

                _scrollToInteraction = value;
                if (_scrollToInteraction != null)
                    _scrollToInteraction.Requested += OnScrollToRequested;
            }
        }

        public MainDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

            // The view model is only available once this hook runs, so the binding is made here
            // rather than in the constructor.
            var set = this.CreateBindingSet<MainDetailPage, MainDetailViewModel>();
            set.Bind(this).For(v => v.ScrollToInteraction).To(vm => vm.ScrollToInteraction);
            set.Apply();
        }

        protected override void OnDisappearing()
        {
            // Cleanup is requested before the base handler runs.
            takePhotoButton.RequestFieldModeCleanup();
            base.OnDisappearing();
        }

        private void OnScrollToRequested(object sender, MvxValueEventArgs<int> eventArgs)
        {
            // The requested value is passed straight to ScrollTo, which centers it and animates
            // the scroll.
            listView.ScrollTo(eventArgs.Value, position: ScrollToPosition.Center, animate: true);
        }
    }
}
