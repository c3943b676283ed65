/*
 * Checks whether one local image already exists in the cloud with identical content, and if so
 * marks that local image as successfully uploaded. RunAsync reports Processing, loads the image by
 * ReferenceId, and calls ImageExitsInCloud only when the image's upload status counts as remote.
 * ImageExitsInCloud turns lookup ids into names, searches the imagery cache, maps the image type
 * through the user context and compares MD5 base64 checksums. Any outcome after the initial
 * cancellation check goes out through ChangeJobStatus and OnJobStatusChanged, and failures are
 * mapped to an UploadingError and logged to telemetry.
 */
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Uploading
{
    public class CloudImageExistsJob : IUploadJob
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserContextProvider _userContextProvider;
        private readonly IStoreProvider _storeProvider;
        private readonly IBase64Service _base64Service;

        public event UploadJobStatusChanged OnJobStatusChanged;

        /// <summary>
        /// A fresh identifier per job instance, separate from ReferenceId, which names the image
        /// being checked.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public Guid ReferenceId { get; private set; }

        /// <summary>
        /// Holds the last status passed to ChangeJobStatus, and keeps its default value until
        /// RunAsync reaches the first status change.
        /// </summary>
        public UploadingStatus Status { get; private set; }

        public CloudImageExistsJob(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, IUserContextProvider userContextProvider, IStoreProvider storeProvider, IBase64Service base64Service, Guid imageId)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userContextProvider = userContextProvider ?? throw new ArgumentNullException(nameof(userContextProvider));
            _storeProvider = storeProvider ?? throw new ArgumentNullException(nameof(storeProvider));
            _base64Service = base64Service ?? throw new ArgumentNullException(nameof(base64Service));

            ReferenceId = imageId;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A token that is already cancelled returns without raising any status event, so
                // Status keeps its previous value.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                ChangeJobStatus(UploadingStatus.Processing, UploadingError.None);

                var image = await _storeProvider.Store.GetLocalImageByIdAsync(ReferenceId);

                // A missing image, or one whose status is not remote, skips the cloud check, but
                // the job still reports SuccessfulUpload below; job success means the check
                // completed, not that a match was found.
                if (image != null && image.UploadStatus.IsRemote())
                {
                    if (await ImageExitsInCloud(image, cancellationToken))
                    {
                        // Only the local image record changes here; when the checksums differ or
                        // no match is found, nothing is written.
                        await _storeProvider.Store.UpdateImageStatusAsync(image.ImageId, UploadingStatus.SuccessfulUpload, UploadingError.None);
                    }
                }

                ChangeJobStatus(UploadingStatus.SuccessfulUpload, UploadingError.None);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during any awaited call is reported as a Timeout error and is not
                // sent to telemetry.
                ChangeJobStatus(UploadingStatus.Error, UploadingError.Timeout);
            }
            catch (PribevelInvalidResponseException e)
            {
                // Errors returned by the API are converted to the matching upload error code by
                // ToUploadError before the event is raised.
                ChangeJobStatus(UploadingStatus.Error, e.ApiError.ToUploadError());
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
            catch (Exception e)
            {
                ChangeJobStatus(UploadingStatus.Error, UploadingError.GeneralUploadError);
                TelemetryLogger.Instance?.LogException(e, BuildLogData());
            }
        }

        private Dictionary<string, string> BuildLogData()
        {
            var logData = new Dictionary<string, string>();

            // The log data holds only the job type name; the image id is not included.
            logData.AddIfNotNullOrEmpty("UploadType", nameof(CloudImageExistsJob));

            return logData;
        }

        private void ChangeJobStatus(UploadingStatus status, UploadingError error)
        {
            Status = status;
            // Status is assigned before the event fires, so handlers that read Status see the new
            // value.
            OnJobStatusChanged?.Invoke(this, new UploadJobStatus()
            {
                Status = status,
                ErrorCode = error
            });
        }

        private async Task<bool> ImageExitsInCloud(LocalImageModel image, CancellationToken cancellationToken)
        {
            // When the client is offline or not signed in, this returns false without touching the
            // store or the cache.
            if (await _clientProvider.IsOnlineAndSignedIn())
            {
                var dataset = await _storeProvider.Store.GetLocalDatasetByIdAsync(image.Imagery.DatasetId);
                // Lookups.Get turns stored ids into display text, because both the cache query and
                // the user-context lookup below match by name.
                var workspaceName = _storeProvider.Store.Lookups.Get(dataset.WorkspaceId).Text;
                var collectionName = _storeProvider.Store.Lookups.Get(image.Imagery.CollectionId).Text;
                var imageryTypeName = _storeProvider.Store.Lookups.Get(image.Imagery.ImageryTypeId).Text;
                var imageTypeName = _storeProvider.Store.Lookups.Get(image.ImageTypeId).Text;
                var result = await _cacheProvider.Cache.SearchForImagery(new Pribevel.Utils.Caching.ImageryCacheQuery()
                {
                    WorkspaceName = workspaceName,
                    DatasetName = dataset.Name,
                    CollectionName = collectionName,
                    ImageryTypeName = imageryTypeName,
                    StartDepth = image.Imagery.StartDepth,
                    EndDepth = image.Imagery.EndDepth
                }, cancellationToken);

                // Zero matches, or more than one, are treated as not found, so a checksum is only
                // compared against a single unambiguous imagery.
                if (result.Count() == 1)
                {
                    //we found the imagery lets check the image for matching image type name and checksum
                    var context = await _userContextProvider.GetUserContext();
                    var helper = new UserContextQueryHelper(context);

                    if (helper.TryGetImageTypeId(workspaceName, dataset.Name, imageryTypeName, imageTypeName, out Guid cloudImageTypeId))
                    {
                        // If the matched imagery holds several images of that type, only the first
                        // one is compared.
                        var cloudImage = result.First().Images.FirstOrDefault(x => x.ImageTypeId == cloudImageTypeId);

                        if (cloudImage != null)
                        {
                            // The local file is hashed only once a candidate cloud image exists;
                            // the result is an exact string comparison of the two base64 MD5
                            // values.
                            var checksum = _base64Service.GetMD5Base64HashFromFile(image.Filename);

                            return checksum == cloudImage.Checksum;
                        }
                    }
                }
            }

            return false;
        }
    }
}
