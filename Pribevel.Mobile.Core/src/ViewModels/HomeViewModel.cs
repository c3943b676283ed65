/*
 * Hosts the master-detail shell. On its first appearance it opens the menu and the main detail
 * page. It hides the menu after each navigation. It turns the menu swipe gesture on or off as
 * other screens request through MenuGestureMessage.
 */
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Util;
using Pribevel.Utils;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class HomeViewModel : MvxNavigationViewModel
    {
        private readonly IEventService _eventService;

        public bool AllowMenuGesture
        {
            get => _allowMenuGesture;
            set => SetProperty(ref _allowMenuGesture, value);
        }

        private bool _IsFirstLoad = true;
        private bool _allowMenuGesture = true;

        public HomeViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
            IEventService eventService)
            : base(logProvider, navigationService)
        {
            _eventService = eventService;
            // This handler runs after every navigation made through this navigation service.
            NavigationService.AfterNavigate += NavigationService_AfterNavigate;
        }

        private void NavigationService_AfterNavigate(object sender, IMvxNavigateEventArgs e)
        {
            MasterDetailHelper.HideMasterDetailMenuIfNeeded();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            _eventService.Subscribe<MenuGestureMessage>(this,
                msg => { InvokeOnMainThread(() => { AllowMenuGesture = msg?.AllowMenuGesture ?? AllowMenuGesture; }, true); });

            // The subscription is added on each appearance, but the initial menu and detail pages
            // are opened only once.
            if (!_IsFirstLoad)
            {
                return;
            }

            NavigationService.Navigate<MenuViewModel>();
            NavigationService.Navigate<MainDetailViewModel>();

            _IsFirstLoad = false;
        }

        public override void ViewDisappearing()
        {
            _eventService.Unsubscribe(this);
            base.ViewDisappearing();
        }
    }
}
