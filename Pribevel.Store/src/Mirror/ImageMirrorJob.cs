/*
 * Mirrors one remote image into local storage and registers it in the local image store. The
 * constructor checks the job data and builds a file-name provider from the collection, image type,
 * geometry, MIME type and target coordinates. RunAsync confirms the client is online and signed
 * in, then looks up a local record by the local ids and MIME type. Depending on whether that
 * record or a file on disk already exists, it re-downloads and updates the record, registers an
 * existing file, or downloads and then registers. Progress and outcome go only through
 * OnJobStatusChanged: Running, then Done or Failed with an error kind.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Pribevel.Store.Models;
using Pribevel.Store.Mapping;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.IO;
using Pribevel.Utils.Exceptions;
using Pribevel.Shared.IO.Client;
using Pribevel.Shared.IO;
using Pribevel.Imaging;

namespace Pribevel.Store.Mirror
{
    public class ImageMirrorJob : IMirrorJob
    {
        /// <summary>
        /// Invoked with Running after the online and cancellation checks, then with Done or Failed;
        /// an offline failure arrives without a prior Running.
        /// </summary>
        public event MirrorJobStatusChanged OnJobStatusChanged;
        /// <summary>
        /// A new value is generated for each instance at construction.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeManager;
        private readonly INativeSupport _nativesupport;
        private readonly IFileNameProvider _filenameProvider;
        private readonly ImageMirrorJobData _data;

        public ImageMirrorJob(IPribevelClientProvider clientProvider, IStoreProvider storeManager, INativeSupport nativeSupport, ImageMirrorJobData data)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _storeManager = storeManager ?? throw new ArgumentNullException(nameof(storeManager));
            _nativesupport = nativeSupport ?? throw new ArgumentNullException(nameof(nativeSupport));
            _data = data ?? throw new ArgumentNullException(nameof(data));

            // This must run before the file-name provider is built, because the initializer below
            // reads ImageryTarget, which this check requires to be non-null.
            _data.ThrowIfInvalid();

            // The provider's name is used twice: as the full file path checked in RunAsync and,
            // without extension, as the download target.
            _filenameProvider = new MirrorImageFileName(_data.CollectionName, _data.ImageTypeName, _data.GeometryType, _data.Image.MimeType)
            {
                StartDepth = data.ImageryTarget.StartDepth,
                EndDepth = data.ImageryTarget.EndDepth,
                X = data.ImageryTarget.X,
                Y = data.ImageryTarget.Y,
                Z = data.ImageryTarget.Z
            };
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Failures are reported through the event rather than rethrown, so RunAsync completes
            // normally whatever happens.
            try
            {
                // A false result throws into the offline catch, giving Failed with
                // MirrorError.Offline.
                if (!await _clientProvider.IsOnlineAndSignedIn(true))
                    throw new PribevelOfflineException();

                // The token is checked here and otherwise only passed on to the download.
                cancellationToken.ThrowIfCancellationRequested();

                OnJobStatusChanged?.Invoke(this, new ImageMirrorJobStatus(MirrorStatus.Running));

                // This is the expected location of an earlier mirrored file; it is consulted only
                // when the store has no matching record.
                var imageFileName = Path.Combine(_data.DirectoryProvider.Directory, _filenameProvider.FileName);
                var imageStore = _storeManager.Store;
                var localImage = await imageStore.GetImageAsync(new ImageQueryModel()
                {
                    ImageryId = _data.LocalImageryId,
                    ImageTypeIds = new[] { _data.LocalImageTypeId },
                    MimeType = _data.Image.MimeType
                });

                // The four cases: a record with an existing file needs no work; a record with a
                // blank or missing file is re-downloaded and updated; no record but a file on disk
                // is registered without downloading; neither means download, then register.
                if (localImage != null)
                {
                    // exists but file seems not to be downloaded yet
                    // lets check if there is a file already and then create/update in the store
                    // or download the file newly
                    if (string.IsNullOrWhiteSpace(localImage.Filename) || !File.Exists(localImage.Filename))
                        await UpdateExistingLocalImageAsync(localImage, cancellationToken);
                }
                else
                {
                    if (File.Exists(imageFileName))
                    {
                        await CreateNewLocalImageAsync(imageFileName);
                    }
                    else
                    {
                        await DownloadImageAsync(cancellationToken);
                        await CreateNewLocalImageAsync(imageFileName);
                    }
                }

                OnJobStatusChanged?.Invoke(this, new ImageMirrorJobStatus(MirrorStatus.Done));
            }
            catch (PribevelOfflineException)
            {
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Offline
                });
            }
            catch (OperationCanceledException)
            {
                // This also catches TaskCanceledException from awaited calls that received the
                // token.
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Cancelled
                });
            }
            catch (Exception ex)
            {
                // Any other error, including a non-OK download result, is reported together with
                // its message.
                OnJobStatusChanged?.Invoke(this, new ImageMirrorJobStatus(MirrorStatus.Failed)
                {
                    Error = MirrorError.Exception,
                    Message = ex.Message
                });
            }
        }

        /// <summary>
        /// Downloads unconditionally, then points the existing record at the new file and its
        /// thumbnail and saves it with MergeStrategies.PreferTarget.
        /// </summary>
        private async Task UpdateExistingLocalImageAsync(LocalImageModel localImage, CancellationToken cancellationToken)
        {
            string imageFileName = await DownloadImageAsync(cancellationToken);
            localImage.Filename = imageFileName;
            localImage.ThumbnailFilename = await GenerateThumbnailAsync(imageFileName);
            await _storeManager.Store.UpdateLocalImageAsync(localImage, MergeStrategies.PreferTarget);
        }

        private async Task CreateNewLocalImageAsync(string filePath)
        {
            // The thumbnail is made first because the built image object carries its path.
            var thumbnailFilename = await GenerateThumbnailAsync(filePath);
            var image = BuildImage(filePath, thumbnailFilename);
            await _storeManager.Store.CreateLocalImageAsync(new CreateImageParameters()
            {
                Image = image,
                Target = _data.ImageryTarget,
                CheckImageType = true,
                UploadStatus = UploadingStatus.Completed
            });
        }

        private async Task<string> GenerateThumbnailAsync(string srcFilePath)
        {
            // The thumbnail folder is derived from the job's image directory; the native helper
            // writes the thumbnail there and returns its path.
            var thumbDirProvider = new MirrorImageThumbnailDirectoryProvider(_data.DirectoryProvider);

            return await _nativesupport.CreateThumbnailFile(thumbDirProvider.Directory, srcFilePath);
        }

        /// <summary>
        /// Chooses the image class by MIME type; anything other than jpeg, png or tiff, including
        /// null, falls to the default and is built as JPEG. Every case passes the same "RGB" string
        /// and a null third argument.
        /// </summary>
        public IMultibandImage BuildImage(string filePath, string thumbnailPath)
        {
            // we assume that BitsPerSample is always 8 and not more or less than 8
            var bitspersample = "RGB";

            switch (_data.Image.MimeType)
            {
                case "image/jpeg":
                    return new JPEGImageFile(filePath, bitspersample, null)
                    {
                        ThumbnailFilename = thumbnailPath
                    };

                case "image/png":
                    return new PNGImageFile(filePath, bitspersample, null)
                    {
                        ThumbnailFilename = thumbnailPath
                    };

                case "image/tiff":
                    return new TIFFImageFile(filePath, bitspersample, null)
                    {
                        ThumbnailFilename = thumbnailPath
                    };

                default:
                    return new JPEGImageFile(filePath, bitspersample, null)
                    {
                        ThumbnailFilename = thumbnailPath
                    };
            }
        }

        private async Task<string> DownloadImageAsync(CancellationToken cancellationToken)
        {
            var parameters = new ImageQueryParameters
            {
                imageryId = _data.RemoteImageryId,
                imageTypeId = _data.RemoteImageTypeId
            };

            // The download target has no extension; the client's result Value is returned as the
            // file path.
            var filenameWithoutExtension = Path.Combine(_data.DirectoryProvider.Directory, _filenameProvider.FileNameWithoutExtension);

            var result = await _clientProvider.Client.DownloadImageToFile(parameters, filenameWithoutExtension, cancellationToken);
            if (result.Code != ResultCode.OK)
            {
                // A non-OK code becomes a plain Exception carrying the result message, which
                // RunAsync reports as MirrorError.Exception.
                throw new Exception(result.Message);
            }

            return result.Value;
        }
    }
}
