/*
 * Uploads one locally stored collection to the remote service as a job and reports each outcome
 * through a status event. RunAsync loads the collection, its dataset name and its workspace text
 * from the local store, then checks authorisation. It asks the server whether a collection with
 * that name already exists and calls AddCollection only when it does not. Every outcome passes
 * through ChangeJobStatus, which sets Status, saves the change locally, flags uploadable child
 * imageries and images on errors, and raises OnJobStatusChanged. The _collection, _workspace and
 * _dataset fields are filled early in RunAsync and read later by the API and telemetry helpers.
 */
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Client;
using Pribevel.Shared.IO.Classes;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Sync;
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
    public class CollectionUploadJob : IUploadJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly IStoreProvider _storeProvider;
        private readonly IAuthorisationService _authorisationService;
        /// <summary>
        /// These three fields stay null until RunAsync fills them, so BuildLogData and
        /// ChangeJobStatus must cope with null values when a run fails early.
        /// </summary>
        private LocalCollectionModel _collection;
        private string _workspace;
        private string _dataset;

        public event UploadJobStatusChanged OnJobStatusChanged;

        public Guid Id { get; } = Guid.NewGuid();

        public Guid ReferenceId { get; }

        public UploadingStatus Status { get; private set; }

        public CollectionUploadJob(
            IPribevelClientProvider clientProvider,
            IStoreProvider storeProvider,
            IAuthorisationService authorisationService,
            Guid collectionId)
        {
            _storeProvider = storeProvider;
            _clientProvider = clientProvider;
            _authorisationService = authorisationService;
            ReferenceId = collectionId;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // When the client is offline or the token is already cancelled, the job returns
            // without calling ChangeJobStatus, so Status keeps its initial value and no event is
            // raised.
            if (!await _clientProvider.IsOnlineAndSignedIn(false) ||
                cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                _collection = await _storeProvider.Store.GetLocalCollectionByIdAsync(ReferenceId);
                if (_collection == null)
                {
                    // _collection is still null here, so ChangeJobStatus only sets Status and
                    // raises the event; there is no local record to update.
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.LocalCollectionNotFound);
                    LogError("Upload.Failed", "LocalCollectionNotFound");
                    return;
                }

                var dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(_collection.DatasetId);
                _dataset = dataset.Name;
                // The workspace is the lookup text for the dataset's WorkspaceId, and this text is
                // the name passed to authorisation and to both API calls.
                _workspace = _storeProvider.Store.Lookups.Get(dataset.WorkspaceId).Text;

                if (!await _authorisationService.IsAuthorised(_workspace))
                {
                    await ChangeJobStatus(UploadingStatus.Error, UploadingError.NotAuthorised);
                    return;
                }

                (bool exists, var apiError) = await CollectionExists(cancellationToken);
                // A matching collection on the server counts as done, so the job marks it
                // Completed without uploading it.
                if (exists)
                {
                    await ChangeJobStatus(UploadingStatus.Completed, UploadingError.None);
                    return;
                }
                else if (apiError != ApiErrorCodes.None)
                {
                    await ChangeJobStatus(UploadingStatus.Error, apiError.ToUploadError());
                    LogError("Upload.Failed", "ApiError");
                    return;
                }

                LogEvent("Upload.Started");

                // Completed is accepted here even though it is not uploadable, because the server
                // lacks the collection and it is sent again. Other non-uploadable states copy the
                // stored status and error into the job.
                if (!_collection.UploadStatus.IsUploadable() && _collection.UploadStatus != ImageUploadingStatus.Completed)
                {
                    await ChangeJobStatus(_collection.UploadStatus.ToSyncStatus(), _collection.UploadError.ToSyncError()); ;
                    LogError("Upload.Failed", "StatusError");
                    return;
                }

                // Uploading is set and saved before the network call, so listeners see progress
                // while AddCollection is still pending.
                await ChangeJobStatus(UploadingStatus.Uploading, UploadingError.None);
                (var success, var error) = await UploadCollection(cancellationToken);
                if (success)
                {
                    await UploadSucceeded();
                }
                else
                {
                    await ChangeJobStatus(UploadingStatus.Error, error.ToUploadError());
                    LogError("Upload.Failed", "ApiError");
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation during any awaited call ends as Error with Cancelled and is
                // logged as an event, not as an exception.
                await ChangeJobStatus(UploadingStatus.Error, UploadingError.Cancelled);
                LogEvent("Upload.Cancelled");
            }
            catch (PribevelInvalidResponseException ex)
            {
                // Invalid server responses carry their own API error code, which is mapped to an
                // upload error and not reduced to Other.
                await ChangeJobStatus(UploadingStatus.Error, ex.ApiError.ToUploadError());
                TelemetryLogger.Instance?.LogException(ex, BuildLogData());
            }
            catch (Exception ex)
            {
                await ChangeJobStatus(UploadingStatus.Error, UploadingError.Other);
                TelemetryLogger.Instance?.LogException(ex, BuildLogData());
            }
        }

        private async Task UploadSucceeded()
        {
            await ChangeJobStatus(UploadingStatus.Completed, UploadingError.None);
            LogEvent("Upload.Succeeded");
        }

        private async Task<(bool ok, ApiErrorCodes error)> UploadCollection(CancellationToken cancellationToken)
        {
            var functionApiResponse = await _clientProvider.Client.AddCollection(new CollectionUpdateParameters
            {
                workspaceName = _workspace,
                datasetName = _dataset,
                name = _collection.Name
            }, cancellationToken);

            // Success needs a non-null response with an Ok code. A null response reports Other; an
            // Ok response reports its own Error value.
            return (functionApiResponse?.Code == ResultCode.Ok, functionApiResponse?.Error ?? ApiErrorCodes.Other);
        }

        private async Task<(bool exists, ApiErrorCodes error)> CollectionExists(CancellationToken cancellationToken)
        {
            var response = await _clientProvider.Client.SearchForCollection(new CollectionQueryParameters
            {
                workspacename = _workspace,
                datasetname = _dataset,
                name = _collection.Name
            }, cancellationToken);
            // Exists needs a non-null Ok response with at least one value. For example, an Ok
            // response with an empty list gives false plus the response's Error, and RunAsync
            // continues to the upload when that Error is None.
            return (response != null && response.Code == ResultCode.Ok && response?.Value.Count > 0, response?.Error ?? ApiErrorCodes.NotExists);
        }

        private Dictionary<string, string> BuildLogData()
        {
            var logData = new Dictionary<string, string>();
            logData.AddIfNotNullOrEmpty("UploadType", nameof(CollectionUploadJob));
            logData.AddIfNotNullOrEmpty("Workspace", _workspace);
            logData.AddIfNotNullOrEmpty("Dataset", _dataset);
            logData.AddIfNotNullOrEmpty("Collection", _collection?.Name);
            logData.AddIfNotNullOrEmpty("Status", _collection?.UploadStatus.ToString());

            return logData;
        }

        private Dictionary<string, string> BuildLogData(string failureReason)
        {
            var logData = BuildLogData();
            // The failure reason is added under its own key only if that key is not already
            // present in the base telemetry data.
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
        /// Status is set first and the event fires last, so listeners always read the new Status
        /// even if saving to the store fails.
        /// </summary>
        private async Task ChangeJobStatus(UploadingStatus status, UploadingError error)
        {
            Status = status;
            if (_collection != null)
            {
                // The store is written only when the mapped status or error differs from the
                // collection values loaded at the start of the run.
                if (_collection.UploadStatus != status.ToImageUploadStatus() ||
                    _collection.UploadError != error.ToImageUploadError())
                {
                    try
                    {
                        // On any error, uploadable child imageries and images are marked as failed
                        // before the collection's own status is saved.
                        if (error != UploadingError.None)
                        {
                            await UpdateCollectionDescendantsStatus();
                        }

                        await _storeProvider.Store.UpdateCollectionStatusAsync(_collection.Id, status, error);
                    }
                    catch (Exception ex)
                    {
                        TelemetryLogger.Instance?.LogException(ex, BuildLogData());
                    }
                }
            }

            OnJobStatusChanged?.Invoke(this, new UploadJobStatus
            {
                Status = status,
                ErrorCode = error
            });
        }

        /// <summary>
        /// Only children whose status is still uploadable receive ParentCollectionError; children
        /// in any other state are left unchanged.
        /// </summary>
        private async Task UpdateCollectionDescendantsStatus()
        {
            if (_collection != null)
            {
                var imagery = await _storeProvider.Store.GetLocalImageriesByTargetAsync(new ImageryTarget
                {
                    CollectionTargetId = _collection.Id
                });
                foreach (var iy in imagery.Where(x => x.UploadStatus.IsUploadable()))
                {
                    await _storeProvider.Store.UpdateImageryStatusAsync(iy.Id, UploadingStatus.Error, UploadingError.ParentCollectionError);
                }

                var images = await _storeProvider.Store.GetAllImagesAsync(new ImageQueryModel { CollectionId = _collection.Id });
                foreach (var image in images.Where(x => x.UploadStatus.IsUploadable()))
                {
                    await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.Error, UploadingError.ParentCollectionError);
                }
            }
        }
    }
}
