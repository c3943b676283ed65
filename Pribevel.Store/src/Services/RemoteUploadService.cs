/*
 * Builds an export package of local images for chosen collections and can mark them as remotely
 * uploading, or puts images marked Remote back to Pending. Both operations are posted to one
 * ActionBlock with default options, so they run one at a time in the order they were posted. Each
 * caller gets a Task<bool>: true on completion, false when its token cancels, or faulted on any
 * other exception. Packaging copies each image into an "Images" area of a RemoteUploadTarget,
 * buffers one CSV row per image, and writes images.csv last. Estimates bypass the queue and only
 * read file sizes from disk.
 */
using Pribevel.Shared.IO.Client;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.IO;
using Pribevel.Utils.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Pribevel.Store.Services
{
    public class RemoteUploadService : IRemoteUploadService, IDisposable
    {
        private readonly IStoreProvider _storeProvider;
        private readonly ICsvWriterService _csvWriterService;
        /// <summary>
        /// camelCase naming applies to both the feature JSON and the attribute JSON embedded in CSV
        /// cells.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Serial job queue shared by CreateUploadPackage and CancelRemoteUploads; Enqueue is the
        /// only place that posts to it.
        /// </summary>
        private readonly ActionBlock<Func<Task>> _worker;
        private bool _disposedValue;

        public RemoteUploadService(IStoreProvider storeProvider,
                                   ICsvWriterService csvWriterService)
        {
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
            _csvWriterService = csvWriterService ?? throw new ArgumentNullException(nameof(csvWriterService));
            _jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };

            // The lambda returns the job's Task, so the block awaits each job before it takes the
            // next; with the default parallelism of one, jobs never overlap.
            _worker = new ActionBlock<Func<Task>>(func => func());
        }

        /// <summary>
        /// Uses the same image selection as CreateUploadPackage, but counts only images whose file
        /// exists on disk, so the numbers are those of files that can actually be copied.
        /// </summary>
        public async Task<RemoteUploadEstimate> GenerateEstimate(RemoteUploadOptions options)
        {
            var estimate = new RemoteUploadEstimate();
            var images = await GetImagesToExport(options);

            foreach (var collectionId in options.Collections)
            {
                // Deferred query: Count and Sum each enumerate it again, re-running the
                // File.Exists checks.
                var filesInfo = images
                                .Where(i => i.Imagery.CollectionId == collectionId
                                            && File.Exists(i.Filename))
                                .Select(i => new FileInfo(i.Filename));

                estimate.CollectionEstimates.Add(new RemoteUploadEstimate.CollectionEstimate
                {
                    CollectionId = collectionId,
                    CollectionName = _storeProvider.Store.Lookups.Get(collectionId).Text,
                    ImagesCount = filesInfo.Count(),
                    ImagesSizeBytes = filesInfo.Sum(i => i.Length)
                });
            }

            return estimate;
        }

        public Task<bool> CreateUploadPackage(RemoteUploadOptions options, CancellationToken cancellationToken)
        {
            return Enqueue(async () =>
            {
                try
                {
                    // Declared first, so it is disposed last, after the CSV writer and stream,
                    // which closes the archive only once images.csv is complete.
                    using var target = new RemoteUploadTarget(options);
                    target.Create();

                    cancellationToken.ThrowIfCancellationRequested();
                    var images = await GetImagesToExport(options);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Caches feature JSON per imagery id. For example, five images of one imagery
                    // fetch and serialize its features once and reuse the string for the other
                    // four rows.
                    var featuresById = new Dictionary<Guid, string>();
                    var csvRows = new List<string[]>();
                    // The header must be the first buffered row so it comes first in images.csv.
                    WriteHeader(csvRows);

                    foreach (var image in images)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var imageryId = image.Imagery.Id;

                        if (!featuresById.TryGetValue(imageryId, out var featureJson))
                        {
                            featureJson = (await GetFeatureDefinitions(imageryId)).TrySerialize(_jsonSettings);

                            featuresById.Add(imageryId, featureJson);
                        }

                        var fileNameProvider = new ImageIdFileNameProvider(image.ImageId, image.MimeType);
                        // The copied file is named from the image id and MIME type, and
                        // WriteImageRecord builds its filepath cell from the same provider, so the
                        // row points at the copied file.
                        target.CopyFile(image.Filename, fileNameProvider.FileName, "Images");
                        WriteImageRecord(csvRows, image, fileNameProvider, featureJson);

                        // Statuses change while images are being copied, so a cancellation midway
                        // leaves the images already processed marked Remote. The imagery update
                        // repeats for every image of that imagery.
                        if (options.SetRemoteUploadingStatus)
                        {
                            await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Remote, UploadingError.None);
                            await _storeProvider.Store.UpdateImageryStatusAsync(image.Imagery.Id, UploadingStatus.Remote, UploadingError.None);
                        }
                    }

                    // The CSV is opened only after every copy, which matters for a zip target,
                    // where a new entry cannot be added while an entry stream is still open.
                    using var csvFileStream = target.GetFileStream("images.csv");
                    using var csvWriter = _csvWriterService.Create();
                    csvWriter.Initialize(csvFileStream);

                    WriteCSVRows(csvRows, csvWriter);

                    return true;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported as false rather than as a cancelled task; other
                    // exceptions reach the caller through Enqueue.
                    return false;
                }
            });
        }

        /// <summary>
        /// For each imagery holding Remote images in the given collections, resets those images to
        /// Pending, then the imagery itself, both with no error.
        /// </summary>
        public Task<bool> CancelRemoteUploads(IEnumerable<Guid> collections, CancellationToken cancellationToken)
        {
            return Enqueue(async () =>
            {
                try
                {
                    var remoteUploadImagesForCols = await GetRemoteUploadImageForCollections(collections);

                    foreach (var collectionImages in remoteUploadImagesForCols)
                    {
                        foreach (var image in collectionImages.Value)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            await _storeProvider
                                    .Store
                                    .UpdateImageStatusAsync(id: image.ImageId,
                                                            status: UploadingStatus.Pending,
                                                            error: UploadingError.None);
                        }

                        // Runs after all images of this imagery are reset, so a cancellation
                        // during its images leaves the imagery status unchanged.
                        await _storeProvider
                                .Store
                                .UpdateImageryStatusAsync(id: collectionImages.Key,
                                                          status: UploadingStatus.Pending,
                                                          error: UploadingError.None);
                    }

                    return true;
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Each job's exception is caught and moved into the returned task, so no job throws inside
        /// the block; an unhandled exception would fault the ActionBlock and stop all later jobs.
        /// </summary>
        private Task<bool> Enqueue(Func<Task<bool>> func)
        {
            var tcs = new TaskCompletionSource<bool>();
            _worker.Post(async () =>
            {
                try
                {
                    var result = await func();
                    tcs.SetResult(result);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }

        private async Task<ImageryUpdateParameters.FeatureDefinition[]> GetFeatureDefinitions(Guid imageryId)
        {
            var localFeatures = await _storeProvider.Store.GetLocalFeaturesByImageryAsync(imageryId);
            var allLocalFeatureTypes = await _storeProvider.Store.GetAllLocalFeatureTypesAsync();

            // Maps the imagery's local features to definitions, resolving their types against
            // every local feature type and the store lookups.
            return localFeatures.ToFeatureDefinitions(allLocalFeatureTypes, _storeProvider.Store.Lookups);
        }

        /// <summary>
        /// Fourteen columns whose order must match the cells in WriteImageRecord.
        /// </summary>
        private void WriteHeader(List<string[]> csvRows)
        {
            csvRows.Add(new string[]
            {
                "workspace",
                "dataset",
                "collection",
                "imagerytype",
                "imagetype",
                "name",
                "x",
                "y",
                "z",
                "startdepth",
                "enddepth",
                "filepath",
                "attributes",
                "features",
            });
        }

        private void WriteImageRecord(List<string[]> csvRows,
                                      LocalImageModel image,
                                      IFileNameProvider fileNameProvider,
                                      string featureJson)
        {
            // Ids are turned into display names through lookups; a missing lookup or a null
            // coordinate yields a null cell.
            var target = BuildNamedImageryTarget(image.BuildImageryTarget());
           
            csvRows.Add(new[]
            {
                target.WorkspaceTargetName,
                target.DatasetTargetName,
                target.CollectionTargetName,
                target.ImageryTypeTargetName,
                target.ImageTypeTargetName,
                target.ImageryName,
                target.X?.ToString(),
                target.Y?.ToString(),
                target.Z?.ToString(),
                target.StartDepth?.ToString(),
                target.EndDepth?.ToString(),
                Path.Combine(".", "Images", fileNameProvider.FileName),
                image.Imagery.AttributeValues.ToAttributeDefinitions().TrySerialize(_jsonSettings),
                featureJson,
            });
        }

        private void WriteCSVRows(List<string[]> csvRows, ICsvWriter writer)
        {
            foreach (var row in csvRows)
            {
                writer.WriteRow(row);
            }
        }

        private INamedImageryTarget BuildNamedImageryTarget(ImageryTarget target)
        {
            return new NamedImageryTarget
            {
                WorkspaceTargetName = _storeProvider.Store.Lookups.Get(target.WorkspaceTargetId)?.Text,
                DatasetTargetName = _storeProvider.Store.Lookups.Get(target.DatasetTargetId)?.Text,
                ImageryTypeTargetName = _storeProvider.Store.Lookups.Get(target.ImageryTypeTargetId)?.Text,
                ImageTypeTargetName = _storeProvider.Store.Lookups.Get(target.ImageTypeTargetId)?.Text,
                CollectionTargetName = _storeProvider.Store.Lookups.Get(target.CollectionTargetId)?.Text,
                X = target?.X,
                Y = target?.Y,
                Z = target?.Z,
                StartDepth = target?.StartDepth,
                EndDepth = target?.EndDepth,
                ImageryName = target?.ImageryName
            };
        }

        /// <summary>
        /// Queries images per collection id; a collection listed twice contributes its images
        /// twice. Mirrored or uploaded images are dropped unless IncludeMirroredAndUploadedImages
        /// is set.
        /// </summary>
        private async Task<IEnumerable<LocalImageModel>> GetImagesToExport(RemoteUploadOptions options)
        {
            var images = new List<LocalImageModel>();
            foreach (var collectionId in options.Collections)
            {
                var localImages = await _storeProvider.Store.GetLocalImagesByTargetAsync(new ImageryTarget
                {
                    CollectionTargetId = collectionId
                });

                if (options.IncludeMirroredAndUploadedImages)
                {
                    images.AddRange(localImages);
                }
                else
                {
                    images.AddRange(localImages.Where(x => !x.UploadStatus.IsMirroredOrUploaded()));
                }
            }

            return images;
        }

        private async Task<Dictionary<Guid, List<LocalImageModel>>> GetRemoteUploadImageForCollections(IEnumerable<Guid> collections)
        {
            var images = new List<LocalImageModel>();
            foreach (var collectionId in collections)
            {
                var localImages = await _storeProvider.Store.GetLocalImagesByTargetAsync(new ImageryTarget
                {
                    CollectionTargetId = collectionId
                });

                var remoteUploadImages = localImages.Where(x => x.UploadStatus.IsRemote());

                foreach (var image in remoteUploadImages)
                {
                    images.Add(image);
                }
            }

            // Grouping by imagery id lets CancelRemoteUploads reset each imagery once, after its
            // images.
            return images.ToGroupedDictionary(x => x.Imagery.Id);
        }

        /// <summary>
        /// Complete stops the queue from accepting new jobs, while jobs already posted still run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _worker.Complete();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
