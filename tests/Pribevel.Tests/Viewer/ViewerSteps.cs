using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using MvvmCross;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Viewer
{
    /// <summary>
    /// Each viewer test leaves the app signed out at the login page, for the tests after it.
    /// </summary>
    public abstract class ViewerTest : IAsyncLifetime
    {
        protected readonly AppDriver _app;

        protected ViewerTest(AppDriver app) { _app = app; }

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            if (ActivityHost.ShownAlert != null)
                ActivityHost.AnswerAlert("Cancel");
            if (_app.ShownPage is LoginPage)
                return;
            await _app.CloseViewer();
            // The home page puts its side menu back once it reappears; the menu is opened after that.
            await Task.Delay(1000);
            await _app.Settle();
            await _app.SignOut();
        }
    }

    /// <summary>
    /// The steps the viewer jobs share, taken through the UI: sign in, pick the seed's "Core logging"
    /// profile (it maps Core Photos / Dry), set a target, take a photo with the embedded camera and
    /// open it from the home page's list.
    /// </summary>
    internal static class ViewerSteps
    {
        private static int _collections;

        public static IStoreManager Store => Mvx.IoCProvider.Resolve<IStoreProvider>().Store;

        /// <summary>
        /// Taps the row (the nearest view with a gesture) that shows this text.
        /// </summary>
        public static async Task TapRow(this AppDriver app, string text)
        {
            View row = null;
            await app.WaitUntil(() => (row = ActivityHost.Run(() => app.Shown().OfType<Label>().Where(l => AppDriver.TextOf(l) == text)
                .Select(l => l.Parent as View).Select(v => { while (v != null && !v.GestureRecognizers.Any()) v = v.Parent as View; return v; })
                .FirstOrDefault(v => v != null))) != null);
            await app.Tap(row);
        }

        public static ISelectedImageService SelectedImage => Mvx.IoCProvider.Resolve<ISelectedImageService>();

        public static async Task<T> Shown<T>(this AppDriver app, Func<T, bool> match = null) where T : Element
        {
            T found = null;
            await app.WaitUntil(() => (found = app.Shown().OfType<T>().FirstOrDefault(e => match?.Invoke(e) ?? true)) != null);
            return found;
        }

        public static async Task<ImageButton> ImageButton(this AppDriver app, string file) =>
            await app.Shown<ImageButton>(b => (b.Source as FileImageSource)?.File == file);

        /// <summary>
        /// Takes a new photo (imagery type Core Photos / Dry) and opens it; returns the viewer.
        /// </summary>
        public static async Task<ImagePage> OpenNewImage(this AppDriver app, string imageType = "Dry", string profile = "Core logging")
        {
            if (app.ShownPage is LoginPage)
                await app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            await app.CloseViewer();
            await app.OpenMenu();
            if (app.TryFind(profile) == null)
            {
                await app.Tap(await app.Shown<Button>(b => b.Text == "Local Settings" || b.Text == "Core logging"));
                await app.TapRow(profile);
                await app.Back();
            }
            await CloseMenu();

            await app.Tap(await app.ImageButton("folder_white_med.png"));
            await app.Tap(await app.Shown<Button>(b => b.Command != null && b.Command == (app.ShownPage.BindingContext as SelectedTargetViewModel)?.GoToCollectionsCommand));
            await app.Find("New");
            if (app.TryFind("Choose Workspace and Dataset") != null)
            {
                await app.Tap("Choose Workspace and Dataset");
                await app.TapRow("Exploration");
            }
            await app.Tap("New");
            var name = "VIEWER-" + ++_collections;
            await app.Type("Name", name);
            await app.Tap(await app.Shown<Button>());
            await app.TapRow(name);
            await app.Tap(await app.Shown<Button>(b => b.Command != null && b.Command == (app.ShownPage.BindingContext as SelectedTargetViewModel)?.GoToImageryTypesCommand));
            await app.TapRow(imageType);
            await app.Type("Identifier", "ID1");
            if (app.TryFind("End Depth") != null)
                await app.Type("End Depth", "1.5");
            await app.Back();

            return await app.TakeAndOpen();
        }

        /// <summary>
        /// Takes a photo for the current target through the shutter and opens it from the list.
        /// </summary>
        public static async Task<ImagePage> TakeAndOpen(this AppDriver app)
        {
            await app.WaitUntil(() => app.ShownPage is MainDetailPage);
            var before = Rows(app).Select(r => r.Id).ToList();
            await app.Tap(await app.Shown<TakePhotoButton>());
            await app.WaitUntil(() => app.ShownPage is EmbededCameraPage);
            await app.Tap(await app.Shown<Grid>(g => g.GestureRecognizers.Any()));
            await app.Tap(await app.ImageButton("check_white.png"));
            ImageItemViewModel row = null;
            await app.WaitUntil(() => (row = Rows(app).FirstOrDefault(r => !before.Contains(r.Id))) != null);
            await app.Tap(await app.Shown<Grid>(g => g.BindingContext == row && g.GestureRecognizers.Any()));
            await app.WaitUntil(() => app.ShownPage is ImagePage page && page.ViewModel.Drawable.HasContent);
            // Once it has appeared the viewer puts the side menu back in the master pane, off the UI
            // thread; a menu opened before that is replaced by it.
            await Task.Delay(1500);
            await app.Settle();
            return (ImagePage)app.ShownPage;
        }

        /// <summary>
        /// Opens the image from the home page's list again.
        /// </summary>
        public static async Task<ImagePage> OpenAgain(this AppDriver app, Guid imageId)
        {
            await app.CloseViewer();
            await app.Tap(await app.Shown<Grid>(g => (g.BindingContext as ImageItemViewModel)?.Id == imageId && g.GestureRecognizers.Any()));
            await app.WaitUntil(() => app.ShownPage is ImagePage page && page.ViewModel.Drawable.HasContent);
            await Task.Delay(1500);
            await app.Settle();
            return (ImagePage)app.ShownPage;
        }

        public static Task CloseMenu()
        {
            ActivityHost.Run(() => ((FlyoutPage)ActivityHost.CurrentPage).IsPresented = false);
            return Task.CompletedTask;
        }

        public static async Task TouchCentre(this AppDriver app)
        {
            var view = await app.Shown<SKRenderView>();
            await app.Touch(view, (view.Width / 2, view.Height / 2));
        }

        public static IReadOnlyList<ImageItemViewModel> Rows(AppDriver app) =>
            ActivityHost.Run(() => app.Shown().Select(e => e.BindingContext).OfType<ImageItemViewModel>().Distinct().ToList());

        public static async Task CloseViewer(this AppDriver app)
        {
            await CloseMenu();
            while (!(app.ShownPage is MainDetailPage))
                await app.Back();
        }
    }
}
