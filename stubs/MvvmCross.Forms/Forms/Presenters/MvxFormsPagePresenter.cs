// Stand-in for MvvmCross.Forms' page presenter. It finds the page of a view model (the page
// type, among the types of the view assemblies, that is an IMvxPage<TViewModel> of that view
// model), creates it, sets its ViewModel and shows it on Application.Current.MainPage by its
// presentation attribute. Runs on the UI thread. A page that leaves (popped, removed, replaced)
// is reported through the callback given to the constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    public class MvxFormsPagePresenter
    {
        private readonly Func<IEnumerable<Assembly>> _viewAssemblies;
        private readonly Action<IMvxViewModel> _viewModelClosed;
        private Dictionary<Type, Type> _pageTypes;

        public MvxFormsPagePresenter(Func<IEnumerable<Assembly>> viewAssemblies, Action<IMvxViewModel> viewModelClosed)
        {
            _viewAssemblies = viewAssemblies;
            _viewModelClosed = viewModelClosed;
        }

        public Type FindPageType(Type viewModelType)
        {
            lock (this)
            {
                if (_pageTypes == null)
                {
                    _pageTypes = new Dictionary<Type, Type>();
                    foreach (var type in _viewAssemblies().Distinct().SelectMany(a => a.CreatableTypes()))
                    {
                        var pageInterface = type.GetInterfaces()
                            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxPage<>));
                        if (pageInterface != null && typeof(Page).IsAssignableFrom(type)
                            && !_pageTypes.ContainsKey(pageInterface.GetGenericArguments()[0]))
                            _pageTypes.Add(pageInterface.GetGenericArguments()[0], type);
                    }
                }

                if (_pageTypes.TryGetValue(viewModelType, out var pageType))
                    return pageType;
            }
            throw new InvalidOperationException($"No page found for {viewModelType.FullName}");
        }

        public Task Show(IMvxViewModel viewModel)
        {
            return MvxMainThread.RunAsync(() => ShowOnMainThread(viewModel));
        }

        /// <summary>Returns false when the view model's page is not in a navigation stack it can leave.</summary>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var result = new TaskCompletionSource<bool>();
            MvxMainThread.Run(async () =>
            {
                try
                {
                    result.SetResult(await CloseOnMainThread(viewModel));
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            });
            return result.Task;
        }

        private async Task ShowOnMainThread(IMvxViewModel viewModel)
        {
            var pageType = FindPageType(viewModel.GetType());
            var page = (Page)Activator.CreateInstance(pageType);
            ((IMvxPage)page).ViewModel = viewModel;

            // Only the master-detail and content presentation attributes are read here, while
            // MvvmCross.Forms' presenter also shows pages by its modal, tabbed and carousel
            // presentation attributes.
            var masterDetail = pageType.GetCustomAttributes(typeof(MvxMasterDetailPagePresentationAttribute), true)
                .FirstOrDefault() as MvxMasterDetailPagePresentationAttribute;
            if (masterDetail != null)
            {
                await ShowMasterDetail(page, masterDetail);
                return;
            }

            var content = pageType.GetCustomAttributes(typeof(MvxContentPagePresentationAttribute), true)
                .FirstOrDefault() as MvxContentPagePresentationAttribute;
            if (content?.Title != null)
                page.Title = content.Title;

            var navigation = CurrentNavigationPage();
            if (content?.NoHistory == true || navigation == null)
                ReplaceMainPage(Wrap(page));
            else
                await navigation.PushAsync(page);
        }

        private async Task ShowMasterDetail(Page page, MvxMasterDetailPagePresentationAttribute attribute)
        {
            var shown = attribute.WrapInNavigationPage ? Wrap(page) : page;
            if (attribute.Position == MasterDetailPosition.Root)
            {
                if (page is MasterDetailPage root)
                {
                    // Forms refuses a master-detail page without both parts; the master and detail
                    // view models replace these.
                    root.Master = root.Master ?? new ContentPage { Title = "Menu" };
                    root.Detail = root.Detail ?? new ContentPage();
                }
                ReplaceMainPage(shown);
                return;
            }

            var masterDetail = FindMasterDetailPage()
                ?? throw new InvalidOperationException($"No master-detail page to show {page.GetType().Name} in");
            if (attribute.Position == MasterDetailPosition.Master)
            {
                var previous = masterDetail.Master;
                masterDetail.Master = shown;
                PagesLeft(previous);
            }
            else if (masterDetail.Detail is NavigationPage navigation && !attribute.NoHistory)
            {
                await navigation.PushAsync(page);
            }
            else
            {
                var previous = masterDetail.Detail;
                masterDetail.Detail = shown;
                PagesLeft(previous);
            }
        }

        private async Task<bool> CloseOnMainThread(IMvxViewModel viewModel)
        {
            foreach (var navigation in NavigationPages(Application.Current?.MainPage))
            {
                var page = navigation.Navigation.NavigationStack.FirstOrDefault(p => (p as IMvxPage)?.ViewModel == viewModel);
                if (page == null)
                    continue;
                if (navigation.Navigation.NavigationStack.Count < 2)
                    return false;
                if (navigation.CurrentPage == page)
                {
                    // Popped reports the page.
                    await navigation.PopAsync();
                }
                else
                {
                    navigation.Navigation.RemovePage(page);
                    PagesLeft(page);
                }
                return true;
            }
            return false;
        }

        private NavigationPage Wrap(Page page)
        {
            var navigation = new NavigationPage(page);
            navigation.Popped += (sender, e) => PagesLeft(e.Page);
            return navigation;
        }

        private static Application CurrentApplication()
        {
            return Application.Current ?? throw new InvalidOperationException("No Xamarin.Forms application is running");
        }

        private void ReplaceMainPage(Page page)
        {
            var application = CurrentApplication();
            var previous = application.MainPage;
            application.MainPage = page;
            PagesLeft(previous);
        }

        private static MasterDetailPage FindMasterDetailPage()
        {
            var mainPage = CurrentApplication().MainPage;
            return mainPage as MasterDetailPage ?? (mainPage as NavigationPage)?.CurrentPage as MasterDetailPage;
        }

        private static NavigationPage CurrentNavigationPage()
        {
            var masterDetail = FindMasterDetailPage();
            if (masterDetail != null)
                return masterDetail.Detail as NavigationPage;
            return CurrentApplication().MainPage as NavigationPage;
        }

        private static IEnumerable<NavigationPage> NavigationPages(Page page)
        {
            if (page is NavigationPage navigation)
            {
                yield return navigation;
                foreach (var inner in navigation.Navigation.NavigationStack.SelectMany(NavigationPages))
                    yield return inner;
            }
            else if (page is MasterDetailPage masterDetail)
            {
                foreach (var inner in NavigationPages(masterDetail.Detail).Concat(NavigationPages(masterDetail.Master)))
                    yield return inner;
            }
        }

        /// <summary>Reports the view models of a page that left the screen, and of the pages it held.</summary>
        private void PagesLeft(Page page)
        {
            if (page is NavigationPage navigation)
            {
                foreach (var inner in navigation.Navigation.NavigationStack.ToList())
                    PagesLeft(inner);
            }
            else if (page is MasterDetailPage masterDetail)
            {
                PagesLeft(masterDetail.Master);
                PagesLeft(masterDetail.Detail);
            }

            if ((page as IMvxPage)?.ViewModel is IMvxViewModel viewModel)
                _viewModelClosed(viewModel);
        }
    }
}
