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
using Pribevel.Utils;
using Xamarin.Forms;
using Xunit;
using Keycode = Android.Views.Keycode;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Pribevel.Tests.Jobs11
{
    /// <summary>
    /// Taking photos and the image list's actions, through the started app. The target (a new
    /// collection, Core Photos / Dry, 0 → 1.5) and the camera mode are set through the profile
    /// service, as the target screen and the settings screen save them.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PhotoJobsTests : IDisposable
    {
        private readonly AppDriver _app;
        private readonly string _profileBefore;
        private Guid _collectionId;

        public PhotoJobsTests(AppDriver app)
        {
            _app = app;
            Environment.SetEnvironmentVariable("PRIBEVEL_GPS", "-31.95,115.86,20");
            Environment.SetEnvironmentVariable("PRIBEVEL_COMPASS", "123.5");
            _app.SignIn(CloudFixture.UserName, CloudFixture.Password);
            _profileBefore = Newtonsoft.Json.JsonConvert.SerializeObject(Profiles.ActiveProfile);
        }

        public void Dispose()
        {
            while (!_app.AtHomePage && !(_app.ShownPage is LoginPage))
                _app.Back();
            // The camera mode and the other profile values set here are put back for the tests after.
            Task.Run(() => Profiles.UpdateActiveProfile(profile => Newtonsoft.Json.JsonConvert.PopulateObject(_profileBefore, profile, new Newtonsoft.Json.JsonSerializerSettings { ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace }))).Wait();
            _app.SignOut();
        }

        private static IStoreManager Store => Mvx.IoCProvider.Resolve<IStoreProvider>().Store;

        private static IProfileService Profiles => Mvx.IoCProvider.Resolve<IProfileService>();

        private void SetTargetAndMode(Action<MobileProfile> mode) => Task.Run(async () =>
        {
            var workspace = (await Store.GetLocalWorkspacesAsync()).First(w => w.Name == "Exploration");
            var dataset = (await Store.GetLocalDatasetsAsync(workspace.Id)).First(d => d.Name == "Drilling");
            var imageryType = (await Store.GetLocalImageryTypesAsync(dataset.Id)).First(t => t.Name == "Core Photos");
            var imageType = (await Store.GetLocalImageTypesAsync(imageryType.Id)).First(t => t.Name == "Dry");
            _collectionId = (await Store.GetOrCreateLocalCollectionAsync(dataset.Id, "DH-" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper())).Id;
            await Profiles.UpdateActiveProfile(profile =>
            {
                profile.UseInternalCamera = profile.UseImageGallery = profile.UseInternalCameraNoPrompt = profile.UseNeoSpectraScanner = false;
                profile.UseAutoIncrement = true;
                mode(profile);
            });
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
        }).Wait();

        private List<LocalImageModel> Images() => Task.Run(async () => (await Store.GetAllLocalImagesAsync())
            .Where(i => i.Imagery?.CollectionId == _collectionId).OrderBy(i => i.Imagery.StartDepth).ToList()).Result;

        private void WaitForImages(int count) => _app.WaitUntil(() => Images().Count == count, TimeSpan.FromSeconds(30), () => $"{Images().Count} images, not {count}: {_app.Describe()}");

        private TakePhotoButton Shutter() => ActivityHost.Run(() => _app.Shown().OfType<TakePhotoButton>().First());

        private void Hold(VisualElement element)
        {
            var (x, y) = ActivityHost.Run(() => (element.Width / 2, element.Height / 2));
            ActivityHost.Touch(element, MotionEventActions.Down, x, y);
            Thread.Sleep(1000);
            ActivityHost.Touch(element, MotionEventActions.Up, x, y);
            _app.Settle();
        }

        private VisualElement ImageButtonOf(string file) => ActivityHost.Run(() => _app.Shown().OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File == file));

        [Fact]
        public void ShutterInGalleryModeSavesTheRotatedPhotoWithItsLocationAsTheTargetsImageAndAdvancesTheDepth()
        {
            SetTargetAndMode(profile => { profile.UseImageGallery = true; profile.CameraOrientation = CameraOrientation.Portrait; });

            _app.Tap(Shutter());
            WaitForImages(1);

            var image = Images().Single();
            var size = SkiaSharp.SKBitmap.DecodeBounds(image.Filename);
            Assert.True(size.Width < size.Height, "the landscape photo is turned to portrait");
            Assert.Equal((0, 1.5), (image.Imagery.StartDepth, image.Imagery.EndDepth));
            Assert.Equal((115.86, -31.95), (image.Imagery.X, image.Imagery.Y));
            var exif = ImageFile.FromFile(image.Filename).Properties;
            Assert.NotNull(exif.Get(ExifTag.GPSLatitude));
            Assert.Equal(123.5, Convert.ToDouble(exif.Get(ExifTag.GPSImgDirection).Value), 1);
            _app.WaitUntil(() => Profiles.UserSettings.Target.StartDepth == 1.5 && Profiles.UserSettings.Target.EndDepth == 3);
            _app.Find("Pending");
            _app.AssertNoErrors();
        }

        [Fact]
        public void LongPressOnTheShutterSwitchesBetweenInternalCameraAndGalleryInTheProfileAndTakesThePhoto()
        {
            SetTargetAndMode(profile => profile.UseInternalCamera = true);

            Hold(Shutter());
            _app.Tap(ImageButtonOf("collections_white.png"));
            WaitForImages(1);
            Assert.True(Profiles.ActiveProfile.UseImageGallery);
            Assert.False(Profiles.ActiveProfile.UseInternalCamera);

            Hold(Shutter());
            _app.Tap(ImageButtonOf("camera_white.png"));
            WaitForImages(2);
            Assert.True(Profiles.ActiveProfile.UseInternalCamera);
            Assert.False(Profiles.ActiveProfile.UseImageGallery);
            Assert.Empty(_app.TakeToasts());
            _app.AssertNoErrors();
        }

        [Fact]
        public void EmbeddedCameraCyclesTheFlashAndSavesWhatIsAcceptedWithTheFieldOfViewOnlyAfterAcceptance()
        {
            SetTargetAndMode(profile => profile.UseInternalCamera = true);
            _app.Tap(Shutter());
            _app.WaitUntil(() => _app.ShownPage is EmbededCameraPage);

            var camera = ActivityHost.Run(() => _app.Shown().OfType<CameraView>().Single());
            var flashModes = new List<CameraFlashMode>();
            for (var i = 0; i < 3; i++)
            {
                _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File.StartsWith("flash_") == true)));
                flashModes.Add(ActivityHost.Run(() => camera.FlashMode));
            }
            Assert.Equal(new[] { CameraFlashMode.Auto, CameraFlashMode.On, CameraFlashMode.Off }, flashModes);

            ActivityHost.SendKey(Keycode.VolumeUp);
            _app.WaitUntil(() => _app.ShownPage is ConfirmCapturePage);
            _app.Tap(ImageButtonOf("close_white.png"));
            _app.WaitUntil(() => _app.ShownPage is EmbededCameraPage);
            Thread.Sleep(500);
            Assert.Empty(Images());

            ActivityHost.SendKey(Keycode.VolumeDown);
            _app.WaitUntil(() => _app.ShownPage is ConfirmCapturePage);
            _app.Tap(ImageButtonOf("check_white.png"));
            WaitForImages(1);
            _app.WaitUntil(() => _app.AtHomePage);
            Assert.Contains("HorizontalFOV", Newtonsoft.Json.JsonConvert.SerializeObject(Images().Single().MetaDataValues));
            _app.AssertNoErrors();
        }

        [Fact]
        public void FieldModeTakesAPhotoEachTimeFollowsTheDepthAndThumbnailAndGoesBack()
        {
            SetTargetAndMode(profile => { profile.UseInternalCameraNoPrompt = true; profile.FieldModeShowCount = false; });
            _app.Tap(Shutter());
            _app.WaitUntil(() => _app.ShownPage is FieldModePage);

            var takeNextPhoto = (VisualElement)_app.Find("Take Next Photo").Parent;
            _app.Tap(takeNextPhoto);
            WaitForImages(1);
            _app.Find("1.5");
            _app.Tap(takeNextPhoto);
            WaitForImages(2);
            _app.Find("3");
            Assert.Equal(new double?[] { 0, 1.5 }, Images().Select(i => i.Imagery.StartDepth));
            Assert.NotNull(ActivityHost.Run(() => ((FieldModeViewModel)_app.ShownPage.BindingContext).CurrentImage?.ImageData));

            _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<Button>().First(b => b.Command == ((FieldModeViewModel)_app.ShownPage.BindingContext).DoneCommand)));
            _app.WaitUntil(() => _app.AtHomePage);
            _app.AssertNoErrors();
        }

        [Fact]
        public void ImageListActionsViewEditDeleteAndRetake()
        {
            SetTargetAndMode(profile => profile.UseImageGallery = true);
            _app.Tap(Shutter());
            WaitForImages(1);
            _app.Tap(Shutter());
            WaitForImages(2);

            var viewed = ActivityHost.Run(() => _app.Shown().OfType<View>().First(v => v.BindingContext is ImageItemViewModel && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
            _app.Tap(viewed);
            _app.WaitUntil(() => _app.ShownPage is ImagePage);
            _app.Back();
            _app.WaitUntil(() => _app.AtHomePage);

            _app.Tap("Edit");
            _app.WaitUntil(() => _app.ShownPage is EditPhotoPage);
            _app.Type("Imagery Name", "box7");
            _app.Type("End Depth", "2");
            _app.Tap(ActivityHost.Run(() => _app.Shown().OfType<Button>().First(b => b.Command == ((EditPhotoViewModel)_app.ShownPage.BindingContext).SaveCommand)));
            _app.WaitUntil(() => Images().Any(i => i.Imagery.ImageryName == "BOX7" && i.Imagery.EndDepth == 2));

            var deleted = Images().First();
            _app.WaitUntil(() => _app.AtHomePage);
            _app.Tap("Delete");
            Assert.Equal("Delete Photo?", ActivityHost.ShownAlert[0]);
            ActivityHost.AnswerAlert("Delete");
            WaitForImages(1);
            Assert.False(File.Exists(deleted.Filename));

            var retaken = Images().Single();
            _app.Tap("Retake");
            ActivityHost.AnswerAlert("ReTake");
            _app.WaitUntil(() => Images().Count == 1 && Images()[0].ImageId != retaken.ImageId);
            Assert.Equal(retaken.Imagery.StartDepth, Images()[0].Imagery.StartDepth);
            _app.AssertNoErrors();
        }

        [Fact]
        public void FailedCaptureLeavesNoTakerBehindSoTheNextPhotoIsSavedOnce()
        {
            // No camera flag set: the embedded camera, whose page is not shown, cannot take it.
            SetTargetAndMode(profile => { });
            _app.Tap(Shutter());
            _app.WaitUntil(() => _app.TakeToasts().Contains("Camera is not connected"));

            Task.Run(() => Profiles.UpdateActiveProfile(profile => profile.UseImageGallery = true)).Wait();
            _app.Tap(Shutter());
            WaitForImages(1);
            Thread.Sleep(1000);
            Assert.Single(Images());
            _app.AssertNoErrors();
        }

        [Fact]
        public void NeoSpectraProfileConnectsTheScannerAndSavesTheReadingAsAnEnviImage()
        {
            Environment.SetEnvironmentVariable("PRIBEVEL_NEOSPECTRA_NAME", "NS-J11");
            SetTargetAndMode(profile => profile.UseNeoSpectraScanner = true);

            _app.Tap(Shutter());
            WaitForImages(1);

            var image = Images().Single();
            Assert.Equal("image/envi", image.MimeType);
            Assert.True(File.Exists(image.Filename));
            Assert.Equal("NS-J11", Mvx.IoCProvider.Resolve<INeoSpectraScanner>().GetConnectedDeviceName());
            _app.AssertNoErrors();
        }
    }
}
