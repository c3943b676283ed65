/*
 * Uploads one locally stored image to the remote imagery service and records how far it got.
 * RunAsync loads the local image record, runs a chain of guards (cancellation, connectivity,
 * existence, stored status, authorisation), then sends the image file, checks the server copy
 * against a local MD5 hash, and attaches metadata attributes in a fixed order. Every outcome
 * passes through ChangeJobStatus, which updates the public Status, writes the local store only
 * when the mapped status or error changes, and raises OnJobStatusChanged. _image and
 * _imageryTarget are filled in during RunAsync and read later by the status and telemetry helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Pribevel.Imaging;
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Client;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Services;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;

namespace Pribevel.Store.Uploading
{
    public class ImageUploadJob : IUploadJob, IAsyncJob
    {
        /// <summary>
        /// Raised on every ChangeJobStatus call, including each upload progress callback when
        /// progress events are enabled, so handlers can fire many times per run.
        /// </summary>
        public event UploadJobStatusChanged OnJobStatusChanged;

        /// <summary>
        /// A fresh identifier per job instance, separate from ReferenceId, so two jobs for the same
        /// image still have distinct Ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Id of the local image to upload; RunAsync looks the record up by this value.
        /// </summary>
        public Guid ReferenceId { get; }

        public UploadingStatus Status { get; private set; }
        
        private readonly IPribevelClientProvider _clientProvider;

        private readonly IStoreProvider _storeProvider;

        private readonly IImageMetadataService _metadataExtractor;

        private readonly IBase64Service _base64Service;

        private readonly IAuthorisationService _authorisationService;

        private readonly IAppConfiguration _appConfiguration;

        /// <summary>
        /// Set at the start of RunAsync; ChangeJobStatus mutates its UploadStatus and UploadError
        /// after a successful store write, using them as a cache to skip redundant writes.
        /// </summary>
        private LocalImageModel _image;

        /// <summary>
        /// Remains null until the image record has been found, so telemetry logged earlier omits
        /// the target fields.
        /// </summary>
        private INamedImageryTarget _imageryTarget;

        public ImageUploadJob(
            IPribevelClientProvider clientProvider,
            IStoreProvider storeProvider,
            IImageMetadataService metadataExtractor,
            IBase64Service base64Service,
            IAuthorisationService authorisationService,
            IAppConfiguration appConfiguration,
            Guid imageId)
        {
            ReferenceId = imageId;

            _clientProvider = clientProvider;
            _storeProvider = storeProvider;
            _metadataExtractor = metadataExtractor;
            _base64Service = base64Service;
            _authorisationService = authorisationService;
            _appConfiguration = appConfiguration;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            LogEvent("Upload.Started");

            try
            {
                // The record is loaded before the cancellation and online checks so that
                // ChangeJobStatus can persist those early outcomes; if it is null, ChangeJobStatus
                // skips the store write and only raises the event.
                _image = await _storeProvider.Store.GetLocalImageByIdAsync(ReferenceId);

                // Cancellation noticed this early leaves the image NotUploaded, whereas
                // cancellation after this point surfaces as OperationCanceledException and ends as
                // Error with ClientCancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    await ChangeJobStatus(UploadingStatus.NotUploaded, UploadingError.None, cancellationToken);
                    return;
                }

                if (!await _clientProvider.IsOnlineAndSignedIn(false))
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.None, cancellationToken);
                    LogError("Upload.Failed", "Offline");
                    return;
                }

                if (_image == null)
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.ImageNotFound, cancellationToken);
                    LogError("Upload.Failed", "LocalImageNotFound");
                    return;
                }

                // Built before the status check so that every later LogError call includes the
                // workspace, dataset and depth fields.
                _imageryTarget = BuildNamedImageryTarget(_image.BuildImageryTarget());

                // The image must be in an uploadable state and its imagery must already be
                // mirrored or uploaded; otherwise the job reports the image's own stored status
                // and error instead of a generic Error.
                if (!_image.UploadStatus.IsUploadable() || !_image.Imagery.UploadStatus.IsMirroredOrUploaded())
                {
                    await ChangeJobStatus(
                        _image.UploadStatus.ToSyncStatus(), 
                        _image.UploadError.ToSyncError(),
                        cancellationToken);

                    LogError("Upload.Failed", "StatusError");
                    return;
                }

                if (!await _authorisationService.IsAuthorised(_imageryTarget.WorkspaceTargetName))
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.NotPermitted, cancellationToken);
                    return;
                }
                
                await ChangeJobStatus(UploadingStatus.InProgress, UploadingError.None, cancellationToken);

                var multibandImage = await _storeProvider.Store.GetMultibandImageAsync(_image);

                // The remote call returns an image id plus an API code; any code other than
                // Success is translated into an UploadingError.
                var (imageId, imageUploadError) = await UploadImageToTarget(multibandImage, _imageryTarget, cancellationToken);
                if (imageUploadError != ApiErrorCodes.Success)
                {
                    await ChangeJobStatus(UploadingStatus.Error, imageUploadError.ToUploadError(), cancellationToken);
                    LogError("Upload.Failed", "ApiError");
                    return;
                }

                // Success without an image id is reported as ClientVersionInvalid.
                if (!imageId.HasValue)
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.ClientVersionInvalid, cancellationToken);
                    LogError("Upload.Failed", "ApiError");
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Verification has two failure shapes: the API answered Success but the size or
                // checksum did not match, which becomes VerificationFailed, or the API returned an
                // error code, which is translated as is.
                var (isVerified, verifyUploadError) = await VerifyUpload(imageId.Value, multibandImage, cancellationToken);
                if (!isVerified)
                {
                    var verifyError = verifyUploadError == ApiErrorCodes.Success
                        ? UploadingError.VerificationFailed
                        : verifyUploadError.ToUploadError (); 
                    
                    await ChangeJobStatus(UploadingStatus.Error, verifyError, cancellationToken);
                    LogError("Upload.Failed", "VerficationFailed");
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // ENVI images get their header definition uploaded as the "enviheader" attribute;
                // every other type has metadata read from the file and sent as "cameraexif". Both
                // failures map to MetadataUploadError.
                if (multibandImage.MimeType == "image/envi")
                {
                    if (!await UploadEnviHeader(_image, imageId.Value, cancellationToken))
                    {
                        await ChangeJobStatus(UploadingStatus.Error, UploadingError.MetadataUploadError, cancellationToken);
                        LogError("Upload.Failed", "ExifUploadError");
                        return;
                    }
                }
                else if (!await UploadImageExif(multibandImage.Filename, imageId.Value, cancellationToken))
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.MetadataUploadError, cancellationToken);
                    LogError("Upload.Failed", "ExifUploadError");
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Mapping and scale are optional: each step reports success when the image has no
                // matching metadata definition.
                var (isMappingUploaded, mappingUploadError) = await UploadImageMapping(_image, imageId.Value, cancellationToken);
                if (!isMappingUploaded)
                {
                    await ChangeJobStatus(UploadingStatus.Error, mappingUploadError.ToUploadError(), cancellationToken);
                    LogError("Upload.Failed", "UnknownError");
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();

                var (isScaleUploaded, scaleUploadError) = await UploadImageScale(_image, imageId.Value, cancellationToken);
                if (!isScaleUploaded)
                {
                    await ChangeJobStatus(UploadingStatus.Error, scaleUploadError.ToUploadError(), cancellationToken);
                    LogError("Upload.Failed", "UnknownError");
                    return;
                }
                
                // Complete is set only after the upload, verification and all three metadata steps
                // succeed; the server image already exists if any of those later steps fail.
                await ChangeJobStatus(UploadingStatus.Complete, UploadingError.None, cancellationToken);
                LogEvent("Upload.Succeeded");
            }
            catch (OperationCanceledException)
            {
                // The token is cancelled here, so ChangeJobStatus writes ClientCancelled to the
                // store whatever error it receives.
                await ChangeJobStatus(UploadingStatus.Error, UploadingError.ClientCancelled, cancellationToken);
                LogEvent("Upload.Cancelled");
            }
            catch (PribevelInvalidResponseException e)
            {
                // This exception carries the API's own error code, which is translated rather than
                // replaced by a generic error.
                await ChangeJobStatus(UploadingStatus.Error, e.ApiError.ToUploadError(),
                    cancellationToken);
                
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e, BuildLogData());

                // Any other exception is reported to listeners and the store as
                // VerificationFailed.
                await ChangeJobStatus(UploadingStatus.Error, UploadingError.VerificationFailed, cancellationToken);
            }
        }

        private async Task<(Guid?, ApiErrorCodes)> UploadImageToTarget (
            IMultibandImage image,
            INamedImageryTarget imageryTarget, 
            CancellationToken cancellationToken)
        {
            // The stream is disposed only after the awaited upload returns, so it stays open for
            // the whole transfer.
            using (var dataStream = await image.GetFullStreamAsync())
            {
                var imageUpdateParameters = new ImageUpdateParameters
                {
                    workspaceName = imageryTarget.WorkspaceTargetName,
                    datasetName = imageryTarget.DatasetTargetName,
                    collectionName = imageryTarget.CollectionTargetName,
                    imageryTypeName = imageryTarget.ImageryTypeTargetName,
                    imageTypeName = imageryTarget.ImageTypeTargetName,
                    name = imageryTarget.ImageryName,
                    startDepth = imageryTarget.StartDepth,
                    endDepth = imageryTarget.EndDepth,
                    imageFileName = image.Filename,
                    mimeType = image.MimeType,
                    dataStream = dataStream
                };

                // With progress events enabled, each callback awaits ChangeJobStatus with status
                // Uploading; otherwise a no-op callback is supplied.
                var imageResult = _appConfiguration.UseImageUploadProgressEvents
                    ? await _clientProvider.Client.UploadImage(
                        imageUpdateParameters, cancellationToken, onProgress: async (sent, total) =>
                        {
                            await OnImageUploadProgressEvent(sent, total, cancellationToken);
                        })
                    : await _clientProvider.Client.UploadImage(
                        imageUpdateParameters, cancellationToken, onProgress: (_, __) => Task.CompletedTask );

                // A null result or a null error is reported as UploadFailed, and a missing value
                // leaves the id null, which RunAsync treats as ClientVersionInvalid.
                return (imageResult?.Value?.ImageId, imageResult?.Error ?? ApiErrorCodes.UploadFailed);
            }
        }

        private async Task OnImageUploadProgressEvent(long sent, long total, CancellationToken cancellationToken)
        {
            // Percentage is computed in floating point, e.g. sent 512 of total 2048 gives 512.0 /
            // 2048 * 100 = 25. A total of 0 yields NaN or infinity under double division rather
            // than an exception.
            await ChangeJobStatus(UploadingStatus.Uploading, UploadingError.None, cancellationToken, sent * 1.0 / total * 100);
        }

        /// <summary>
        /// Metadata is read from the local file path; a null response, a non-success code or any
        /// thrown exception all yield false, with exceptions sent to telemetry.
        /// </summary>
        private async Task<bool> UploadImageExif(string imageFile, Guid imageId, CancellationToken cancellationToken)
        {
            try
            {
                var metadata = _metadataExtractor.ReadMetadata(imageFile);

                return (await _clientProvider.Client.SetImageAttributes(imageId, "cameraexif", metadata,cancellationToken))?.Code == ResultCode.Success;
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            
            return false;
        }

        /// <summary>
        /// The ENVI definition is taken from the image's metadata values by the serializer's key
        /// and serialized for the web; any exception from the lookup, serialization or request is
        /// logged and returns false.
        /// </summary>
        private async Task<bool> UploadEnviHeader(LocalImageModel imageModel, Guid imageId, CancellationToken cancellationToken)
        {
            try
            {
                var serializer = EnviImageMetadataSerializer.Current;

                var result = (await _clientProvider.Client.SetImageAttributes(
                    imageId, "enviheader", 
                    await serializer.SerializeToWebAsync(imageModel.MetaDataValues.Definitions[serializer.DefinitionKey]),
                    cancellationToken));
                
                return result?.Code == ResultCode.Success;
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            
            return false;
        }

        /// <summary>
        /// Sent under the fixed attribute name "imagemapping"; an exception anywhere in the step
        /// returns GenericFailure.
        /// </summary>
        private async Task<(bool, ApiErrorCodes)> UploadImageMapping(LocalImageModel imageModel, Guid imageId, CancellationToken cancellationToken)
        {
            try
            {
                if (imageModel.MetaDataValues.Definitions.ContainsKey(MappingMetadataSerializer.Current.DefinitionKey))
                {
                    var serializer = MappingMetadataSerializer.Current;
                    var result =  await _clientProvider.Client.SetImageAttributes(
                        imageId,
                        "imagemapping",
                        await serializer.SerializeToWebAsync(
                            imageModel.MetaDataValues.Definitions[serializer.DefinitionKey]),
                        cancellationToken);


                    return (result != null && result.Code == ResultCode.Success, result.Error);
                }
                
                return (true, ApiErrorCodes.Success);
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            
            return (false, ApiErrorCodes.GenericFailure);
        }

        private async Task<(bool, ApiErrorCodes)> UploadImageScale(LocalImageModel imageModel, Guid imageId, CancellationToken cancellationToken)
        {
            try
            {
                // Unlike mapping, the attribute name sent to the server is the serializer's own
                // DefinitionKey.
                if (imageModel.MetaDataValues.Definitions.ContainsKey(ImageScaleMetadataSerializer.Current.DefinitionKey))
                {
                    var serializer = ImageScaleMetadataSerializer.Current;
                    var result = await _clientProvider.Client.SetImageAttributes(
                        imageId, serializer.DefinitionKey, 
                        await serializer.SerializeToWebAsync(imageModel.MetaDataValues.Definitions[serializer.DefinitionKey]),
                        cancellationToken);
                        
                    return (result != null && result.Code == ResultCode.Success, result.Error);
                }
                
                return (true, ApiErrorCodes.Success);
            }
            catch (Exception e)
            {
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            
            return (false, ApiErrorCodes.GenericFailure);
        }

        /// <summary>
        /// The upload counts as verified only when the server reports success, a positive file
        /// size, and a checksum equal to the Base64 MD5 hash of the local file. The hash is
        /// recomputed from disk on each call. A null response yields the Unknown error code.
        /// </summary>
        private async Task<(bool, ApiErrorCodes)> VerifyUpload(Guid imageId, IMultibandImage image, CancellationToken cancellationToken)
        {
            var result = await _clientProvider.Client.GetImageProperties(imageId, cancellationToken);

            return (result != null 
                    && result.Code == ResultCode.Success 
                    && result.Value != null 
                    && result.Value.fileSize > 0 
                    && _base64Service.GetMD5Base64HashFromFile(image.Filename) == result.Value.checksum, 
                result?.Error ?? ApiErrorCodes.Unknown);
        }

        /// <summary>
        /// Null or empty target names and a null status are skipped rather than logged as empty, so
        /// entries logged before the target or image is known simply lack those keys.
        /// </summary>
        private Dictionary<string, string> BuildLogData()
        {
            var logData = new Dictionary<string, string>();
            
            logData.AddIfNotNullOrEmpty("UploadType", nameof(ImageUploadJob));
            logData.AddIfNotNullOrEmpty("Workspace", _imageryTarget?.WorkspaceTargetName);
            logData.AddIfNotNullOrEmpty("Dataset", _imageryTarget?.DatasetTargetName);
            logData.AddIfNotNullOrEmpty("Collection", _imageryTarget?.CollectionTargetName);
            logData.AddIfNotNullOrEmpty("ImageryType", _imageryTarget?.ImageryTypeTargetName);
            logData.AddIfNotNullOrEmpty("ImageType", _imageryTarget?.ImageTypeTargetName);
            logData.AddIfNotNull("StartDepth", _imageryTarget?.StartDepth);
            logData.AddIfNotNull("EndDepth", _imageryTarget?.EndDepth);
            logData.AddIfNotNullOrEmpty("Status", _image?.UploadStatus.ToString());

            return logData;
        }

        /// <summary>
        /// Extends the base log data with a failure reason under "Upload.FailureReason", added only
        /// if that key is absent.
        /// </summary>
        private Dictionary<string, string> BuildLogData(string failureReason)
        {            
            var logData = BuildLogData();
            logData.AddIfNotExists("Upload.FailureReason", failureReason);

            return logData;
        }

        private void LogEvent(string name)
        {
            TelemetryLogger.Instance?.LogEvent(name, BuildLogData());
        }

        private void LogError(string error, string failureReason)
        {
            TelemetryLogger.Instance?.LogError(error, BuildLogData(failureReason));
        }
        
        /// <summary>
        /// Status is set and the event raised on every call; the store is written only when the
        /// mapped status or error differs from the cached values on _image.
        /// </summary>
        private async Task ChangeJobStatus(
            UploadingStatus status, UploadingError error, CancellationToken cancellationToken,
            double progress = 0)
        {
            Status = status;

            var uploadStatus = status.ToImageUploadStatus();
            var uploadError = error.ToImageUploadError();

            if (_image != null && (_image.UploadStatus != uploadStatus || _image.UploadError != uploadError))
            {
                try
                {
                    // On a cancelled token the store receives ClientCancelled in place of the
                    // given error, while Status and the event keep the given error.
                    if (cancellationToken.IsCancellationRequested)
                        await _storeProvider.Store.UpdateImageStatusAsync(
                            _image.ImageId,
                            status,
                            UploadingError.ClientCancelled);
                    else
                        await _storeProvider.Store.UpdateImageStatusAsync(
                            _image.ImageId,
                            status,
                            error);

                    // The cache is updated only after the store write succeeds, so a failed write
                    // is retried on the next change; store exceptions are logged and do not stop
                    // the event.
                    _image.UploadStatus = uploadStatus;
                    _image.UploadError = uploadError;
                }
                catch (Exception e)
                {
                    TelemetryLogger.Instance?.LogException(e, BuildLogData());
                }
            }

            OnJobStatusChanged?.Invoke(this, new UploadJobStatus
            {
                Status = status,
                ErrorCode = error,
                UploadPercent = progress
            });
        }

        /// <summary>
        /// Each target id is resolved to its display text through the store lookups with an empty
        /// default; a null lookup result leaves that name null. Coordinates, depths and the imagery
        /// name are copied from the target.
        /// </summary>
        private INamedImageryTarget BuildNamedImageryTarget(ImageryTarget target)
        {
            return new NamedImageryTarget
            {
                WorkspaceTargetName = _storeProvider.Store.Lookups.Get(target.WorkspaceTargetId, "")?.Text,
                DatasetTargetName = _storeProvider.Store.Lookups.Get(target.DatasetTargetId, "")?.Text,
                ImageryTypeTargetName = _storeProvider.Store.Lookups.Get(target.ImageryTypeTargetId, "")?.Text,
                ImageTypeTargetName = _storeProvider.Store.Lookups.Get(target.ImageTypeTargetId, "")?.Text,
                CollectionTargetName = _storeProvider.Store.Lookups.Get(target.CollectionTargetId, "")?.Text,
                X = target?.X,
                Y = target?.Y,
                Z = target?.Z,
                StartDepth = target?.StartDepth,
                EndDepth = target?.EndDepth,
                ImageryName = target?.ImageryName
            };
        }
    }
}
