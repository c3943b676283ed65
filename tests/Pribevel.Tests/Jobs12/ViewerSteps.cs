using System;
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

namespace Pribevel.Tests.Jobs12
{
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
        public static void TapRow(this AppDriver app, string text)
        {
            View row = null;
            app.WaitUntil(() => (row = ActivityHost.Run(() => app.Shown().OfType<Label>().Where(l => AppDriver.TextOf(l) == text)
                .Select(l => l.Parent as View).Select(v => { while (v != null && !v.GestureRecognizers.Any()) v = v.Parent as View; return v; })
                .FirstOrDefault(v => v != null))) != null);
            app.Tap(row);
        }

        public static ISelectedImageService SelectedImage => Mvx.IoCProvider.Resolve<ISelectedImageService>();

        public static T Shown<T>(this AppDriver app, Func<T, bool> match = null) where T : Element
        {
            T found = null;
            app.WaitUntil(() => (found = app.Shown().OfType<T>().FirstOrDefault(e => match?.Invoke(e) ?? true)) != null);
            return found;
        }

        public static ImageButton ImageButton(this AppDriver app, string file) =>
            app.Shown<ImageButton>(b => (b.Source as FileImageSource)?.File == file);

        /// <summary>
        /// Takes a new photo (imagery type Core Photos / Dry) and opens it; returns the viewer.
        /// </summary>
        public static ImagePage OpenNewImage(this AppDriver app, string imageType = "Dry", string profile = "Core logging")
        {
            if (app.ShownPage is LoginPage)
                app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            app.OpenMenu();
            if (app.TryFind(profile) == null)
            {
                app.Tap(app.Shown<Button>(b => b.Text == "Local Settings" || b.Text == "Core logging"));
                app.TapRow(profile);
                app.Back();
            }
            CloseMenu();

            app.Tap(app.ImageButton("folder_white_med.png"));
            app.Tap(app.Shown<Button>(b => b.Command != null && b.Command == (app.ShownPage.BindingContext as SelectedTargetViewModel)?.GoToCollectionsCommand));
            app.Find("New");
            if (app.TryFind("Choose Workspace and Dataset") != null)
            {
                app.Tap("Choose Workspace and Dataset");
                app.TapRow("Exploration");
            }
            app.Tap("New");
            var name = "J12-" + ++_collections;
            app.Type("Name", name);
            app.Tap(app.Shown<Button>());
            app.TapRow(name);
            app.Tap(app.Shown<Button>(b => b.Command != null && b.Command == (app.ShownPage.BindingContext as SelectedTargetViewModel)?.GoToImageryTypesCommand));
            app.TapRow(imageType);
            app.Type("Identifier", "ID1");
            if (app.TryFind("End Depth") != null)
                app.Type("End Depth", "1.5");
            app.Back();

            return app.TakeAndOpen();
        }

        /// <summary>
        /// Takes a photo for the current target through the shutter and opens it from the list.
        /// </summary>
        public static ImagePage TakeAndOpen(this AppDriver app)
        {
            app.WaitUntil(() => app.ShownPage is MainDetailPage);
            var before = Rows(app).Select(r => r.Id).ToList();
            app.Tap(app.Shown<TakePhotoButton>());
            app.WaitUntil(() => app.ShownPage is EmbededCameraPage);
            app.Tap(app.Shown<Grid>(g => g.GestureRecognizers.Any()));
            app.Tap(app.ImageButton("check_white.png"));
            ImageItemViewModel row = null;
            app.WaitUntil(() => (row = Rows(app).FirstOrDefault(r => !before.Contains(r.Id))) != null);
            app.Tap(app.Shown<Grid>(g => g.BindingContext == row && g.GestureRecognizers.Any()));
            app.WaitUntil(() => app.ShownPage is ImagePage page && page.ViewModel.Drawable.HasContent);
            // Once it has appeared the viewer puts the side menu back in the master pane, off the UI
            // thread; a menu opened before that is replaced by it.
            System.Threading.Thread.Sleep(1500);
            app.Settle();
            return (ImagePage)app.ShownPage;
        }

        /// <summary>
        /// Opens the image from the home page's list again.
        /// </summary>
        public static ImagePage OpenAgain(this AppDriver app, Guid imageId)
        {
            app.CloseViewer();
            app.Tap(app.Shown<Grid>(g => (g.BindingContext as ImageItemViewModel)?.Id == imageId && g.GestureRecognizers.Any()));
            app.WaitUntil(() => app.ShownPage is ImagePage page && page.ViewModel.Drawable.HasContent);
            System.Threading.Thread.Sleep(1500);
            app.Settle();
            return (ImagePage)app.ShownPage;
        }

        public static void CloseMenu() => ActivityHost.Run(() => ((FlyoutPage)ActivityHost.CurrentPage).IsPresented = false);

        public static void TouchCentre(this AppDriver app)
        {
            var view = app.Shown<SKRenderView>();
            app.Touch(view, (view.Width / 2, view.Height / 2));
        }

        public static IReadOnlyList<ImageItemViewModel> Rows(AppDriver app) =>
            ActivityHost.Run(() => app.Shown().Select(e => e.BindingContext).OfType<ImageItemViewModel>().Distinct().ToList());

        public static void CloseViewer(this AppDriver app)
        {
            while (!(app.ShownPage is MainDetailPage))
                app.Back();
        }
    }
}
