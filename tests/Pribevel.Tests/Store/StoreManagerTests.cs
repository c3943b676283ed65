/*
 * Checks the local store directly through TempStore, which gives each test a fresh store, folder
 * and database file. The tests cover the migrated schema, syncing categories from a user context,
 * collection creation, and creating images from JPEGs against core targets. They also cover status
 * updates, removal with its events, and the cleanup of uploaded photos. Most tests first create a
 * target with CoreTargetAsync, because CreateLocalImageAsync places each image by its target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Imaging;
using Pribevel.Store.Exceptions;
using Pribevel.Store.Models;
using Pribevel.Sync;
using SQLite;
using Xunit;

namespace Pribevel.Tests.Store
{
    public class StoreManagerTests
    {
        [Fact]
        public async Task Migrations_CreateTheSchema()
        {
            using (var temp = new TempStore())
            {
                // The feature types are seeded by the last migration.
                Assert.Equal(3, (await temp.Store.GetAllLocalFeatureTypesAsync()).Count());

                // Opens a second connection on the store's file to read the schema directly. It is
                // closed in finally even if an assert fails.
                var connection = new SQLiteConnection(temp.DbFile);
                try
                {
                    var tables = connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type='table'");
                    // Assert.Subset allows extra tables, so only the listed tables must exist.
                    Assert.Subset(new HashSet<string>(tables), new HashSet<string> { "Migrations", "LocalWorkspace", "LocalDataset", "LocalCollection", "LocalImageryType", "LocalImageType", "LocalImagery", "LocalImage", "LocalFeature", "LocalSurveyStation", "LocalFeatureType" });
                    // The highest migration version recorded in the Migrations table must be 4.
                    Assert.Equal(4, connection.ExecuteScalar<int>("SELECT MAX(Version) FROM Migrations"));
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        [Fact]
        public async Task SyncFromUserContext_AddsCategoriesAndRemovesUnusedOnes()
        {
            using (var temp = new TempStore())
            {
                // The first sync uses KeepUnusedCategories. The context from TempStore.Context has
                // a single workspace and dataset, so Single succeeds below.
                await temp.Store.SyncFromUserContextAsync(TempStore.Context(), Pribevel.Store.SetUserContextCategoryBehavior.KeepUnusedCategories);

                var workspace = (await temp.Store.GetLocalWorkspacesAsync()).Single();
                var dataset = (await temp.Store.GetLocalDatasetsAsync(workspace.Id)).Single();
                var imageryTypes = (await temp.Store.GetLocalImageryTypesAsync(dataset.Id)).ToList();
                Assert.Equal(LocalImageryTypeModel.GeometryTypes.trace, imageryTypes.Single(x => x.Name == "Core Photos").GeometryType);
                Assert.Equal(new[] { "Dry", "Wet" }, (await temp.Store.GetLocalImageTypesAsync(imageryTypes.Single(x => x.Name == "Core Photos").Id)).Select(x => x.Name).OrderBy(x => x));
                // Lookups maps a dataset id to an entry whose Text is the dataset name.
                Assert.Equal("Drilling", temp.Store.Lookups.Get(dataset.Id).Text);

                var smaller = TempStore.Context();
                // Drops the second imagery type from the context. With RemoveUnusedCategories, the
                // sync deletes it locally, leaving only Core Photos.
                smaller.Workspaces[0].Datasets[0].ImageryTypes.RemoveAt(1);
                await temp.Store.SyncFromUserContextAsync(smaller, Pribevel.Store.SetUserContextCategoryBehavior.RemoveUnusedCategories);

                Assert.Equal(new[] { "Core Photos" }, (await temp.Store.GetLocalImageryTypesAsync(dataset.Id)).Select(x => x.Name));
            }
        }

        [Fact]
        public async Task CreateCollection_RefusesASecondWithTheSameName()
        {
            using (var temp = new TempStore())
            {
                var dataset = await temp.Store.GetOrCreateLocalDatasetAsync((await temp.Store.GetOrCreateLocalWorkspaceAsync("W")).Id, "D");
                var saved = new List<LocalCollectionModel>();
                // Records every CollectionSaved event, to show that the refused second create
                // raises none.
                temp.Store.CollectionSaved += (_, c) => saved.Add(c);

                var collection = await temp.Store.CreateCollectionAsync(dataset.Id, "Hole-1", new LocalAttributes(), new LocalLabels());

                Assert.Equal("Hole-1", (await temp.Store.GetLocalCollectionByIdAsync(collection.Id)).Name);
                // A second create with the same name in the same dataset returns null rather than
                // throwing.
                Assert.Null(await temp.Store.CreateCollectionAsync(dataset.Id, "Hole-1", null, null));
                Assert.Equal(new[] { collection.Id }, saved.Select(x => x.Id));
            }
        }

        [Fact]
        public async Task CreateLocalImage_FromJpeg_RecordsImageryFileThumbnailAndPosition()
        {
            using (var temp = new TempStore())
            {
                var target = await temp.CoreTargetAsync("Hole-1", start: 10, end: 11.5);
                // The JPEG carries latitude -33.5 and longitude 151.25. The store records
                // longitude as X and latitude as Y.
                var file = temp.Jpeg("capture.jpg", latitude: -33.5, longitude: 151.25);

                var image = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(file), Target = target });

                Assert.Equal(file, image.Filename);
                Assert.True(File.Exists(image.ThumbnailFilename));
                // The thumbnail goes into a _thumbs folder inside the temp folder, under the
                // image's own file name.
                Assert.Equal(Path.Combine(temp.Folder, "_thumbs", "capture.jpg"), image.ThumbnailFilename);
                // The precision of 3 decimal places allows for rounding in the stored position.
                Assert.Equal(151.25, image.Imagery.X.Value, 3);
                Assert.Equal(-33.5, image.Imagery.Y.Value, 3);
                Assert.Equal(10, image.Imagery.StartDepth);

                var found = (await temp.Store.GetLocalImagesByTargetAsync(target)).Single();
                Assert.Equal(image.ImageId, found.ImageId);

                // The full stream's length must equal the source file's length. The using block
                // disposes the stream.
                var data = await (await temp.Store.GetMultibandImageAsync(found)).GetFullStreamAsync();
                using (data)
                {
                    Assert.Equal(new FileInfo(file).Length, data.Length);
                }
            }
        }

        [Fact]
        public async Task CreateLocalImage_MatchesImageryByDepthForTraceTypes()
        {
            using (var temp = new TempStore())
            {
                var first = await temp.CoreTargetAsync("Hole-1", start: 0, end: 1);
                var second = await temp.CoreTargetAsync("Hole-1", start: 1, end: 2);

                // Targets 0–1 and 1–2 in the same collection produce two imageries, because trace
                // types match imagery by depth.
                var a = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("a.jpg")), Target = first });
                var b = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("b.jpg")), Target = second });

                Assert.NotEqual(a.Imagery.Id, b.Imagery.Id);
                // A second image for an already used target throws StoreException and adds no row,
                // so the count stays at two.
                await Assert.ThrowsAsync<StoreException>(() => temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("c.jpg")), Target = first }));
                Assert.Equal(2, (await temp.Store.GetAllLocalImagesAsync()).Count());
            }
        }

        [Fact]
        public async Task StatusUpdates_AreStoredInTheStoreVocabulary()
        {
            using (var temp = new TempStore())
            {
                var image = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("a.jpg")), Target = await temp.CoreTargetAsync("Hole-1") });

                // Takes the sync-side UploadingStatus and UploadingError values and stores them in
                // the store's own vocabulary. For example, NoError becomes
                // ImageUploadingError.None.
                var imagery = await temp.Store.UpdateImageryStatusAsync(image.Imagery.Id, UploadingStatus.Succeeded, UploadingError.NoError);
                // Error with VerificationFailed maps to a status that reports an error and to the
                // store error of the same name.
                var updated = await temp.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Error, UploadingError.VerificationFailed);

                Assert.True(imagery.UploadStatus.IsMirroredOrUploaded());
                Assert.Equal(ImageUploadingError.None, imagery.UploadError);
                Assert.True(updated.UploadStatus.HasError());
                Assert.Equal(ImageUploadingError.VerificationFailed, (await temp.Store.GetLocalImageByIdAsync(image.ImageId)).UploadError);
            }
        }

        [Fact]
        public async Task RemoveImages_DeletesRowsAndFiles()
        {
            using (var temp = new TempStore())
            {
                var target = await temp.CoreTargetAsync("Hole-1");
                var image = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("a.jpg")), Target = target });
                var deleted = new List<Guid>();
                // ImageDeleted is raised once, with the removed image's id.
                temp.Store.ImageDeleted += (_, id) => deleted.Add(id);

                await temp.Store.RemoveLocalImageByIdAsync(image.ImageId);

                Assert.Null(await temp.Store.GetLocalImageByIdAsync(image.ImageId));
                Assert.False(File.Exists(image.Filename));
                Assert.False(File.Exists(image.ThumbnailFilename));
                Assert.Equal(new[] { image.ImageId }, deleted);

                // Images are removed by collection before the collection itself. After both calls,
                // no imagery remains.
                await temp.Store.RemoveLocalImagesByCollectionAsync(target.CollectionTargetId);
                await temp.Store.RemoveLocalCollectionByIdAsync(target.CollectionTargetId);
                Assert.Null(await temp.Store.GetLocalCollectionByIdAsync(target.CollectionTargetId));
                Assert.Empty(await temp.Store.GetAllLocalImageriesAsync());
            }
        }

        [Fact]
        public async Task Cleanup_KeepsTheNewestUploadedPhotos()
        {
            using (var temp = new TempStore())
            {
                var ids = new List<Guid>();
                // Creates three Complete images at depths 0–1, 1–2 and 2–3 in creation order, so
                // ids[2] is the newest.
                for (int i = 0; i < 3; i++)
                {
                    var image = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg($"{i}.jpg")), Target = await temp.CoreTargetAsync("Hole-1", start: i, end: i + 1) });
                    await temp.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Complete, UploadingError.None);
                    ids.Add(image.ImageId);
                }
                // A fourth image is left at its initial status, so it was never uploaded and
                // cleanup must keep it.
                var pending = await temp.Store.CreateLocalImageAsync(new CreateImageParameters { Image = new JPEGImageFile(temp.Jpeg("p.jpg")), Target = await temp.CoreTargetAsync("Hole-1", start: 5, end: 6) });
                // Starts non-null, so the later null check shows that CleanupStopped was raised
                // with a null error.
                string stopped = "not stopped";
                temp.Store.CleanupStopped += (_, error) => stopped = error;

                // With a count of one, cleanup removes images 0 and 1, keeps image 2, and leaves
                // the pending image alone.
                temp.Store.KeepUploadedPhotoCount = 1;
                await temp.Store.RunUploadedImagesCleanupAsync();

                var left = (await temp.Store.GetAllLocalImagesAsync()).Select(x => x.ImageId).OrderBy(x => x);
                Assert.Equal(new[] { ids[2], pending.ImageId }.OrderBy(x => x), left);
                // Cleanup deletes the image file as well as its row.
                Assert.False(File.Exists(Path.Combine(temp.Folder, "0.jpg")));
                Assert.Null(stopped);
            }
        }
    }
}
