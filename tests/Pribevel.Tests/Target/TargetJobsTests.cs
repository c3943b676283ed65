/*
 * UI tests of the target screen and collection handling, run against the one app that the test
 * collection shares through AppDriver. InitializeAsync signs in and selects the "Local Settings"
 * profile. Each test then drives screens with AppDriver and the TargetSteps extensions and checks
 * shown text, toasts and the profile settings from IProfileService; the deletion test also checks
 * the store itself. DisposeAsync walks back to a top-level page and restores the profile before
 * signing out, so each test starts from the same screen and profile whatever the previous one left
 * behind.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Pribevel.Mobile.Core.Views;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Target
{
    /// <summary>
    /// The target screen, collections and data sets, imagery types and survey stations, the
    /// main screen's collection button with Edit and Delete Collection, and the target button's long
    /// press, each through the started app.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class TargetJobsTests : IAsyncLifetime
    {
        /// <summary>
        /// The same driver instance, and so the same running app, serves every test in the
        /// collection.
        /// </summary>
        private readonly AppDriver _app;

        // Collection names are new in every test, as the app and its store live for the whole run.
        private readonly string _name = "TGT" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();

        /// <summary>
        /// xUnit passes in the AppDriver that the collection fixture owns; the constructor runs
        /// once per test.
        /// </summary>
        public TargetJobsTests(AppDriver app)
        {
            _app = app;
        }

        /// <summary>
        /// The profile is switched only when it differs, since ChooseProfile waits for the active
        /// profile's name to become the chosen one.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            if (TargetSteps.Profiles.ActiveProfile.Name != "Local Settings")
                await _app.ChooseProfile("Local Settings");
        }

        /// <summary>
        /// An alert left open is cancelled before any Back step. Back then repeats until the main,
        /// menu or login page shows, and sign-out is skipped when the login page is already shown.
        /// </summary>
        public async Task DisposeAsync()
        {
            if (ActivityHost.ShownAlert != null)
                ActivityHost.AnswerAlert("Cancel");
            while (!(_app.ShownPage is MainDetailPage || _app.ShownPage is MenuPage || _app.ShownPage is LoginPage))
                await _app.Back();
            if (TargetSteps.Profiles.ActiveProfile.Name != "Local Settings")
                await _app.ChooseProfile("Local Settings");
            if (!(_app.ShownPage is LoginPage))
                await _app.SignOut();
        }

        /// <summary>
        /// A single look at the current screen through TryFind: it neither waits for the text nor
        /// throws when the text is absent.
        /// </summary>
        private bool Shows(string text) => _app.TryFind(text) != null;

        /// <summary>
        /// Single throws unless exactly one radio button carries this text, and the cast requires
        /// Content to be a string.
        /// </summary>
        private Xamarin.Forms.RadioButton Radio(string text) =>
            ActivityHost.Run(() => _app.Shown().OfType<Xamarin.Forms.RadioButton>().Single(r => (string)r.Content == text));

        [Fact]
        public async Task TargetScreen_SetsCollectionTypeIdentifierAndDepths_MainShowsTheSavedTarget()
        {
            await _app.OpenTarget();
            await _app.NewCollection(_name.ToLowerInvariant(), "10");
            // The name was typed in lower case, and the button must show _name itself, which is
            // upper case; so "tgtab12cd" typed is checked as "TGTAB12CD".
            Assert.Equal(_name, (await _app.ButtonAfter("Collection")).Text);

            // A point type asks for a name and no depths; a trace type for depths and no name.
            await _app.PickImageryType("Outcrop");
            Assert.True(Shows("Identifier cannot be blank."));
            Assert.False(Shows("Start Depth"));
            await _app.PickImageryType("Dry");
            Assert.False(Shows("Identifier cannot be blank."));
            Assert.True(Shows("Start Depth"));

            await _app.Type("Identifier", "box 1");
            // Identifiers are upper-cased as well: "box 1" is shown as "BOX 1".
            Assert.Equal("BOX 1", (await _app.EntryAfter("Identifier")).Text);
            // Toasts are taken and dropped here, so the toast checks below see only what the depth
            // entries raise.
            _app.TakeToasts();
            await _app.Type("End Depth (Max 10)", "12");
            // 12 is over the 10 given as max depth when the collection was made.
            Assert.Contains("Value exceeds maximum depth of 10", _app.TakeToasts());
            await _app.Type("End Depth (Max 10)", "4");
            Assert.Empty(_app.TakeToasts());

            await _app.BackToMain();
            var target = TargetSteps.Profiles.UserSettings.Target;
            // Read from the saved profile settings rather than the screen, so this checks what was
            // stored on leaving the target screen.
            Assert.Equal(("BOX 1", 4d), (target.ImageryName, target.EndDepth));
            // "10" is the collection's max depth and "4" the end depth; for a missing text, the
            // message describes the screen.
            foreach (var text in new[] { _name, "Dry", "Core Photos", "BOX 1", "4", "10" })
                Assert.True(Shows(text), text + " not shown on " + _app.Describe());

            // A start depth past the collection's max depth ends the hole, as one on it does.
            await _app.OpenTarget();
            // 11 is past the collection's max depth of 10.
            await _app.Type("Start Depth", "11");
            await _app.BackToMain();
            Assert.True(Shows("End of Hole"), _app.Describe());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task Collections_NewRefusesADuplicate_SearchByPrefixPicks()
        {
            await _app.OpenTarget();
            await _app.NewCollection(_name + "A", "");
            await _app.NewCollection(_name + "B", "");

            await _app.Tap(await _app.ButtonAfter("Collection"));
            await _app.Tap("New");
            await _app.Type("Name", _name + "A");
            await _app.SaveCollection();
            // The toast is matched verbatim, repeated word included.
            Assert.Contains("Collection exists already exists for " + _name + "A", _app.TakeToasts());
            // The editor stays open after a refused save, so Back is needed to return to the list.
            Assert.IsType<EditCollectionPage>(_app.ShownPage);
            await _app.Back();

            // The search is typed in lower case against upper-case names, so it must ignore case;
            // the "b" suffix leaves only the B collection.
            ActivityHost.TypeText((SearchBar)await _app.Find("Search"), _name.ToLowerInvariant() + "b");
            await _app.Settle();
            Assert.False(Shows(_name + "A"));
            await _app.TapRow(_name + "B");
            Assert.Equal(_name + "B", (await _app.ButtonAfter("Collection")).Text);
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task ProfileWithoutCollectionCreation_OffersNoNewCollection()
        {
            await _app.OpenMenu();
            await _app.Tap("Settings");
            await _app.Find("Allow collection creation when offline");
            // The stand-in has no switch widget to tap: the switch is flipped as a finger would.
            ActivityHost.Run(() => _app.Shown().SkipWhile(e => AppDriver.TextOf(e) != "Allow collection creation when offline").OfType<Switch>().First().IsToggled = false);
            await _app.Back();
            try
            {
                // Waits until the toggle has reached the active profile before going on.
                await _app.WaitUntil(() => !TargetSteps.Profiles.ActiveProfile.AllowCollectionCreation);
                // Closes the flyout menu if it is still presented, so the main page can become the
                // shown page.
                ActivityHost.Run(() => { if (ActivityHost.CurrentPage is FlyoutPage flyout) flyout.IsPresented = false; });
                await _app.WaitUntil(() => _app.ShownPage is MainDetailPage);
                await _app.OpenTarget();
                await _app.Tap(await _app.ButtonAfter("Collection"));
                await _app.Find("Select Collection");
                // The selection page did open; only the New button is missing.
                Assert.False(Shows("New"));
            }
            finally
            {
                // This runs in finally because the profile lives on for later tests. It runs
                // through ActivityHost, and the returned task is awaited.
                await ActivityHost.Run(() => TargetSteps.Profiles.UpdateActiveProfile(profile => profile.AllowCollectionCreation = true));
            }
        }

        [Fact]
        public async Task ReadOnlySurveyProfile_FiltersTypes_StationsAndSurveyedLocationAreKept()
        {
            await _app.ChooseProfile("Core logging");
            await _app.OpenTarget();
            await _app.Tap(await _app.ButtonAfter("Collection"));
            await _app.Tap(await _app.ButtonAfter("Select Data Set"));
            await _app.TapRow("Drilling");
            await _app.Back();
            await _app.Tap(await _app.ButtonAfter("Imagery Type"));
            await _app.Find("Wet");
            // Under this profile the list offers Wet but not Outcrop.
            Assert.False(Shows("Outcrop"));
            await _app.TapRow("Wet");

            await _app.Tap(await _app.ButtonAfter("Surveyed Location"));
            await _app.TapRow("SS-01");
            await _app.Back();
            // The picked station's name replaces the button text.
            Assert.Equal("SS-01", (await _app.ButtonAfter("Surveyed Location")).Text);

            // Manual entry: the values and the side stay for the next visit.
            await _app.Tap(await _app.ButtonAfter("Surveyed Location"));
            await _app.Tap(Radio("Manual Entry"));
            await _app.Type("Easting", "1000");
            await _app.Type("Height", "2");
            await _app.Tap(Radio("Left of Centerline"));
            await _app.Type("Offset from Centerline", "3");
            await _app.Back();
            await _app.Tap(await _app.ButtonAfter("Surveyed Location"));
            Assert.Equal(("1000", "2", "3"), ((await _app.EntryAfter("Easting")).Text, (await _app.EntryAfter("Height")).Text, (await _app.EntryAfter("Offset from Centerline")).Text));
            Assert.True(ActivityHost.Run(() => Radio("Left of Centerline").IsChecked));
            await _app.Back();

            // An azimuth outside 0–360 is flagged and not saved; the rest is.
            var azimuth = TargetSteps.Profiles.UserSettings.SurveyedLocationAzimuth;
            await _app.Type("Distance", "12.5");
            await _app.Type("Azimuth", "400");
            Assert.True(Shows("Azimuth must be between 0 and 360."));
            await _app.Type("Inclination", "-30");
            // -30 is inside -90 to 90, so no message appears.
            Assert.False(Shows("Inclination must be between -90 and 90."));
            await _app.BackToMain();
            var settings = TargetSteps.Profiles.UserSettings;
            // Distance 12.5 and inclination -30 are saved, while azimuth keeps its earlier value.
            Assert.Equal((12.5, azimuth, -30d), (settings.SurveyedLocationDistance, settings.SurveyedLocationAzimuth, settings.SurveyedLocationInclination));
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task MainCollectionButton_EditRefusesBlankAndDuplicate_DeleteTakesTheImages()
        {
            await _app.OpenTarget();
            await _app.NewCollection(_name + "A", "");
            await _app.NewCollection(_name + "B", "");
            await _app.PickImageryType("Dry");
            await _app.BackToMain();

            // The collection button picks another collection of the data set.
            await _app.Tap(_name + "B");
            await _app.WaitUntil(() => _app.ShownPage is CollectionSearchPage);
            await _app.TapRow(_name + "A");
            await _app.WaitUntil(() => _app.ShownPage is MainDetailPage && Shows(_name + "A"));

            // Buttons without text are found by their image file name.
            await _app.Tap(await _app.ImageButton("more_vert_white_small.png"));
            await _app.Tap("Edit Collection");
            // A single space counts as blank.
            await _app.Type("Name", " ");
            await _app.SaveCollection();
            Assert.Contains("Collection Name cannot be blank.", _app.TakeToasts());
            await _app.Type("Name", _name + "B");
            await _app.SaveCollection();
            Assert.Contains("Collection exists already exists for " + _name + "B", _app.TakeToasts());
            Assert.IsType<EditCollectionPage>(_app.ShownPage);
            await _app.Type("Name", _name + "C");
            await _app.Type("Max Depth (Optional)", "7");
            await _app.SaveCollection();
            await _app.WaitUntil(() => _app.ShownPage is MainDetailPage && Shows(_name + "C"));

            // A photo from the gallery (long press on the shutter), then the collection goes with it.
            await _app.Hold(await _app.ImageButton("camera_white_med.png"));
            await _app.Tap(await _app.ImageButton("collections_white.png"));
            // Waits until the text "1" is shown before the store is queried.
            await _app.WaitUntil(() => Shows("1"));
            var collectionId = TargetSteps.Profiles.UserSettings.Target.CollectionTargetId;
            // The app's own store is resolved through the MvvmCross container inside
            // ActivityHost.Run and queried directly.
            var store = ActivityHost.Run(() => MvvmCross.Mvx.IoCProvider.Resolve<Pribevel.Store.IStoreProvider>().Store);
            // Exactly one image belongs to the new collection before the delete.
            Assert.Single(await ActivityHost.Run(() => store.GetAllImagesAsync(new Pribevel.Store.Models.ImageQueryModel { CollectionId = collectionId })));

            await _app.Tap(await _app.ImageButton("more_vert_white_small.png"));
            await _app.Tap("Delete Collection");
            // Confirms the alert that the delete raises.
            await _app.Answer("Delete");
            await _app.WaitUntil(() => !Shows(_name + "C"));
            // Both the collection and its images must be gone from the store.
            Assert.Null(await ActivityHost.Run(() => store.GetLocalCollectionByIdAsync(collectionId)));
            Assert.Empty(await ActivityHost.Run(() => store.GetAllImagesAsync(new Pribevel.Store.Models.ImageQueryModel { CollectionId = collectionId })));

            // With no collection the target is incomplete: the shutter opens the target screen.
            await _app.Tap(await _app.ImageButton("camera_white_med.png"));
            await _app.WaitUntil(() => _app.ShownPage is SelectedTargetPage);
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task LongPressOnTheTarget_OffersTheImageTypes_TheTappedOneIsTaken()
        {
            await _app.OpenTarget();
            await _app.NewCollection(_name, "");
            await _app.PickImageryType("Dry");
            await _app.BackToMain();

            // Holding the target button keeps the main page shown and lists image types, with
            // "Lithology Map" among them.
            await _app.Hold(await _app.ImageButton("folder_white_med.png"));
            Assert.IsType<MainDetailPage>(_app.ShownPage);
            Assert.True(Shows("Lithology Map"));
            await _app.TapRow("Wet");
            await _app.WaitUntil(() => !Shows("Dry") && Shows("Wet"));
            var wet = ActivityHost.Run(() => TargetSteps.Profiles.UserSettings.Target.ImageTypeTargetId);
            // Lookups maps the saved id back to its text, showing that the stored target is the
            // Wet image type.
            Assert.Equal("Wet", ActivityHost.Run(() => MvvmCross.Mvx.IoCProvider.Resolve<Pribevel.Store.IStoreProvider>().Store.Lookups.Get(wet, "").Text));

            // The read-only profile offers only the image types it lists, as soon as it is chosen.
            await _app.ChooseProfile("Core logging");
            await _app.Hold(await _app.ImageButton("folder_white_med.png"));
            await _app.WaitUntil(() => Shows("Dry"));
            // Under the read-only profile the list no longer has "Lithology Map".
            Assert.False(Shows("Lithology Map"));
            await _app.TapRow("Dry");
            _app.AssertNoErrors();
        }
    }
}
