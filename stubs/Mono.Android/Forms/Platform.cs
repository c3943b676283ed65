// Stand-in for Xamarin.Forms.Platform.Android's Platform and FormsAppCompatActivity: the activity shows its
// application's main page (and modal pages over it); every element of a shown page gets the renderer the
// Registrar holds for it (from the ExportRenderer attributes), elements added later get theirs when added,
// and the page is laid out on the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform : INavigation, IPlatform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

        readonly Context context;
        readonly global::Android.Widget.FrameLayout root;
        readonly List<Page> modals = new List<Page>();
        Page page;

        internal Platform(global::Android.App.Activity activity)
        {
            context = activity;
            root = new global::Android.Widget.FrameLayout(activity);
            activity.SetContentView(root);
        }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        /// <summary>
        /// An element with a renderer is platform-enabled: Forms measures and lays it out.
        /// </summary>
        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            bindable.SetValue(RendererProperty, value);
            bindable.IsPlatformEnabled = value != null;
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the root page.
        /// </summary>
        internal Page ShownPage => modals.LastOrDefault() ?? page;

        internal void SetPage(Page newRoot)
        {
            if (newRoot == page)
                return;
            foreach (var modal in modals.ToArray())
                Hide(modal);
            modals.Clear();
            if (page != null)
            {
                Hide(page);
                page.NavigationProxy.Inner = null;
            }
            page = newRoot;
            if (page == null)
                return;
            page.NavigationProxy.Inner = this;
            Show(page);
        }

        /// <summary>
        /// Back goes to the shown page first; a modal page it does not handle is closed.
        /// </summary>
        internal bool HandleBackPressed()
        {
            var shown = ShownPage;
            if (shown == null)
                return false;
            if (shown.SendBackButtonPressed())
                return true;
            if (modals.Count > 0)
            {
                ((INavigation)this).PopModalAsync();
                return true;
            }
            return false;
        }

        void Show(Page shown)
        {
            shown.Platform = this;
            shown.DescendantAdded += OnDescendantAdded;
            shown.DescendantRemoved += OnDescendantRemoved;
            Attach(shown, root, context);
            var metrics = context.Resources.DisplayMetrics;
            LayoutPage(shown, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            shown.SendAppearing();
        }

        void Hide(Page hidden)
        {
            hidden.SendDisappearing();
            hidden.DescendantAdded -= OnDescendantAdded;
            hidden.DescendantRemoved -= OnDescendantRemoved;
            Detach(hidden);
        }

        /// <summary>
        /// The page fills the area, none of it taken by bars.
        /// </summary>
        static void LayoutPage(Page page, double width, double height)
        {
            // A flyout page lays its panes out in the bounds its renderer gives them: each fills the area.
            if (page is IFlyoutPageController flyout)
                flyout.FlyoutBounds = flyout.DetailBounds = new Rectangle(0, 0, width, height);
            page.Layout(new Rectangle(0, 0, width, height));
            ((IPageController)page).ContainerArea = new Rectangle(0, 0, width, height);
            // A container page (navigation stack, flyout and detail, tabs) has its pages fill it.
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>().ToList())
                LayoutPage(child, width, height);
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => OnMainThread(() =>
        {
            if (e.Element.Parent == null)
                return;
            Attach(e.Element, ParentView(e.Element), context);
            if (e.Element is Page added && added.Parent is Page container && container.Width >= 0)
                LayoutPage(added, container.Width, container.Height);
        });

        void OnDescendantRemoved(object sender, ElementEventArgs e) => OnMainThread(() => Detach(e.Element));

        static void OnMainThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        internal static AViewGroup ParentView(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                if (parent is VisualElement visual && GetRenderer(visual)?.View is AViewGroup group)
                    return group;
            return null;
        }

        /// <summary>
        /// Gives the element and its logical children renderers, each view inside its parent's view.
        /// </summary>
        internal static void Attach(Element element, AViewGroup parentView, Context context)
        {
            if (element is VisualElement visual)
            {
                var renderer = GetRenderer(visual);
                if (renderer == null)
                {
                    renderer = CreateRendererWithContext(visual, context);
                    if (renderer.View.Parent == null)
                        parentView?.AddView(renderer.View);
                    PlatformLayout.UpdateNativeBounds(visual, renderer.View);
                }
                parentView = renderer.View as AViewGroup ?? parentView;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child, parentView, context);
        }

        /// <summary>
        /// Takes the renderers of the element and its children away: effects are detached, views removed.
        /// </summary>
        internal static void Detach(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Detach(child);
            if (element is VisualElement visual && GetRenderer(visual) is IVisualElementRenderer renderer)
            {
                visual.EffectControlProvider = null;
                (renderer.View.Parent as AViewGroup)?.RemoveView(renderer.View);
                SetRenderer(visual, null);
                renderer.Dispose();
            }
        }

        SizeRequest IPlatform.GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => Device.PlatformServices.GetNativeSize(view, widthConstraint, heightConstraint);

        IReadOnlyList<Page> INavigation.ModalStack => modals.AsReadOnly();

        IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        /// <summary>
        /// The animated argument is ignored in this stub, and the modal appears at once.
        /// Xamarin.Forms slides the modal in when animated is true.
        /// </summary>
        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            OnMainThread(() =>
            {
                ShownPage?.SendDisappearing();
                if (modal.Parent == null)
                    modal.Parent = Application.Current;
                modals.Add(modal);
                modal.NavigationProxy.Inner = this;
                Show(modal);
            });
            // The returned task is already complete, even when showing the page was posted to the
            // main looper and has not run yet. In Xamarin.Forms the task completes once the modal
            // is shown.
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            var modal = modals.LastOrDefault();
            if (modal == null)
                return Task.FromResult<Page>(null);
            OnMainThread(() =>
            {
                modals.Remove(modal);
                Hide(modal);
                ShownPage?.SendAppearing();
            });
            // The popped page is returned at once, before a posted removal has run, and no
            // animation plays whatever the animated argument is.
            return Task.FromResult(modal);
        }

        Task INavigation.PushAsync(Page page) => throw NotGlobal();
        Task INavigation.PushAsync(Page page, bool animated) => throw NotGlobal();
        Task<Page> INavigation.PopAsync() => throw NotGlobal();
        Task<Page> INavigation.PopAsync(bool animated) => throw NotGlobal();
        Task INavigation.PopToRootAsync() => throw NotGlobal();
        Task INavigation.PopToRootAsync(bool animated) => throw NotGlobal();
        void INavigation.InsertPageBefore(Page page, Page before) => throw NotGlobal();
        void INavigation.RemovePage(Page page) => throw NotGlobal();

        static Exception NotGlobal() => new InvalidOperationException("Navigation is not supported globally on Android, please use a NavigationPage.");
    }

    /// <summary>
    /// Native views follow their element's bounds, in pixels, relative to the parent view.
    /// </summary>
    static class PlatformLayout
    {
        public static bool IsBoundsProperty(string name)
            => name == VisualElement.XProperty.PropertyName || name == VisualElement.YProperty.PropertyName
               || name == VisualElement.WidthProperty.PropertyName || name == VisualElement.HeightProperty.PropertyName;

        public static void UpdateNativeBounds(VisualElement element, AView view)
        {
            if (element == null || view == null || element.Width < 0 || element.Height < 0)
                return;
            var density = view.Context.Resources.DisplayMetrics.Density;
            var x = (int)Math.Round(element.X * density);
            var y = (int)Math.Round(element.Y * density);
            view.Layout(x, y, x + (int)Math.Round(element.Width * density), y + (int)Math.Round(element.Height * density));
        }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Xamarin.Forms.Application application;
        Platform platform;
        bool started;
        bool sleeping;

        internal Page ShownPage => platform?.ShownPage;

        /// <summary>
        /// Shows the application's main page, and each page it is given later.
        /// </summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            if (this.application != null)
                this.application.PropertyChanged -= OnApplicationPropertyChanged;
            this.application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            platform = platform ?? new Platform(this);
            if (application.MainPage != null)
                platform.SetPage(application.MainPage);
            if (LifecycleState == State.Started || LifecycleState == State.Resumed)
                SendStart();
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                RunOnUiThread(() => platform.SetPage(application.MainPage));
        }

        void SendStart()
        {
            if (started || application == null)
                return;
            started = true;
            application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (sleeping)
            {
                sleeping = false;
                application?.SendResume();
            }
        }

        /// <summary>
        /// This stub sends sleep on every pause after start and resume on the next resume.
        /// Xamarin.Forms sends sleep when the activity stops after pausing and resume when it
        /// restarts after stopping, so a pause alone does not put the application to sleep there.
        /// </summary>
        protected override void OnPause()
        {
            if (started && application != null)
            {
                sleeping = true;
                application.SendSleep();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (application != null)
                application.PropertyChanged -= OnApplicationPropertyChanged;
            // The page leaves the screen with the activity: it disappears and its renderers go.
            platform?.SetPage(null);
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (platform != null && platform.HandleBackPressed())
                return;
            base.OnBackPressed();
        }
    }
}
