/*
 * Uploads one locally stored imagery record, found by ReferenceId, to the cloud service. RunAsync
 * checks the connection, loads the record, turns its id-based target into names through the
 * store's lookups, checks the record's status and authorisation, then searches the cloud for a
 * matching imagery and either creates it or updates it. Every outcome after the connection check
 * goes through ChangeJobStatus, which sets Status, writes a changed status to the local store and
 * raises OnJobStatusChanged. The helpers read _imagery and _imageryTarget as set by RunAsync, and
 * the telemetry helpers allow both to be null.
 */
using Pribevel.Sync;
using Pribevel.Shared.IO;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Client;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Uploading
{
    public class ImageryUploadJob : IUploadJob
    {
        /// <summary>
        /// A new value is made for each job instance. It is separate from ReferenceId, which is the
        /// id of the local imagery record.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public Guid ReferenceId { get; }

        /// <summary>
        /// Set only inside ChangeJobStatus. It keeps its default until RunAsync reaches its first
        /// status change.
        /// </summary>
        public UploadingStatus Status { get; private set; }

        /// <summary>
        /// Raised at the end of every ChangeJobStatus call, whether or not anything was written to
        /// the store.
        /// </summary>
        public event UploadJobStatusChanged OnJobStatusChanged;

        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeProvider;
        private readonly IAuthorisationService _authorisationService;
        /// <summary>
        /// Stays null until RunAsync loads the record, and stays null if the record is missing.
        /// ChangeJobStatus then skips every store write.
        /// </summary>
        private LocalImageryModel _imagery;
        private INamedImageryTarget _imageryTarget;

        public ImageryUploadJob(
            IPribevelClientProvider clientProvider,
            IStoreProvider storeProvider,
            IAuthorisationService authorisationService,
            Guid imageryId)
        {
            ReferenceId = imageryId;
            _clientProvider = clientProvider;
            _storeProvider = storeProvider;
            _authorisationService = authorisationService;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Returns with no status change, no event and no telemetry, so a job that is offline
            // or already cancelled keeps its previous Status.
            if (!await _clientProvider.IsOnlineAndSignedIn(false) || cancellationToken.IsCancellationRequested)
                return;

            LogEvent("Upload.Started");

            try
            {
                _imagery = await _storeProvider.Store.GetLocalImageryByIdAsync(ReferenceId);

                // unexpected error
                if (_imagery == null)
                {
                    // _imagery is null here, so ChangeJobStatus only sets Status and raises the
                    // event; nothing is persisted. Because the target is not built yet, the log
                    // data carries no workspace or depth keys.
                    await ChangeJobStatus(UploadingStatus.Complete, UploadingError.LocalImageryNotFound, cancellationToken);
                    LogError("Upload.Failed", "LocalImageryNotFound");
                    return;
                }

                // Built before the status check so that every later failure log includes the
                // target names and depths.
                _imageryTarget = BuildNamedImageryTarget(_imagery.BuildImageryTarget());

                // unexpected status
                if (!_imagery.UploadStatus.IsUploadable())
                {
                    // The job reports the record's own stored status and error, converted, instead
                    // of forcing Complete.
                    await ChangeJobStatus(
                        _imagery.UploadStatus.ToSyncStatus(),
                        _imagery.UploadError.ToSyncError(),
                        cancellationToken);
                    LogError("Upload.Failed", "StatusError");
                    return;
                }

                // check before we upload, just in case 
                // were were disabled and re-enabled while 
                // in queue
                if (!await _authorisationService.IsAuthorised(_imageryTarget.WorkspaceTargetName))
                {
                    // Unlike the other failure paths, this one logs no telemetry error.
                    await ChangeJobStatus(
                        UploadingStatus.Complete,
                        UploadingError.Unauthorised,
                        cancellationToken);
                    return;
                }

                // Recorded before any network call, so the local record shows Uploading while the
                // search and upload run.
                await ChangeJobStatus(UploadingStatus.Uploading, UploadingError.NoError, cancellationToken);

                var uploadResult = await AddOrUpdateImagery(cancellationToken);

                if (uploadResult.succeeded)
                {
                    // Reached only when the result is non-null, has a Success code and has a
                    // non-null Value.
                    await UploadSucceeded();
                }
                else
                {
                    await ChangeJobStatus(
                        UploadingStatus.Complete,
                        uploadResult.error.ToUploadError(),
                        cancellationToken);
                    LogError("Upload.Failed", "ApiError");
                }
            }
            catch (OperationCanceledException)
            {
                // The token passed on here is already cancelled. If the descendant update runs, it
                // marks the images UploadCancelled rather than Unlinked.
                await ChangeJobStatus(UploadingStatus.Complete, UploadingError.UploadCancelled, cancellationToken);
                LogError("Upload.Failed", "Cancelled");
            }
            catch (PribevelInvalidResponseException e)
            {
                // Maps the API error carried by the exception into an upload error.
                await ChangeJobStatus(UploadingStatus.Complete, e.ApiError.ToUploadError(), cancellationToken);
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            catch (Exception e)
            {
                // Catches any other failure, including one thrown before _imageryTarget is set. In
                // that case the logged data holds only the upload type and, where loaded, the
                // status.
                await ChangeJobStatus(UploadingStatus.Complete, UploadingError.UploadImagesFailed, cancellationToken);
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
        }

        private async Task UploadSucceeded()
        {
            // CancellationToken.None is passed here, but with NoError the token is never used,
            // because descendants are only touched on error.
            await ChangeJobStatus(UploadingStatus.Succeeded, UploadingError.NoError, CancellationToken.None);
            LogEvent("Upload.Succeeded");
        }

        private async Task<(bool succeeded, ApiErrorCodes error)> AddOrUpdateImagery(CancellationToken cancellationToken)
        {
            // if the parent id from an existing imagery
            // is there we assume it already exists. This 
            // most often occurs if we get a server error
            // but before that the upload was successful

            var existingCloudId = await GetCloudImageId(cancellationToken);

            // A null id, whether from no match or a failed search, leads to an add. A found id
            // leads to an update by that id.
            return existingCloudId == null ?
                await AddImagery(cancellationToken) :
                await UpdateImagery(existingCloudId.Value, cancellationToken);
        }

        private async Task<(bool succeeded, ApiErrorCodes error)> AddImagery(CancellationToken cancellationToken)
        {
            var client = _clientProvider.Client;
            // The add path fills the full key set and leaves id unset. The update path sets id and
            // the top-level fields instead, and both paths send the request through
            // client.UpdateImagery.
            var uploadParameters = new ImageryUpdateParameters
            {
                keys = new ImageryUpdateParameters.Keys
                {
                    workspaceName = _imageryTarget.WorkspaceTargetName,
                    datasetName = _imageryTarget.DatasetTargetName,
                    collectionName = _imageryTarget.CollectionTargetName,
                    imageryTypeName = _imageryTarget.ImageryTypeTargetName,
                    name = _imageryTarget.ImageryName,
                    startDepth = _imageryTarget.StartDepth,
                    endDepth = _imageryTarget.EndDepth,
                    x = _imageryTarget.X,
                    y = _imageryTarget.Y,
                    z = _imageryTarget.Z,
                },
                featureDefinitions = await GetFeatureDefinitions(),
                attributeDefinitions = _imagery.AttributeValues.ToAttributeDefinitions()
            };

            var uploadResult = await client.UpdateImagery(uploadParameters, cancellationToken);

            // The error element is read only on failure. It falls back to UnknownApiError when the
            // result or its Error is null.
            return (uploadResult != null && uploadResult.Code == ResultCode.Success && uploadResult.Value != null, uploadResult?.Error ?? ApiErrorCodes.UnknownApiError);
        }

        private async Task<(bool succeeded, ApiErrorCodes error)> UpdateImagery(Guid cloudId, CancellationToken cancellationToken)
        {
            var client = _clientProvider.Client;
            var uploadParameters = new ImageryUpdateParameters
            {
                id = cloudId,
                name = _imageryTarget.ImageryName,
                startDepth = _imageryTarget.StartDepth,
                endDepth = _imageryTarget.EndDepth,
                x = _imageryTarget.X,
                y = _imageryTarget.Y,
                z = _imageryTarget.Z,
                featureDefinitions = await GetFeatureDefinitions(),
                attributeDefinitions = _imagery.AttributeValues.ToAttributeDefinitions()
            };

            var uploadResult = await client.UpdateImagery(uploadParameters, cancellationToken);

            // Same success test as in AddImagery, but a missing error falls back to
            // PhotoUploadAlreadyProcessed.
            return (uploadResult != null && uploadResult.Code == ResultCode.Success && uploadResult.Value != null, uploadResult?.Error ?? ApiErrorCodes.PhotoUploadAlreadyProcessed);
        }

        private async Task<Guid?> GetCloudImageId(CancellationToken cancellationToken)
        {
            var client = _clientProvider.Client;
            var searchResult = await client.SearchForImagery(
                new ImageryQueryParameters
                {
                    workspaceName = _imageryTarget.WorkspaceTargetName,
                    datasetName = _imageryTarget.DatasetTargetName,
                    collectionName = _imageryTarget.CollectionTargetName,
                    imageryTypeName = _imageryTarget.ImageryTypeTargetName,
                    name = _imageryTarget.ImageryName,
                    startDepth = _imageryTarget.StartDepth,
                    endDepth = _imageryTarget.EndDepth,
                    x = _imageryTarget.X,
                    y = _imageryTarget.Y,
                    z = _imageryTarget.Z,
                }, cancellationToken);

            // Searches by the same keys the add path sends. If several imageries match, the first
            // one's Id is used.
            return searchResult != null && searchResult.Code == ResultCode.Success && searchResult.Value.Count > 0 ?
                searchResult.Value.First().Id :
                (Guid?)null;
        }

        private async Task<ImageryUpdateParameters.FeatureDefinition[]> GetFeatureDefinitions()
        {
            // Loaded again on every call, so the add and update paths each read the current local
            // features and feature types.
            var features = await _storeProvider.Store.GetLocalFeaturesByImageryAsync(ReferenceId);
            var featureTypes = await _storeProvider.Store.GetAllLocalFeatureTypesAsync();
            return features.ToFeatureDefinitions(featureTypes, _storeProvider.Store.Lookups);
        }

        private Dictionary<string, string> BuildLogData()
        {
            var data = new Dictionary<string, string>();
            // Values that are null or empty are left out, so keys for an unbuilt target or an
            // unloaded record are simply absent.
            data.AddIfNotNullOrEmpty("UploadType", nameof(ImageryUploadJob));
            data.AddIfNotNullOrEmpty("Workspace", _imageryTarget?.WorkspaceTargetName);
            data.AddIfNotNullOrEmpty("Dataset", _imageryTarget?.DatasetTargetName);
            data.AddIfNotNullOrEmpty("Collection", _imageryTarget?.CollectionTargetName);
            data.AddIfNotNullOrEmpty("ImageryType", _imageryTarget?.ImageryTypeTargetName);
            data.AddIfNotNull("StartDepth", _imageryTarget?.StartDepth);
            data.AddIfNotNull("EndDepth", _imageryTarget?.EndDepth);
            data.AddIfNotNullOrEmpty("Status", _imagery?.UploadStatus.ToString());
            return data;
        }

        private Dictionary<string, string> BuildLogData(string failureReason)
        {
            // Starts from the common data and adds the failure reason under its own key.
            var data = BuildLogData();
            data.AddIfNotExists("Upload.FailureReason", failureReason);
            return data;
        }

        private void LogEvent(string name)
        {
            // The null-conditional makes logging a no-op when no telemetry logger instance exists.
            TelemetryLogger.Instance?.LogEvent(name, BuildLogData());
        }

        private void LogError(string error, string failureReason)
        {
            // The error name and failure reason are passed separately, so a single event name such
            // as "Upload.Failed" can carry different reasons.
            TelemetryLogger.Instance?.LogError(error, BuildLogData(failureReason));
        }

        private async Task ChangeJobStatus(UploadingStatus status, UploadingError error, CancellationToken cancellationToken)
        {
            // Set first, so Status changes even if the store write below throws.
            Status = status;

            if (_imagery != null)
            {
                // Writes only when the converted status or error differs from the record's values,
                // which avoids redundant writes. For example, a second NoError Uploading call on a
                // record already stored as uploading changes nothing.
                if (_imagery.UploadStatus != status.ToImageUploadStatus() || _imagery.UploadError != error.ToImageUploadError())
                {
                    try
                    {
                        // Child images are updated before the imagery record itself, and only when
                        // there is an error.
                        if (error != UploadingError.NoError)
                            await UpdateImageryDescendantsStatus(cancellationToken);

                        await _storeProvider.Store.UpdateImageryStatusAsync(_imagery.Id, status, error);
                    }
                    catch (Exception e)
                    {
                        // Store failures are logged and swallowed, so the event still fires and
                        // RunAsync continues.
                        TelemetryLogger.Instance?.LogException(e, BuildLogData());
                    }
                }
            }

            // Listeners get the job-level status and error, not the converted store values.
            OnJobStatusChanged?.Invoke(this, new UploadJobStatus { Status = status, ErrorCode = error });
        }

        private async Task UpdateImageryDescendantsStatus(CancellationToken cancellationToken)
        {
            if (_imagery != null)
            {
                // Note: collections never have a status update
                var images = await _storeProvider.Store.GetAllImagesAsync(new ImageQueryModel { ImageryId = _imagery.Id });
                // Only images that are still uploadable are touched. Images that have already
                // finished keep their status.
                var uploadableImages = images.Where(x => x.UploadStatus.IsUploadable());
                foreach (var image in uploadableImages)
                {
                    // For example, after an Unauthorised failure with a live token, each
                    // uploadable image becomes Complete with Unlinked. After a cancellation, each
                    // becomes Complete with UploadCancelled.
                    if (cancellationToken.IsCancellationRequested)
                        await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Complete, UploadingError.UploadCancelled);
                    else
                        await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Complete, UploadingError.Unlinked);
                }
            }
        }

        // rebuild the imagery target as a named target
        private INamedImageryTarget BuildNamedImageryTarget(ImageryTarget target)
            => new NamedImageryTarget
            {
                WorkspaceTargetName = _storeProvider.Store.Lookups.Get(target.WorkspaceTargetId, "")?.Text,
                DatasetTargetName = _storeProvider.Store.Lookups.Get(target.DatasetTargetId, "")?.Text,
                ImageryTypeTargetName = _storeProvider.Store.Lookups.Get(target.ImageryTypeTargetId, "")?.Text,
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
