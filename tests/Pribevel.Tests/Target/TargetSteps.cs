using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Xamarin.Forms;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Target
{
    /// <summary>
    /// Steps the target tests share, on top of the app driver: rows, buttons found by their label or
    /// image, a long press, alert answers, and the way from the main screen to a chosen target.
    /// </summary>
    public static class TargetSteps
    {
        public static IProfileService Profiles => ActivityHost.Run(() => Mvx.IoCProvider.Resolve<IProfileService>());

        /// <summary>
        /// The button that follows the label with this text.
        /// </summary>
        public static async Task<Button> ButtonAfter(this AppDriver app, string label)
        {
            await app.Find(label);
            return ActivityHost.Run(() => app.Shown().SkipWhile(e => !(e is Label l && AppDriver.TextOf(l) == label)).OfType<Button>().First());
        }

        public static Task<VisualElement> ImageButton(this AppDriver app, string file) => Task.FromResult(ActivityHost.Run(() =>
            app.Shown().OfType<VisualElement>().First(e => ((e as ImageButton)?.Source ?? (e as Button)?.ImageSource) is FileImageSource f && f.File == file)));

        /// <summary>
        /// Taps the list row (the tappable view) that shows this text.
        /// </summary>
        public static async Task TapRow(this AppDriver app, string text)
        {
            View row = null;
            await app.WaitUntil(() => (row = ActivityHost.Run(() => app.Shown().OfType<Label>().Where(l => AppDriver.TextOf(l) == text)
                .Select(l => l.Parent).Select(Tappable).FirstOrDefault(v => v != null))) != null, null, () => "no row " + text + " on " + app.Describe());
            await app.Tap(row);

            static View Tappable(Element element)
            {
                for (; element != null && !(element is Page); element = element.Parent)
                    if (element is View view && view.GestureRecognizers.Any())
                        return view;
                return null;
            }
        }

        /// <summary>
        /// A finger held on the element for a second, then lifted.
        /// </summary>
        public static async Task Hold(this AppDriver app, VisualElement element)
        {
            var (x, y) = ActivityHost.Run(() => (element.Width / 2, element.Height / 2));
            ActivityHost.Touch(element, MotionEventActions.Down, x, y);
            await Task.Delay(1000);
            ActivityHost.Touch(element, MotionEventActions.Up, x, y);
            await app.Settle();
        }

        public static async Task Answer(this AppDriver app, string button)
        {
            await app.WaitUntil(() => ActivityHost.ShownAlert != null);
            ActivityHost.AnswerAlert(button);
            await app.Settle();
        }

        /// <summary>
        /// The save button in the title bar of the collection editor.
        /// </summary>
        public static Task SaveCollection(this AppDriver app) =>
            app.Tap(ActivityHost.Run(() => ((Layout<View>)NavigationPage.GetTitleView(app.ShownPage)).Children.OfType<Button>().Single()));

        /// <summary>
        /// From the target screen: the data set, then a new collection with this name and max depth, picked.
        /// </summary>
        public static async Task NewCollection(this AppDriver app, string name, string maxDepth)
        {
            await app.Tap(await app.ButtonAfter("Collection"));
            await app.Tap(await app.ButtonAfter("Select Data Set"));
            await app.TapRow("Drilling");
            await app.Tap("New");
            await app.Type("Name", name);
            await app.Type("Max Depth (Optional)", maxDepth);
            await app.SaveCollection();
            await app.WaitUntil(() => app.ShownPage is CollectionsPage);
            await app.TapRow(name.ToUpperInvariant());
            await app.WaitUntil(() => app.ShownPage is SelectedTargetPage);
        }

        public static async Task PickImageryType(this AppDriver app, string imageType)
        {
            await app.Tap(await app.ButtonAfter("Imagery Type"));
            await app.TapRow(imageType);
            await app.WaitUntil(() => app.ShownPage is SelectedTargetPage);
        }

        public static async Task OpenTarget(this AppDriver app)
        {
            await app.Tap(await app.ImageButton("folder_white_med.png"));
            await app.WaitUntil(() => app.ShownPage is SelectedTargetPage);
        }

        public static async Task BackToMain(this AppDriver app)
        {
            await app.Back();
            await app.WaitUntil(() => app.ShownPage is MainDetailPage);
        }

        /// <summary>
        /// Makes the profile of this name the active one through the menu's profile list.
        /// </summary>
        public static async Task ChooseProfile(this AppDriver app, string name)
        {
            await app.OpenMenu();
            await app.Tap(Profiles.ActiveProfile.Name);
            await app.TapRow(name);
            await app.WaitUntil(() => Profiles.ActiveProfile.Name == name);
            await app.Back();
            ActivityHost.Run(() => { if (ActivityHost.CurrentPage is FlyoutPage flyout) flyout.IsPresented = false; });
            await app.WaitUntil(() => app.ShownPage is MainDetailPage);
        }
    }
}
