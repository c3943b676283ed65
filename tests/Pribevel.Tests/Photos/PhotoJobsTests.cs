/*
 * Tests taking photos and the image list's view, edit, delete and retake actions on the started
 * app through AppDriver. The constructor sets the location and compass readings through
 * environment variables. InitializeAsync signs in and saves the active profile as JSON, and
 * DisposeAsync walks back to the home or login page, writes that JSON back over the profile and
 * signs out. Each test first calls SetTargetAndMode, which makes a fresh collection, clears the
 * camera flags and sets the target. Images then keeps only that collection's images, and
 * WaitForImages polls them until a condition holds or 30 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using ExifLibrary;
using MvvmCross;
using Pribevel.Cameras.Mobile.Views;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Mobile.Core.Views;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Tests.App;
using Pribevel.Tests.Cloud;
using Pribevel.Tests.Target;
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;
using Keycode = Android.Views.Keycode;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Photos
{
    /// <summary>
    /// Taking photos and the image list's actions, through the started app. The target (a new
    /// collection, Core Photos / Dry, 0 → 1.5) and the camera mode are set through the profile
    /// service, as the target screen and the settings screen save them; the NeoSpectra scanner is
    /// chosen on the settings screen itself.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PhotoJobsTests : IAsyncLifetime
    {
        private readonly AppDriver _app;
        private string _profileBefore;
        private Guid _collectionId;

        public PhotoJobsTests(AppDriver app)
        {
            _app = app;
            // The gallery test expects the image to get X = 115.86 and Y = -31.95 from this value,
            // so the first number becomes Y and the second becomes X.
            Environment.SetEnvironmentVariable("PRIBEVEL_GPS", "-31.95,115.86,20");
            // The gallery test expects this heading back in the photo's EXIF GPSImgDirection tag.
            Environment.SetEnvironmentVariable("PRIBEVEL_COMPASS", "123.5");
        }

        public async Task InitializeAsync()
        {
            await _app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            // The profile is serialized to JSON here so that DisposeAsync can write every value
            // back after a test changes it.
            _profileBefore = ActivityHost.Run(() => Newtonsoft.Json.JsonConvert.SerializeObject(Profiles.ActiveProfile));
        }

        public async Task DisposeAsync()
        {
            // Backs out page by page until either the home page or the login page is shown.
            while (!_app.AtHomePage && !(_app.ShownPage is LoginPage))
                await _app.Back();
            // The home page shows its menu pane again once it reappears; the menu is opened after that.
            await Task.Delay(1000);
            await _app.Settle();
            // The camera mode and the other profile values set here are put back for the tests after.
            await ActivityHost.Run(() => Profiles.UpdateActiveProfile(profile => Newtonsoft.Json.JsonConvert.PopulateObject(_profileBefore, profile, new Newtonsoft.Json.JsonSerializerSettings { ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace })));
            await _app.SignOut();
        }

        private static IStoreManager Store => Mvx.IoCProvider.Resolve<IStoreProvider>().Store;

        private static IProfileService Profiles => Mvx.IoCProvider.Resolve<IProfileService>();

        private Task SetTargetAndMode(Action<MobileProfile> mode) => ActivityHost.Run(async () =>
        {
            // First is used where Single is not needed, since only the seeded names matter here.
            // The collection name is DH- plus six upper-cased hex characters from a new Guid,
            // unique to each test, and its Id is kept for Images.
            var workspace = (await Store.GetLocalWorkspacesAsync()).First(w => w.Name == "Exploration");
            var dataset = (await Store.GetLocalDatasetsAsync(workspace.Id)).First(d => d.Name == "Drilling");
            var imageryType = (await Store.GetLocalImageryTypesAsync(dataset.Id)).First(t => t.Name == "Core Photos");
            var imageType = (await Store.GetLocalImageTypesAsync(imageryType.Id)).First(t => t.Name == "Dry");
            _collectionId = (await Store.GetOrCreateLocalCollectionAsync(dataset.Id, "DH-" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper())).Id;
            await Profiles.UpdateActiveProfile(profile =>
            {
                // Every camera choice is cleared before the callback runs, so only the flag a test
                // sets is on. Auto increment is turned on for the depth checks made after each
                // photo.
                profile.UseInternalCamera = profile.UseImageGallery = profile.UseInternalCameraNoPrompt = profile.UseNeoSpectraScanner = false;
                profile.UseAutoIncrement = true;
                mode(profile);
            });
            // The target spans 0 to 1.5. The tests expect the next range after a photo to be 1.5
            // to 3, an advance by the same 1.5.
            await Profiles.SaveUserSettings(settings => settings.Target = new ImageryTarget
            {
                WorkspaceTargetId = workspace.Id,
                DatasetTargetId = dataset.Id,
                ImageryTypeTargetId = imageryType.Id,
                ImageTypeTargetId = imageType.Id,
                CollectionTargetId = _collectionId,
                StartDepth = 0,
                EndDepth = 1.5
            });
        });

        /// <summary>
        /// Images without imagery drop out through the null-conditional check. Ordering by
        /// StartDepth puts a photo at 0 before one at 1.5.
        /// </summary>
        private async Task<List<LocalImageModel>> Images() => (await ActivityHost.Run(() => Store.GetAllLocalImagesAsync()))
            .Where(i => i.Imagery?.CollectionId == _collectionId).OrderBy(i => i.Imagery.StartDepth).ToList();

        private async Task<List<LocalImageModel>> WaitForImages(Func<List<LocalImageModel>, bool> condition)
        {
            // The deadline is fixed once, so it limits the whole wait to 30 seconds, not each
            // poll. On timeout the message gives the image count and the app's description.
            var end = DateTime.UtcNow.AddSeconds(30);
            List<LocalImageModel> images;
            while (!condition(images = await Images()))
            {
                Assert.True(DateTime.UtcNow < end, $"{images.Count} images: {_app.Describe()}");
                await _app.Settle();
                await Task.Delay(100);
            }
            return images;
        }

        private Task<List<LocalImageModel>> WaitForImages(int count) => WaitForImages(images => images.Count == count);

        private TakePhotoButton Shutter() => ActivityHost.Run(() => _app.Shown().OfType<TakePhotoButton>().First());

        private async Task Hold(VisualElement element)
        {
            // The centre is computed on the UI thread from the element's laid-out size.
            var (x, y) = ActivityHost.Run(() => (element.Width / 2, element.Height / 2));
            ActivityHost.Touch(element, MotionEventActions.Down, x, y);
            // One second between Down and Up is held as a long press. The tests then answer it by
            // tapping a gallery or camera icon.
            await Task.Delay(1000);
            ActivityHost.Touch(element, MotionEventActions.Up, x, y);
            await _app.Settle();
        }

        /// <summary>
        /// Finds the button by the file name of its icon, because these buttons have no text.
        /// </summary>
        private VisualElement ImageButtonOf(string file) => ActivityHost.Run(() => _app.Shown().OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File == file));

        [Fact]
        public async Task ShutterInGalleryModeSavesTheRotatedPhotoWithItsLocationAsTheTargetsImageAndAdvancesTheDepth()
        {
            // Portrait orientation makes the app turn the landscape gallery photo, and the width
            // and height check below verifies this.
            await SetTargetAndMode(profile => { profile.UseImageGallery = true; profile.CameraOrientation = CameraOrientation.Portrait; });

            await _app.Tap(Shutter());
            await WaitForImages(1);

            var image = (await Images()).Single();
            // DecodeBounds reads only the image size from the saved file, without decoding the
            // pixels.
            var size = SkiaSharp.SKBitmap.DecodeBounds(image.Filename);
            Assert.True(size.Width < size.Height, "the landscape photo is turned to portrait");
            Assert.Equal((0, 1.5), (image.Imagery.StartDepth, image.Imagery.EndDepth));
            Assert.Equal((115.86, -31.95), (image.Imagery.X, image.Imagery.Y));
            var exif = ImageFile.FromFile(image.Filename).Properties;
            Assert.NotNull(exif.Get(ExifTag.GPSLatitude));
            // The heading is compared to one decimal place.
            Assert.Equal(123.5, Convert.ToDouble(exif.Get(ExifTag.GPSImgDirection).Value), 1);
            // Auto increment moves the target by its 1.5 span, so 0 to 1.5 becomes 1.5 to 3.
            await _app.WaitUntil(() => Profiles.UserSettings.Target.StartDepth == 1.5 && Profiles.UserSettings.Target.EndDepth == 3);
            // The new photo shows as Pending until it is synced.
            await _app.Find("Pending");
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task LongPressOnTheShutterSwitchesBetweenInternalCameraAndGalleryInTheProfileAndTakesThePhoto()
        {
            await SetTargetAndMode(profile => profile.UseInternalCamera = true);

            await Hold(Shutter());
            // Picking the gallery icon both switches the profile to the gallery and takes the
            // photo, so exactly one image appears.
            await _app.Tap(ImageButtonOf("collections_white.png"));
            await WaitForImages(1);
            Assert.True(Profiles.ActiveProfile.UseImageGallery);
            Assert.False(Profiles.ActiveProfile.UseInternalCamera);

            await Hold(Shutter());
            await _app.Tap(ImageButtonOf("camera_white.png"));
            await WaitForImages(2);
            Assert.True(Profiles.ActiveProfile.UseInternalCamera);
            Assert.False(Profiles.ActiveProfile.UseImageGallery);
            Assert.Empty(_app.TakeToasts());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task EmbeddedCameraCyclesTheFlashAndSavesWhatIsAcceptedWithTheFieldOfViewOnlyAfterAcceptance()
        {
            await SetTargetAndMode(profile => profile.UseInternalCamera = true);
            await _app.Tap(Shutter());
            await _app.WaitUntil(() => _app.ShownPage is EmbededCameraPage);

            var camera = ActivityHost.Run(() => _app.Shown().OfType<CameraView>().Single());
            var flashModes = new List<CameraFlashMode>();
            // Records the mode after each of three taps on the button whose icon starts with
            // flash_. The expected order is Auto, On, Off.
            for (var i = 0; i < 3; i++)
            {
                await _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File.StartsWith("flash_") == true)));
                flashModes.Add(ActivityHost.Run(() => camera.FlashMode));
            }
            Assert.Equal(new[] { CameraFlashMode.Auto, CameraFlashMode.On, CameraFlashMode.Off }, flashModes);

            // The volume keys work as the shutter here: VolumeUp now, and VolumeDown below, each
            // open the confirm page.
            ActivityHost.SendKey(Keycode.VolumeUp);
            await _app.WaitUntil(() => _app.ShownPage is ConfirmCapturePage);
            await _app.Tap(ImageButtonOf("close_white.png"));
            await _app.WaitUntil(() => _app.ShownPage is EmbededCameraPage);
            // The half-second pause gives a wrongly saved rejected photo time to reach the store
            // before the store is checked to be empty.
            await Task.Delay(500);
            Assert.Empty(await Images());

            ActivityHost.SendKey(Keycode.VolumeDown);
            await _app.WaitUntil(() => _app.ShownPage is ConfirmCapturePage);
            await _app.Tap(ImageButtonOf("check_white.png"));
            var accepted = await WaitForImages(1);
            await _app.WaitUntil(() => _app.AtHomePage);
            // The accepted photo's metadata values must include the horizontal field of view.
            Assert.Contains("HorizontalFOV", Newtonsoft.Json.JsonConvert.SerializeObject(accepted.Single().MetaDataValues));
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task FieldModeTakesAPhotoEachTimeFollowsTheDepthAndThumbnailAndGoesBack()
        {
            // The no-prompt internal camera makes the shutter open field mode.
            await SetTargetAndMode(profile => { profile.UseInternalCameraNoPrompt = true; profile.FieldModeShowCount = false; });
            await _app.Tap(Shutter());
            await _app.WaitUntil(() => _app.ShownPage is FieldModePage);

            // The button is the label's parent, which is the element that receives the tap.
            var takeNextPhoto = (VisualElement)(await _app.Find("Take Next Photo")).Parent;
            await _app.Tap(takeNextPhoto);
            await WaitForImages(1);
            // After each photo the screen shows the next start depth, first 1.5 and then 3.
            await _app.Find("1.5");
            await _app.Tap(takeNextPhoto);
            var taken = await WaitForImages(2);
            await _app.Find("3");
            Assert.Equal(new double?[] { 0, 1.5 }, taken.Select(i => i.Imagery.StartDepth));
            // The view model must hold the last photo's image data for its thumbnail.
            Assert.NotNull(ActivityHost.Run(() => ((FieldModeViewModel)_app.ShownPage.BindingContext).CurrentImage?.ImageData));

            // The Done button is found by its bound command, not by its text.
            await _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<Button>().First(b => b.Command == ((FieldModeViewModel)_app.ShownPage.BindingContext).DoneCommand)));
            await _app.WaitUntil(() => _app.AtHomePage);
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task ImageListActionsViewEditDeleteAndRetake()
        {
            await SetTargetAndMode(profile => profile.UseImageGallery = true);
            await _app.Tap(Shutter());
            await WaitForImages(1);
            await _app.Tap(Shutter());
            await WaitForImages(2);

            // The first view that is bound to an ImageItemViewModel and has a tap recognizer is a
            // list row. Tapping it opens the image page.
            var viewed = ActivityHost.Run(() => _app.Shown().OfType<View>().First(v => v.BindingContext is ImageItemViewModel && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
            await _app.Tap(viewed);
            await _app.WaitUntil(() => _app.ShownPage is ImagePage);
            await _app.Back();
            await _app.WaitUntil(() => _app.AtHomePage);

            await _app.Tap("Edit");
            await _app.WaitUntil(() => _app.ShownPage is EditPhotoPage);
            await _app.Type("Imagery Name", "box7");
            await _app.Type("End Depth", "2");
            await _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<Button>().First(b => b.Command == ((EditPhotoViewModel)_app.ShownPage.BindingContext).SaveCommand)));
            // The name was typed as box7 and is expected back as BOX7, so the saved name is
            // upper-cased.
            var edited = await WaitForImages(images => images.Any(i => i.Imagery.ImageryName == "BOX7" && i.Imagery.EndDepth == 2));

            // The image with the lowest start depth is the one expected to be gone after the
            // delete, together with its file.
            var deleted = edited.First();
            await _app.WaitUntil(() => _app.AtHomePage);
            await _app.Tap("Delete");
            // The first entry of the shown alert must read Delete Photo?, and answering Delete
            // must leave one image.
            Assert.Equal("Delete Photo?", ActivityHost.ShownAlert[0]);
            ActivityHost.AnswerAlert("Delete");
            await WaitForImages(1);
            Assert.False(File.Exists(deleted.Filename));

            var retaken = (await Images()).Single();
            await _app.Tap("Retake");
            ActivityHost.AnswerAlert("ReTake");
            // Retake must replace the image with a new one, which has a different ImageId but the
            // same start depth.
            var replaced = await WaitForImages(images => images.Count == 1 && images[0].ImageId != retaken.ImageId);
            Assert.Equal(retaken.Imagery.StartDepth, replaced[0].Imagery.StartDepth);

            // Given another image type, the photo leaves the list and the count follows at once.
            await _app.Tap("Edit");
            await _app.Tap(await _app.ButtonAfter("Imagery Type"));
            await _app.TapRow("Wet");
            await _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<Button>().First(b => b.Command == ((EditPhotoViewModel)_app.ShownPage.BindingContext).SaveCommand)));
            // The count is read from the home page's view model and is null while another page is
            // shown, so the wait holds until the home page is back showing 0.
            await _app.WaitUntil(() => ActivityHost.Run(() => (_app.ShownPage.BindingContext as MainDetailViewModel)?.ImageCount) == 0);
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task FailedCaptureLeavesNoTakerBehindSoTheNextPhotoIsSavedOnce()
        {
            // No camera flag set: the embedded camera, whose page is not shown, cannot take it.
            await SetTargetAndMode(profile => { });
            await _app.Tap(Shutter());
            // With no camera flag set, the capture fails and shows this toast.
            await _app.WaitUntil(() => _app.TakeToasts().Contains("Camera is not connected"));

            // The gallery is then enabled. The one-second pause gives any leftover capture time to
            // save a second copy before the check that exactly one image exists.
            await ActivityHost.Run(() => Profiles.UpdateActiveProfile(profile => profile.UseImageGallery = true));
            await _app.Tap(Shutter());
            await WaitForImages(1);
            await Task.Delay(1000);
            Assert.Single(await Images());
            _app.AssertNoErrors();
        }

        [Fact]
        public async Task NeoSpectraChosenInSettingsConnectsTheScannerAndSavesTheReadingAsAnEnviImage()
        {
            // Sets the scanner name through an environment variable, and the next lines make the
            // adapter list a device with this same name.
            Environment.SetEnvironmentVariable("PRIBEVEL_NEOSPECTRA_NAME", "NS-Photo");
            // The adapter reads the name only when first made (another test may have made it first).
            var adapter = (Plugin.BLE.Adapter)Plugin.BLE.CrossBluetoothLE.Current.Adapter;
            // The adapter's in-range list is reset to a single device with that name, so the
            // Connect step finds exactly this scanner.
            adapter.DevicesInRange.Clear();
            adapter.DevicesInRange.Add(new Plugin.BLE.NeoSpectraDevice("NS-Photo"));
            await SetTargetAndMode(profile => { });
            await _app.OpenMenu();
            await _app.Tap("Settings");
            await _app.Tap((VisualElement)ActivityHost.Run(() => _app.Shown().OfType<RadioButton>().First(r => (string)r.Content == "NeoSpectra Scanner")));
            await _app.Tap("Connect");
            await _app.Find("NS-Photo");
            await _app.Back();
            // The choice is read back from the stored profile, as after a restart.
            await _app.WaitUntil(() => Profiles.Manager.GetProfileByIdAsync(Profiles.ActiveProfile.Id, MobileProfileSerializer.Current).Result.UseNeoSpectraScanner);

            await _app.Tap(Shutter());
            await WaitForImages(1);

            var image = (await Images()).Single();
            // The scanner's reading must be stored as an ENVI image, not a photo.
            Assert.Equal("image/envi", image.MimeType);
            Assert.True(File.Exists(image.Filename));
            // The scanner service must still report the named device as connected after the
            // capture.
            Assert.Equal("NS-Photo", Mvx.IoCProvider.Resolve<INeoSpectraScanner>().GetConnectedDeviceName());
            _app.AssertNoErrors();
        }
    }
}
