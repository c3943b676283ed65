using Pribevel.Shared.IO;
using Pribevel.Store.DB;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Telemetry;
using Pribevel.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    /// <summary>
    /// One user's store: the SQLite database at dbFilePath plus the image files it points at. With
    /// relativePathing, file names under storagePath are stored relative to it and handed out as
    /// full paths. The members are split by area over the StoreManager.*.cs files.
    /// </summary>
    internal partial class StoreManager : IStoreManager
    {
        private readonly SQLiteStoreDatabase _database;
        private readonly string _storagePath;
        private readonly bool _relativePathing;

        public StoreManager(string dbFilePath, string storagePath, Guid userId, INativeSupport nativeSupport, bool relativePathing)
        {
            _database = new SQLiteStoreDatabase(dbFilePath);
            _storagePath = storagePath;
            _relativePathing = relativePathing;

            ActiveUserId = userId;
            NativeSupport = nativeSupport;
            ImageTargetLookup = new StoreImageTargetNameLookup(this);
        }

        public Guid ActiveUserId { get; }

        public bool FilterByActiveUser { get; set; }

        /// <summary>
        /// Until a profile sets it, every uploaded photo is kept.
        /// </summary>
        public int KeepUploadedPhotoCount { get; set; } = int.MaxValue;

        public bool IsCleanupInProgress { get; private set; }

        public event EventHandler<LocalCollectionModel> CollectionSaved;
        public event EventHandler<LocalImageryModel> ImagerySaved;
        public event EventHandler<LocalImageModel> ImageSaved;
        public event EventHandler<Guid> ImageDeleted;
        public event EventHandler<Guid[]> ImagesDeleted;
        public event EventHandler CleanupStarted;
        public event EventHandler<string> CleanupStopped;

        public IImageTargetNameLookup ImageTargetLookup { get; }

        public INativeSupport NativeSupport { get; }

        public NamedLookup Lookups { get; } = new NamedLookup();

        /// <summary>
        /// Brings the local category tree in line with the context, then reloads the name lookups.
        /// </summary>
        public async Task<UserContext> SyncFromUserContextAsync(UserContext context, SetUserContextCategoryBehavior behaviour)
        {
            await new ContextSyncing(_database, ActiveUserId, FilterByActiveUser).SyncFromContextAsync(context, behaviour);
            await this.GetAllLookups(Lookups);
            return context;
        }

        /// <summary>
        /// Deletes the uploaded photos beyond the newest KeepUploadedPhotoCount, rows and files. A
        /// second call while one runs does nothing. CleanupStopped carries the error message of a
        /// failed run, or null.
        /// </summary>
        public async Task RunUploadedImagesCleanupAsync()
        {
            if (IsCleanupInProgress)
            {
                return;
            }

            IsCleanupInProgress = true;
            CleanupStarted?.Invoke(this, EventArgs.Empty);

            string error = null;
            try
            {
                var expired = (await GetAllLocalImagesAsync())
                    .Where(x => x.UploadStatus.IsCompleted())
                    .OrderByDescending(x => x.CaptureTimestampUtc)
                    .Skip(Math.Max(KeepUploadedPhotoCount, 0))
                    .Select(x => x.ImageId)
                    .ToList();

                if (expired.Any())
                {
                    await RemoveLocalImagesByIdsAsync(expired);
                }
            }
            catch (Exception ex)
            {
                TelemetryLogger.Instance?.LogException(ex);
                error = ex.Message;
            }
            finally
            {
                IsCleanupInProgress = false;
                CleanupStopped?.Invoke(this, error);
            }
        }

        public Task<int> ClearLocalImageStartedUploadStatesAsync()
        {
            return _database.ClearImageStartedSyncStatesAsync(ActiveUserId, FilterByActiveUser);
        }

        #region File paths

        /// <summary>
        /// The form a file name is stored in: relative to the storage path when relative pathing is
        /// on and the file lies under it, else as given.
        /// </summary>
        private string ToStoredPath(string path)
        {
            if (!_relativePathing || string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(_storagePath))
            {
                return path;
            }

            var storagePath = Path.GetFullPath(_storagePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(storagePath, StringComparison.Ordinal)
                ? fullPath.Substring(storagePath.Length)
                : path;
        }

        /// <summary>
        /// The full path of a stored file name.
        /// </summary>
        private string ToFullPath(string path)
        {
            if (!_relativePathing || string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(_storagePath) || Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.Combine(_storagePath, path);
        }

        private LocalImageModel WithFullPaths(LocalImageModel image)
        {
            if (image != null)
            {
                image.Filename = ToFullPath(image.Filename);
                image.ThumbnailFilename = ToFullPath(image.ThumbnailFilename);
            }

            return image;
        }

        private void DeleteImageFiles(LocalImageModel image)
        {
            foreach (var file in new[] { image.Filename, image.ThumbnailFilename }.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                try
                {
                    NativeSupport?.DeleteFile(file);
                }
                catch (Exception ex)
                {
                    TelemetryLogger.Instance?.LogException(ex);
                }
            }
        }

        #endregion

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// Closes this store's pooled connection, so the file is released for the next store.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _database.CloseAsync().GetAwaiter().GetResult();
            }
        }

        #endregion
    }
}
