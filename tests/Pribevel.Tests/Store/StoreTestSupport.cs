/*
 * Test doubles and helpers for store tests: TempStore opens a real StoreProvider over a new
 * temporary folder, using fixed platform, configuration and event fakes, and deletes that folder
 * again on Dispose. A test typically builds a TempStore and calls CoreTargetAsync, which syncs the
 * fixed Context into the store and returns a target for a named collection. It then writes images
 * with Jpeg, whose EXIF GPS values come from TestJpeg.Dms. Every Jpeg call starts from the bytes
 * of TestJpeg.Gray8x8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExifLibrary;
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Store;
using Pribevel.Telemetry;
using Pribevel.Utils;

namespace Pribevel.Tests.Store
{
    /// <summary>
    /// The platform as the tests need it: online, files deleted for real, and a thumbnail that is a
    /// copy of the image in the folder the store names.
    /// </summary>
    internal class TestNativeSupport : INativeSupport
    {
        /// <summary>
        /// The online members return true and the timers finish at once, whatever ForceOffline
        /// holds; ForceOffline and its toggle only store the flag.
        /// </summary>
        public bool IsOnline => true;
        public bool IsOnlineWithWifi => true;
        public bool ForceOffline { get; set; }
        public void ToggleForceOffline() => ForceOffline = !ForceOffline;
        public long EmptyTombstone() => 0;
        public Task<bool> IsOnlineAsync() => Task.FromResult(true);
        public Task StartOnlineTimerAsync() => Task.CompletedTask;
        public Task StopOnlineTimerAsync() => Task.CompletedTask;

        /// <summary>
        /// A missing file is skipped rather than raising, so deleting the same path twice does
        /// nothing the second time.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// The thumbnail is a full-size copy named after the source file name only. Sources with
        /// the same file name in different folders therefore share one thumbnail path, and the
        /// overwrite flag lets the later copy replace the earlier one instead of throwing.
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename)
        {
            Directory.CreateDirectory(thumbNailDirectory);
            var thumbnail = Path.Combine(thumbNailDirectory, Path.GetFileName(filename));
            File.Copy(filename, thumbnail, true);
            return Task.FromResult(thumbnail);
        }
    }

    /// <summary>
    /// Plain settable values, except the members fixed to 0 or false; TempStore sets only
    /// DataFolder, so the rest keep their defaults of null strings and zero counts.
    /// </summary>
    internal class TestAppConfiguration : IAppConfiguration
    {
        public string ApiHost { get; set; }
        public int SyncFrequencyInMinutes => 0;
        public int MaxCleanupAttempts { get; set; }
        public int DefaultMaxNumberOfImagesToKeep { get; set; }
        public int DefaultNumberOfImagesIncrementSize { get; set; }
        public string DataFolder { get; set; }
        public string UserDataFolder { get; set; }
        public bool UseRelativeFilePaths => false;
        public string RollingBackupsFolder { get; set; }
        public int BackupNumber { get; set; }
        public bool UseImageUploadProgressEvents => false;
    }

    /// <summary>
    /// Every published value is recorded in Published in order; Subscribe does nothing, so no
    /// handler ever runs. Publish locks the list, so a test reading it while publishing may still
    /// go on should lock it too.
    /// </summary>
    internal class TestEventService : IEventService
    {
        public List<object> Published { get; } = new List<object>();
        public void Publish<T>(T data) { lock (Published) Published.Add(data); }
        public Task PublishAsync<T>(T data) { Publish(data); return Task.CompletedTask; }
        public void Subscribe<T>(object subscriber, Action<T> handler) { }
        public void Unsubscribe(object subscriber) { }
        public void Unsubscribe<T>(object subscriber, Action<T> handler) { }
    }

    /// <summary>
    /// A store for one user over a new temporary folder, opened as the app opens it.
    /// </summary>
    internal sealed class TempStore : IDisposable
    {
        /// <summary>
        /// A fixed id, so every TempStore opens the store for the same user.
        /// </summary>
        public static readonly Guid UserId = new Guid("42f010a6-3730-48f5-a6d9-35c8f276ebf0");

        public TempStore()
        {
            // TelemetryLogger.Instance is static, so this replaces the logger for everything in
            // the test process, not only this store.
            TelemetryLogger.Instance = new DoNothingTelemetry();
            // The "N" format gives 32 hex digits without dashes, so each instance gets its own
            // folder and no two stores share files.
            Folder = Path.Combine(Path.GetTempPath(), "pribevel-store-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Provider = new StoreProvider(new TestNativeSupport(), new TestAppConfiguration { DataFolder = Folder });
            Provider.LoadStoreForUser(UserId, Folder);
            Store.FilterByActiveUser = true;
        }

        public string Folder { get; }

        public StoreProvider Provider { get; }

        public IStoreManager Store => Provider.Store;

        public string DbFile => Path.Combine(Folder, "PribevelStorage-default-v2.db3");

        /// <summary>
        /// A context like the stand-in cloud's seed: one workspace, one dataset, a trace imagery
        /// type with two image types and a point imagery type.
        /// </summary>
        public static UserContext Context() => new UserContext
        {
            Workspaces = new List<Workspace>
            {
                new Workspace
                {
                    Name = "Exploration",
                    Datasets = new List<Dataset>
                    {
                        new Dataset
                        {
                            Name = "Drilling",
                            ImageryTypes = new List<ImageryType>
                            {
                                new ImageryType
                                {
                                    Name = "Core Photos",
                                    GeometryType = ImageryType.GeometryTypes.trace,
                                    ContentType = ImageryType.ContentTypes.coretray,
                                    ImageTypes = new List<ImageType> { new ImageType { Name = "Dry" }, new ImageType { Name = "Wet" } },
                                    AttributeDefinitions = new List<AttributeDefinition>()
                                },
                                new ImageryType
                                {
                                    Name = "Field Photos",
                                    GeometryType = ImageryType.GeometryTypes.point,
                                    ContentType = ImageryType.ContentTypes.image,
                                    ImageTypes = new List<ImageType> { new ImageType { Name = "Outcrop" } },
                                    AttributeDefinitions = new List<AttributeDefinition>()
                                }
                            }
                        }
                    }
                }
            }
        };

        /// <summary>
        /// Syncs the context and returns the ids of a target in a new collection of "Core Photos".
        /// </summary>
        public async Task<ImageryTarget> CoreTargetAsync(string collectionName, string imageType = "Dry", double start = 0, double end = 1)
        {
            // Each call syncs Context again before reading. The Single calls throw if the store
            // holds zero matches or more than one, and the dataset lookup has no filter, so the
            // workspace must hold exactly one dataset.
            await Store.SyncFromUserContextAsync(Context(), SetUserContextCategoryBehavior.KeepUnusedCategories);
            var workspace = (await Store.GetLocalWorkspacesAsync()).Single(x => x.Name == "Exploration");
            var dataset = (await Store.GetLocalDatasetsAsync(workspace.Id)).Single();
            var imageryType = (await Store.GetLocalImageryTypesAsync(dataset.Id)).Single(x => x.Name == "Core Photos");
            var type = (await Store.GetLocalImageTypesAsync(imageryType.Id)).Single(x => x.Name == imageType);
            // Get-or-create by name: a second call with the same collectionName returns the
            // existing collection's id rather than a new one.
            var collection = await Store.GetOrCreateLocalCollectionAsync(dataset.Id, collectionName);
            // Only the ids come from the store; the depths are the arguments, 0 and 1 by default.
            return new ImageryTarget
            {
                WorkspaceTargetId = workspace.Id,
                DatasetTargetId = dataset.Id,
                CollectionTargetId = collection.Id,
                ImageryTypeTargetId = imageryType.Id,
                ImageTypeTargetId = type.Id,
                StartDepth = start,
                EndDepth = end
            };
        }

        /// <summary>
        /// Writes a JPEG into the folder, with a GPS position when one is given.
        /// </summary>
        public string Jpeg(string name, double? latitude = null, double? longitude = null)
        {
            // The file is written into the store's own folder, so Dispose removes it along with
            // everything else.
            var path = Path.Combine(Folder, name);
            var image = ImageFile.FromBuffer(TestJpeg.Gray8x8());
            // Both coordinates must be given; with only one, no GPS tags are written.
            if (latitude.HasValue && longitude.HasValue)
            {
                // Dms drops the sign, so the hemisphere is kept only in the reference letter:
                // -33.5 gives "S" and 33.5 gives "N". Zero counts as north or east.
                image.Properties.Set(ExifTag.GPSLatitudeRef, latitude < 0 ? "S" : "N");
                image.Properties.Set(ExifTag.GPSLatitude, TestJpeg.Dms(latitude.Value));
                image.Properties.Set(ExifTag.GPSLongitudeRef, longitude < 0 ? "W" : "E");
                image.Properties.Set(ExifTag.GPSLongitude, TestJpeg.Dms(longitude.Value));
            }
            image.Save(path);
            return path;
        }

        public void Dispose()
        {
            // The null check lets Dispose run when Provider.Store is null; the store is disposed
            // before its folder is deleted.
            Provider.Store?.Dispose();
            try
            {
                // Recursive delete of the folder, including the database and images. An
                // IOException, such as one from a file still held open, is swallowed and leaves
                // the folder behind; other exceptions still propagate.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    internal static class TestJpeg
    {
        /// <summary>
        /// Splits a decimal angle into degrees, minutes and seconds with the sign removed. For
        /// example, 12.345 gives degrees 12, then minutes floor(0.345 × 60 = 20.7) = 20, then
        /// seconds (0.345 − 20/60) × 3600 = 42.0, for a result of {12, 20, 42}. -33.5 gives {33,
        /// 30, 0}. Only the seconds are rounded, to 4 places.
        /// </summary>
        public static double[] Dms(double value)
        {
            value = Math.Abs(value);
            var degrees = Math.Floor(value);
            var minutes = Math.Floor((value - degrees) * 60);
            var seconds = (value - degrees - minutes / 60) * 3600;
            return new[] { degrees, minutes, Math.Round(seconds, 4) };
        }

        /// <summary>
        /// A baseline JPEG of one 8x8 mid-grey block: one quantisation table, one-symbol Huffman
        /// tables (DC difference 0, end of block) and a scan of those two codes.
        /// </summary>
        public static byte[] Gray8x8()
        {
            // Appended piece by piece in file order from fixed bytes, so every call returns a new
            // array with the same content; Jpeg parses it with ImageFile.FromBuffer and then adds
            // its tags.
            var bytes = new List<byte> { 0xFF, 0xD8 };
            bytes.AddRange(new byte[] { 0xFF, 0xDB, 0x00, 0x43, 0x00 });
            bytes.AddRange(Enumerable.Repeat((byte)1, 64));
            bytes.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00 });
            bytes.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x00, 0x01 });
            bytes.AddRange(new byte[15]);
            bytes.Add(0x00);
            bytes.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x10, 0x01 });
            bytes.AddRange(new byte[15]);
            bytes.Add(0x00);
            bytes.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00 });
            bytes.AddRange(new byte[] { 0x3F, 0xFF, 0xD9 });
            return bytes.ToArray();
        }
    }
}
