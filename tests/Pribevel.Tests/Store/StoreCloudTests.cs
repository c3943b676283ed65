/*
 * Runs the store's mirror and validation managers against the cloud fixture. SignInAsync signs a
 * client in with the fixture's account and builds the user context and cache providers on that
 * client, which are the services both managers take. Each test works in its own TempStore and uses
 * a collection name containing a new Guid, so runs against the shared cloud do not collide. The
 * mirror test first puts a collection and an image in the cloud, then reads them back from the
 * local store. The validation test builds local images and reads back the status that validation
 * wrote on each imagery.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Imaging;
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Client;
using Pribevel.Store;
using Pribevel.Store.Mirror;
using Pribevel.Store.Models;
using Pribevel.Store.Uploading;
using Pribevel.Store.Validation;
using Pribevel.Sync;
using Pribevel.Tests.Cloud;
using Pribevel.Utils;
using Pribevel.Utils.Services;
using Xunit;

namespace Pribevel.Tests.Store
{
    /// <summary>
    /// Shares the "cloud" collection with the profile download tests, so xUnit runs none of these
    /// tests in parallel with each other.
    /// </summary>
    [Collection("cloud")]
    public class StoreCloudTests
    {
        private readonly CloudFixture _cloud;

        public StoreCloudTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// The services the app registers around the store, signed in to the stand-in cloud.
        /// </summary>
        private class Services
        {
            public PribevelClientProvider Client;
            public UserContextProvider UserContext;
            public CacheProvider Cache;
        }

        private async Task<Services> SignInAsync()
        {
            var client = new PribevelClientProvider(new TestNativeSupport());
            Assert.True(await client.SignIn(new Credentials { UserName = CloudFixture.UserName, Password = CloudFixture.Password, HostName = _cloud.BaseUrl, Product = "tests", Version = "1" }));
            // The user context is kept in a memory store, so nothing from it persists between
            // tests.
            var userContext = new UserContextProvider(client, new MemoryUserContextStore());
            return new Services { Client = client, UserContext = userContext, Cache = new CacheProvider(client) };
        }

        [Fact]
        public async Task MirrorManager_MirrorsCollectionsImageryImagesAndSurveyStations()
        {
            using (var temp = new TempStore())
            {
                var services = await SignInAsync();
                var name = "Mirror-" + Guid.NewGuid().ToString("N");
                var cloud = services.Client.Client;
                // Creates the collection in the cloud before the upload, since the upload names
                // it.
                await cloud.AddCollection(new CollectionUpdateParameters { workspaceName = "Exploration", datasetName = "Drilling", name = name }, CancellationToken.None);
                var source = temp.Jpeg("source.jpg");
                using (var data = File.OpenRead(source))
                {
                    // Uploads one JPEG to Core Photos/Wet at depths 7 to 8. The mirror is later
                    // expected to bring back exactly this image with the same file length.
                    var result = await cloud.UploadImage(new ImageUpdateParameters
                    {
                        workspaceName = "Exploration", datasetName = "Drilling", collectionName = name, imageryTypeName = "Core Photos",
                        imageTypeName = "Wet", startDepth = 7, endDepth = 8, imageFileName = "source.jpg", mimeType = "image/jpeg", dataStream = data
                    }, CancellationToken.None);
                    Assert.Equal(ResultCode.Success, result.Code);
                }

                // ExportPath is set inside the temp folder, so files the mirror writes stay within
                // the test's folder.
                var mirror = new StoreMirrorManager(temp.Provider, new MirrorManager(), new TestNativeSupport(), new TestEventService(), services.Client, services.Cache, services.UserContext)
                {
                    ExportPath = Path.Combine(temp.Folder, "export")
                };
                // Turns on user context, collections, survey stations and images, limited to the
                // workspace, dataset and collection just created.
                await mirror.MirrorAsync(new MirrorContext
                {
                    MirrorUserContext = true, MirrorCollections = true, MirrorSurveyStations = true, MirrorImages = true,
                    WorkspaceName = "Exploration", DatasetName = "Drilling", CollectionName = name
                });

                var workspace = (await temp.Store.GetLocalWorkspacesAsync()).Single(x => x.Name == "Exploration");
                var dataset = (await temp.Store.GetLocalDatasetsAsync(workspace.Id)).Single();
                var collection = await temp.Store.GetLocalCollectionByNameAsync(dataset.Id, name);
                Assert.NotNull(collection);
                var images = (await temp.Store.GetAllImagesAsync(new ImageQueryModel { CollectionId = collection.Id })).ToList();
                // Assert.Single returns the one image, which also shows the mirror added no
                // duplicate of the uploaded file.
                var image = Assert.Single(images);
                Assert.Equal(7, image.Imagery.StartDepth);
                Assert.Equal(ImageUploadingStatus.Mirrored, image.Imagery.UploadStatus);
                Assert.Equal(new FileInfo(source).Length, new FileInfo(image.Filename).Length);
                Assert.Equal(new[] { "SS-01", "SS-02" }, (await temp.Store.GetLocalSurveyStationsAsync(workspace.Id)).Select(x => x.Name).OrderBy(x => x));
            }
        }

        [Fact]
        public async Task Validation_ReportsOverlappingImageryAndMissingRequiredImages()
        {
            using (var temp = new TempStore())
            {
                var services = await SignInAsync();
                var name = "Valid-" + Guid.NewGuid().ToString("N");
                // Each call writes a new JPEG with a unique name and creates a core target in the
                // named collection for the given type and depths. It then stores the image with
                // status Created.
                async Task<LocalImageModel> Create(double start, double end, string imageType) =>
                    await temp.Store.CreateLocalImageAsync(new CreateImageParameters
                    {
                        Image = new JPEGImageFile(temp.Jpeg(Guid.NewGuid().ToString("N") + ".jpg")),
                        Target = await temp.CoreTargetAsync(name, imageType, start, end),
                        UploadStatus = UploadingStatus.Created
                    });

                // Dry 0–2 and Dry 1–3 overlap between depths 1 and 2, and so do the two Wet
                // images. Dry 5–6 has no Wet at those depths, so it lacks a required type.
                var first = await Create(0, 2, "Dry");
                await Create(0, 2, "Wet");
                var overlapping = await Create(1, 3, "Dry");
                await Create(1, 3, "Wet");
                var missingWet = await Create(5, 6, "Dry");

                var manager = new ValidationManager(temp.Provider, services.Client, services.Cache, services.UserContext);
                // RequiredImageTypes lists Dry and Wet, so every depth range needs an image of
                // each.
                var valid = await manager.ValidateAsync(new ValidationManagerOptions
                {
                    AllowCollectionUpload = true,
                    AllowUploadWithoutBoundary = true,
                    AllowUploadWithoutCoreRows = true,
                    RequiredImageTypes = new[] { "Dry", "Wet" }
                }, CancellationToken.None);

                // ValidateAsync returns false and writes its findings to the imagery rows, which
                // are read back below.
                Assert.False(valid);
                var firstImagery = await temp.Store.GetLocalImageryByIdAsync(first.Imagery.Id);
                var overlappingImagery = await temp.Store.GetLocalImageryByIdAsync(overlapping.Imagery.Id);
                var missingImagery = await temp.Store.GetLocalImageryByIdAsync(missingWet.Imagery.Id);
                Assert.Equal(ImageUploadingStatus.Invalid, overlappingImagery.UploadStatus);
                // Both imageries of the overlapping pair are marked Invalid, not only the later
                // one.
                Assert.Equal(ImageUploadingStatus.Invalid, firstImagery.UploadStatus);
                Assert.Equal(ImageUploadingStatus.Invalid, missingImagery.UploadStatus);
                // Only the imagery missing a Wet image is checked for a specific error,
                // MissingRequiredImages.
                Assert.Equal(ImageUploadingError.MissingRequiredImages, missingImagery.UploadError);
            }
        }
    }
}
