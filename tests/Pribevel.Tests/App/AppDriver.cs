// The app, started once per test run as examples/AndroidHost starts it, and a driver that uses it as a
// user would, through the Android stand-in's host side (Android.App.ActivityHost).
//
// A job test:
//     [Collection(AppCollection.Name)]
//     public class MyJobTests
//     {
//         private readonly AppDriver _app;
//         public MyJobTests(AppDriver app) { _app = app; }
//
//         [Fact]
//         public async Task Job()
//         {
//             await _app.SignIn(CloudFixture.UserName, CloudFixture.Password);   // at the home page
//             await _app.OpenMenu(); await _app.Tap("Settings");                   // navigate by tapping texts
//             await _app.WaitUntil(() => _app.ShownPage is SettingsPage);
//             await _app.SignOut();                                                 // back at the login page
//             _app.AssertNoErrors();
//         }
//     }
// It offers: ShownPage (top of navigation; a master/detail's detail, or its master while open), Shown()
// (the elements on screen), Find/TryFind (by text, label, placeholder or automation id), Tap, Type (into
// the entry after a label), Touch, Back, OpenMenu, WaitUntil / Settle, TakeToasts, AssertNoErrors,
// AtHomePage, SignIn / SignOut (through the login page and the side menu's Sign Out). Cloud is the stand-in cloud
// (seeded user CloudFixture.UserName); DeviceImages are the JPEGs the camera and gallery serve in turn.
// Inside a Pribevel.Tests.* namespace "App" names this namespace: write Pribevel.Mobile.Core.App for the app.
// Every action is awaited (a blocked test thread can stall app work begun from it). Call app code directly
// only on the UI thread, as the app does: await ActivityHost.Run(() => service.DoAsync()).
// The app is one per process: each test leaves it signed out at the login page, or signs out first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Mobile.Droid;
using Pribevel.Tests.Cloud;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using MotionEventActions = Android.Views.MotionEventActions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pribevel.Tests.App
{
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppDriver>
    {
        public const string Name = "App";
    }

    public class AppDriver : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public CloudFixture Cloud { get; } = new CloudFixture();

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pribevel-app-" + Guid.NewGuid().ToString("N"));

        public string DataFolder => Path.Combine(Folder, "data");

        public IReadOnlyList<string> DeviceImages { get; }

        public AppDriver()
        {
            Environment.SetEnvironmentVariable("PRIBEVEL_API_HOST", Cloud.BaseUrl);
            Environment.SetEnvironmentVariable("PRIBEVEL_DATA_FOLDER", Directory.CreateDirectory(DataFolder).FullName);
            Environment.SetEnvironmentVariable("PRIBEVEL_PREFERENCES_FOLDER", Directory.CreateDirectory(Path.Combine(Folder, "preferences")).FullName);
            ActivityHost.StorageFolder = Directory.CreateDirectory(Path.Combine(Folder, "device")).FullName;
            ActivityHost.ImagesFolder = Directory.CreateDirectory(Path.Combine(Folder, "images")).FullName;
            DeviceImages = new[] { SKColors.Red, SKColors.Green, SKColors.Blue }.Select((color, i) => WriteJpeg(Path.Combine(ActivityHost.ImagesFolder, $"image{i + 1}.jpg"), color, i)).ToList();

            ActivityHost.Start<SplashScreen>();
            Task.Run(() => WaitUntil(() => ShownPage is LoginPage, TimeSpan.FromSeconds(60))).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A small photo: a colour, with a white square placed by its number.
        /// </summary>
        private static string WriteJpeg(string path, SKColor color, int number)
        {
            using (var bitmap = new SKBitmap(64, 48))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(color);
                canvas.DrawRect(8 + number * 16, 16, 12, 12, new SKPaint { Color = SKColors.White });
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }

        /// <summary>
        /// The page the user sees: the top of a navigation stack, a master/detail's detail (its master
        /// while the menu is open), a tabbed page's current tab.
        /// </summary>
        public Page ShownPage => ActivityHost.Run(() =>
        {
            var page = ActivityHost.CurrentPage;
            while (page != null && Inner(page) != null)
                page = Inner(page);
            return page;
        });

        private static Page Inner(Page page) => page switch
        {
            NavigationPage navigation => navigation.CurrentPage,
            FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
            TabbedPage tabs => tabs.CurrentPage,
            _ => null
        };

        /// <summary>
        /// The home page (the master/detail page with the side menu) is up, its menu closed.
        /// </summary>
        public bool AtHomePage => ActivityHost.Run(() =>
        {
            var page = ActivityHost.CurrentPage;
            return (page as NavigationPage)?.CurrentPage is HomePage home && !home.IsPresented || page is HomePage root && !root.IsPresented;
        });

        /// <summary>
        /// The visible elements of the shown page, in screen order.
        /// </summary>
        public IReadOnlyList<Element> Shown() => ActivityHost.Run(() =>
        {
            var shown = new List<Element>();
            void Walk(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
                shown.Add(element);
                foreach (var child in ActivityHost.ShownChildren(element))
                    Walk(child);
            }
            var page = ShownPage;
            if (page != null)
                Walk(page);
            return (IReadOnlyList<Element>)shown;
        });

        public static string TextOf(Element element) => element switch
        {
            Button button => button.Text,
            Label label => label.Text ?? label.FormattedText?.ToString(),
            Entry entry => entry.Placeholder,
            SearchBar search => search.Placeholder,
            TextCell cell => cell.Text,
            _ => null
        };

        public VisualElement TryFind(string text) => ActivityHost.Run(() => Shown().OfType<VisualElement>().FirstOrDefault(e =>
            string.Equals(TextOf(e), text, StringComparison.OrdinalIgnoreCase) || e.AutomationId == text));

        /// <summary>
        /// The shown element with this text, label, placeholder or automation id (waits for it to show).
        /// </summary>
        public async Task<VisualElement> Find(string text)
        {
            VisualElement found = null;
            await WaitUntil(() => (found = TryFind(text)) != null, Timeout, () => $"nothing shown as \"{text}\" on {Describe()}");
            return found;
        }

        /// <summary>
        /// The entry (or editor) that follows the label with this text.
        /// </summary>
        public async Task<InputView> EntryAfter(string label)
        {
            await Find(label);
            return ActivityHost.Run(() => Shown().SkipWhile(e => !(e is Label l && TextOf(l) == label)).OfType<InputView>().First());
        }

        public async Task Tap(string text) => await Tap(await Find(text));

        public Task Tap(VisualElement element)
        {
            ActivityHost.Tap(element);
            return Settle();
        }

        public async Task Type(string label, string text)
        {
            ActivityHost.TypeText(await EntryAfter(label), text);
            await Settle();
        }

        /// <summary>
        /// A touch (one point) or a drag (several) on an element, in its own coordinates.
        /// </summary>
        public Task Touch(VisualElement element, params (double X, double Y)[] points)
        {
            ActivityHost.Touch(element, MotionEventActions.Down, points[0].X, points[0].Y);
            foreach (var point in points.Skip(1))
                ActivityHost.Touch(element, MotionEventActions.Move, point.X, point.Y);
            ActivityHost.Touch(element, MotionEventActions.Up, points[^1].X, points[^1].Y);
            return Settle();
        }

        public Task Back()
        {
            ActivityHost.Back();
            return Settle();
        }

        /// <summary>
        /// Opens the side menu, as the navigation bar's menu button does.
        /// </summary>
        public Task OpenMenu()
        {
            ActivityHost.Run(() =>
            {
                var flyout = ActivityHost.CurrentPage as FlyoutPage ?? throw new InvalidOperationException("no side menu on " + Describe());
                flyout.IsPresented = true;
            });
            return Settle();
        }

        /// <summary>
        /// Waits until the condition holds, letting the UI thread run in between; fails with what is shown.
        /// The waits are awaited: app work the test thread started may need xunit's thread back.
        /// </summary>
        public async Task WaitUntil(Func<bool> condition, TimeSpan? timeout = null, Func<string> describe = null)
        {
            var end = DateTime.UtcNow + (timeout ?? Timeout);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException((describe?.Invoke() ?? "condition not met on " + Describe()) + Errors());
                await Settle();
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Waits until the UI thread is quiet.
        /// </summary>
        public Task Settle() => Task.Run(() => ActivityHost.WaitForIdle(TimeSpan.FromSeconds(10)));

        public IReadOnlyList<string> TakeToasts() => ActivityHost.TakeToasts();

        public void AssertNoErrors()
        {
            var errors = ActivityHost.TakeErrors();
            Assert.True(errors.Count == 0, "looper errors:\n" + string.Join("\n", errors));
        }

        /// <summary>
        /// Signs in on the login page; returns at the home page.
        /// </summary>
        public async Task SignIn(string user, string password)
        {
            await WaitUntil(() => ShownPage is LoginPage);
            await Type("Account Name", user);
            await Type("Password", password);
            await Tap("Sign In");
            await WaitUntil(() => AtHomePage, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Signs out through the side menu; returns at the login page.
        /// </summary>
        public async Task SignOut()
        {
            if (!(ShownPage is MenuPage))
                await OpenMenu();
            await Tap("Sign Out");
            await WaitUntil(() => ShownPage is LoginPage);
        }

        /// <summary>
        /// For failure messages: the pages from the activity's page in, and the texts shown.
        /// </summary>
        public string Describe() => ActivityHost.Run(() =>
        {
            var pages = new List<string>();
            for (var page = ActivityHost.CurrentPage; page != null; page = Inner(page))
                pages.Add(page.GetType().Name + (page is FlyoutPage f && f.IsPresented ? "(menu open)" : ""));
            return (pages.Count == 0 ? "(no page)" : string.Join(" > ", pages)) + ": " + string.Join(", ", Shown().Select(TextOf).Where(t => !string.IsNullOrEmpty(t)));
        });

        private static string Errors()
        {
            var errors = ActivityHost.TakeErrors();
            return errors.Count == 0 ? "" : "\nlooper errors:\n" + string.Join("\n", errors);
        }

        public void Dispose()
        {
            ActivityHost.Run(() => ActivityHost.CurrentActivity?.Finish());
            ActivityHost.WaitForIdle(TimeSpan.FromSeconds(5));
            Cloud.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
