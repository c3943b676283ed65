/*
 * Drives the side menu of the running app through a shared AppDriver: syncing with the test cloud,
 * switching profiles, saving settings, image backup, the support package and the version line.
 * Each test signs in, works the screens by tapping and finding text, and then checks the result in
 * the store, the profile service or the cloud's data folder before it signs out. Store and UI work
 * goes through ActivityHost.Run. Tests in one xUnit collection run one after another against the
 * same app, so the tests that flip the collection switch or the active profile flip it back before
 * they sign out.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmCross;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;

namespace Pribevel.Tests.Menu
{
    /// <summary>
    /// The side menu's jobs, run through the started app. The photo to upload is saved through the
    /// store as PhotoTaker saves a capture (the capture path has its own tests).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MenuJobsTests
    {
        private readonly AppDriver _app;

        public MenuJobsTests(AppDriver app)
        {
            _app = app;
        }

        /// <summary>
        /// Signs in, first signing out of what a failed test left.
        /// </summary>
        private async Task SignIn()
        {
            // A test that failed midway can leave the app signed in on any page. Signing out first
            // brings the app back to the login page, so each test signs in from a known state.
            if (!(_app.ShownPage is LoginPage))
                await _app.SignOut();
            await _app.SignIn(CloudFixture.UserName, CloudFixture.Password);
        }

        /// <summary>
        /// The store is resolved from the MvvmCross container on every read and never cached, so it
        /// always follows the provider's current store.
        /// </summary>
        private static IStoreManager Store => Mvx.IoCProvider.Resolve<IStoreProvider>().Store;

        /// <summary>
        /// A photo of a new collection, saved as PhotoTaker saves one.
        /// </summary>
        private async Task<LocalImageModel> SavePhoto(string collectionName)
        {
            // The copy gives each saved photo its own uniquely named file in the app's data folder
            // and leaves the device image untouched for other tests.
            var file = Path.Combine(_app.DataFolder, Guid.NewGuid().ToString("N") + ".jpg");
            File.Copy(_app.DeviceImages[0], file);
            return await ActivityHost.Run(async () =>
            {
                // Single throws unless the seeded data has exactly one workspace named
                // Exploration, one dataset in it, one Field Photos imagery type and one image type
                // under that, so the seed must keep this shape.
                var workspace = (await Store.GetLocalWorkspacesAsync()).Single(x => x.Name == "Exploration");
                var dataset = (await Store.GetLocalDatasetsAsync(workspace.Id)).Single();
                var imageryType = (await Store.GetLocalImageryTypesAsync(dataset.Id)).Single(x => x.Name == "Field Photos");
                var imageType = (await Store.GetLocalImageTypesAsync(imageryType.Id)).Single();
                // The collection is new, so the cloud has no copy of it until a sync uploads it.
                // The sync test relies on that.
                var collection = await Store.CreateCollectionAsync(dataset.Id, collectionName, null, null);
                return await Store.CreateLocalImageAsync(new CreateImageParameters
                {
                    Image = new JPEGImageFile(file),
                    Target = new ImageryTarget
                    {
                        WorkspaceTargetId = workspace.Id,
                        DatasetTargetId = dataset.Id,
                        CollectionTargetId = collection.Id,
                        ImageryTypeTargetId = imageryType.Id,
                        ImageTypeTargetId = imageType.Id,
                        ImageryName = "P1"
                    }
                });
            });
        }

        /// <summary>
        /// The button is matched by prefix, since its text need not be exactly Sync while a sync
        /// runs. It is null while no such button is shown, and callers wait on that.
        /// </summary>
        private VisualElement SyncButton => ActivityHost.Run(() => _app.Shown().OfType<Button>().FirstOrDefault(b => b.Text?.StartsWith("Sync") == true));

        /// <summary>
        /// Takes the first switch that comes after the caption in the order of the shown elements,
        /// so the layout must place the switch after its label.
        /// </summary>
        private Switch CollectionMustExistSwitch => ActivityHost.Run(() => _app.Shown().SkipWhile(e => AppDriver.TextOf(e) != "Collection must exist in cloud before upload").OfType<Switch>().First());

        private async Task SyncFromMenu(Guid imageId, ImageUploadingStatus status = ImageUploadingStatus.Uploaded)
        {
            await _app.OpenMenu();
            await _app.WaitUntil(() => SyncButton != null);
            await _app.Tap(SyncButton);
            // Waits up to 60 seconds for the button to be back and for the stored image to reach
            // the expected status. StatusOf is started with Task.Run and blocked on with .Result
            // because WaitUntil takes a synchronous predicate.
            await _app.WaitUntil(() => SyncButton != null && Task.Run(() => StatusOf(imageId)).Result == status, TimeSpan.FromSeconds(60));
        }

        private async Task ToggleCollectionMustExist()
        {
            await _app.OpenMenu();
            await _app.Tap("Settings");
            await _app.WaitUntil(() => _app.ShownPage is SettingsPage);
            // Each tap flips the switch whatever its state, so calling this method twice puts the
            // setting back.
            await _app.Tap(CollectionMustExistSwitch);
            await _app.Back();
        }

        /// <summary>
        /// Taps the row (its tappable layout) that shows this text.
        /// </summary>
        private async Task TapRow(string text)
        {
            var label = await _app.Find(text);
            await _app.Tap(ActivityHost.Run(() =>
            {
                Element row = label;
                // Climbs the parents of the label until it reaches a View with a gesture
                // recognizer, which is the tappable row. If no ancestor has one, the walk reaches
                // a null parent and throws.
                while (!(row is View view && view.GestureRecognizers.Any()))
                    row = row.Parent;
                return (VisualElement)row;
            }));
        }

        /// <summary>
        /// Reads the image from the store again on every call, so the status reflects the latest
        /// upload attempt.
        /// </summary>
        private async Task<ImageUploadingStatus> StatusOf(Guid imageId) => (await ActivityHost.Run(() => Store.GetLocalImageByIdAsync(imageId))).UploadStatus;

        /// <summary>
        /// "Collection must exist in cloud before upload" is on by default: the photo of a collection
        /// the cloud lacks stays, its collection invalid; with the switch off both are uploaded.
        /// </summary>
        [Fact]
        public async Task Sync_UploadsThePendingPhotoAndTheCloudHoldsIt()
        {
            await SignIn();
            var image = await SavePhoto("SYNC-1");

            // With the switch on by default, the first sync must leave the photo AncestorInvalid
            // because the cloud has no collection named SYNC-1.
            await SyncFromMenu(image.ImageId, ImageUploadingStatus.AncestorInvalid);
            await _app.WaitUntil(() => ((Button)SyncButton)?.Text == "Sync");
            // The cloud's state file may not exist yet. Either way, it must not mention SYNC-1
            // after the refused upload.
            var state = Path.Combine(_app.Cloud.DataFolder, "state.json");
            Assert.False(File.Exists(state) && File.ReadAllText(state).Contains("SYNC-1"));

            // With the switch turned off, the sync may create the collection in the cloud, so the
            // photo reaches the default status awaited, Uploaded.
            await ToggleCollectionMustExist();
            await SyncFromMenu(image.ImageId);

            await _app.WaitUntil(() => ((Button)SyncButton)?.Text == "Sync");
            Assert.Contains("SYNC-1", File.ReadAllText(state));
            // The uploaded image file must land in the cloud's images folder.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(_app.Cloud.DataFolder, "images")));
            Assert.Contains("Sync Finished", _app.TakeToasts());
            // The switch is turned back on so that later tests in the collection see the default.
            await ToggleCollectionMustExist();
            await _app.SignOut();
        }

        [Fact]
        public async Task Profiles_TappingOneMakesItActiveAndAReadOnlyProfileLocksTheSettings()
        {
            await SignIn();
            await _app.OpenMenu();
            await _app.Tap("Local Settings");
            await _app.WaitUntil(() => _app.ShownPage is ProfilesPage);
            // Tapping the Core logging row makes that profile the active one.
            await TapRow("Core logging");
            await _app.Back();

            await _app.OpenMenu();
            // Finding the profile's name in the menu confirms that the switch took effect.
            await _app.Find("Core logging");
            await _app.Tap("Settings");
            await _app.WaitUntil(() => _app.ShownPage is SettingsPage);
            // Every switch on the settings page must be disabled under this profile. Assert.All
            // would also pass if no switch were shown.
            Assert.All(ActivityHost.Run(() => _app.Shown().OfType<Switch>().ToList()), toggle => Assert.False(toggle.IsEnabled));
            await _app.Back();

            await _app.OpenMenu();
            // Local Settings is made active again so that later tests start from the usual
            // profile.
            await _app.Tap("Core logging");
            await TapRow("Local Settings");
            await _app.Back();
            await _app.SignOut();
        }

        [Fact]
        public async Task Settings_AreSavedToTheActiveProfileOnLeavingAndCleanupRuns()
        {
            await SignIn();
            await _app.OpenMenu();
            await _app.Tap("Settings");
            await _app.WaitUntil(() => _app.ShownPage is SettingsPage);
            var preventCreate = CollectionMustExistSwitch;
            // The starting state is read first, so the assertions hold whichever way an earlier
            // run left the switch.
            var wasOn = ActivityHost.Run(() => preventCreate.IsToggled);
            await _app.Tap(preventCreate);
            // The slider value is set directly and not dragged. The checks below expect the
            // profile to hold 300 for this 347 and the page to show Keep Last 300 Synced Photos.
            ActivityHost.Run(() => _app.Shown().OfType<Slider>().Single().Value = 347);
            await _app.Tap((VisualElement)ActivityHost.Run(() => _app.Shown().OfType<RadioButton>().First(r => (string)r.Content == "Photo Gallery")));
            await _app.Tap("Cleanup Images");
            await _app.Find("Cleanup Complete");
            // Leaving the page is what saves the settings, so the profile checks come after Back
            // and first wait for the saved count.
            await _app.Back();

            var profiles = Mvx.IoCProvider.Resolve<IProfileService>();
            await _app.WaitUntil(() => profiles.ActiveProfile.KeepSyncedPhotoCount == 300);
            var profile = profiles.ActiveProfile;
            // After one tap the switch holds !wasOn, which is stored as
            // OnlyUploadWhenCollectionExists. The upload service's CreateCloudCollections must
            // then be its opposite, wasOn.
            Assert.Equal(!wasOn, profile.OnlyUploadWhenCollectionExists);
            Assert.True(profile.UseImageGallery);
            // The upload service follows the setting of the same text.
            Assert.Equal(wasOn, Mvx.IoCProvider.Resolve<IUploadService>().CreateCloudCollections);

            await _app.OpenMenu();
            await _app.Tap("Settings");
            await _app.Find("Keep Last 300 Synced Photos");
            // The switch is tapped again and Camera Preview Mode is chosen to undo the changes.
            // The photo count of 300 stays as saved.
            await _app.Tap(CollectionMustExistSwitch);
            await _app.Tap((VisualElement)ActivityHost.Run(() => _app.Shown().OfType<RadioButton>().First(r => (string)r.Content == "Camera Preview Mode")));
            await _app.Back();
            await _app.SignOut();
        }

        [Fact]
        public async Task ImageBackup_ShowsTheEstimateAndWritesTheZipWhereThePickerSays()
        {
            await SignIn();
            var image = await SavePhoto("BACKUP-1");
            // The backup names files by JPEG, PNG or TIFF type only; a spectral (ENVI) scan that
            // another job's test left would fail it, so such images go first.
            await ActivityHost.Run(async () =>
            {
                foreach (var other in (await Store.GetAllLocalImagesAsync()).Where(i => !new[] { "image/jpeg", "image/png", "image/tiff" }.Contains(i.MimeType)))
                    await Store.RemoveLocalImageByIdAsync(other.ImageId);
            });
            await _app.OpenMenu();
            await _app.Tap("Image Backup");
            await _app.Find("Collections:");
            // The label that directly follows Images: holds the image count. It must not be 0,
            // because the photo saved above is in the store.
            Assert.NotEqual("0", ActivityHost.Run(() => _app.Shown().SkipWhile(e => AppDriver.TextOf(e) != "Images:").Skip(1).OfType<Label>().First().Text));

            await _app.Tap("Start Backup");
            await _app.Find("Backup Completed");
            await _app.Back();

            // Earlier runs may leave other backups in the Documents folder, so the newest zip by
            // last write time is taken.
            var zip = Directory.GetFiles(Path.Combine(ActivityHost.StorageFolder, "Documents"), "pribevel-backup-*.zip").OrderBy(File.GetLastWriteTimeUtc).Last();
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
            {
                // The archive must hold image files under Images/ and an images.csv that names the
                // collection.
                Assert.Contains(archive.Entries, e => e.FullName.StartsWith("Images/"));
                using (var csv = new StreamReader(archive.GetEntry("images.csv").Open()))
                    Assert.Contains("BACKUP-1", csv.ReadToEnd());
            }
            await _app.SignOut();
        }

        [Fact]
        public async Task SupportPackage_GoesToTheCloudWithTheDescriptionTyped()
        {
            await SignIn();
            await _app.OpenMenu();
            await _app.Tap("Send Support Package");
            // The app asks for a description in a prompt, and the answer is sent as the package's
            // message.
            await _app.WaitUntil(() => ActivityHost.ShownPrompt != null);
            ActivityHost.AnswerPrompt("camera freezes");
            await _app.WaitUntil(() => _app.TakeToasts().Contains("Support Package Sent"));

            var folder = Path.Combine(_app.Cloud.DataFolder, "support");
            // The cloud keeps each package's message as a .txt file and its archive as a
            // *package.zip file in its support folder.
            var message = Directory.GetFiles(folder, "*.txt").Select(File.ReadAllText);
            Assert.Contains("camera freezes", message);
            // At least one package zip must be non-empty.
            Assert.Contains(Directory.GetFiles(folder, "*package.zip"), zip => new FileInfo(zip).Length > 0);
            await _app.SignOut();
        }

        [Fact]
        public async Task Version_LineShowsTheAppVersion()
        {
            await SignIn();
            await _app.OpenMenu();
            // Waits for the menu to show the line Version 1.0.
            await _app.Find("Version 1.0");
            await _app.SignOut();
        }
    }
}
