/*
 * Runs one validation-then-upload pass at a time and reports progress and per-job status through
 * the event service. UploadAsync checks online state, then on a thread-pool task runs the
 * validation manager and the upload manager in sequence, and combines the validation result with a
 * failure flag that JobStatusChanged sets while the upload manager reports on its jobs. Cancel
 * signals the current token source, replaces it with a fresh one and tells the upload manager to
 * cancel. Every pass that starts ends by clearing IsUploading and publishing a Completed progress
 * event.
 */
using Pribevel.Sync;
using Pribevel.Store.Events;
using Pribevel.Store.Uploading;
using Pribevel.Store.Validation;
using Pribevel.Telemetry;
using Pribevel.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Store.Models.Filters;

namespace Pribevel.Store
{
    public class UploadService : IUploadService, IDisposable
    {
        private readonly IAppConfiguration _appConfiguration;
        private readonly IEventService _eventService;
        private readonly IStoreUploadManager _uploadManager;
        private readonly IValidationManager _validationManager;
        private readonly INativeSupport _nativeSupport;
        private bool _disposedValue;
        /// <summary>
        /// Created on the first UploadAsync and replaced by Cancel, so each pass uses whichever
        /// source is current when its task starts.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Cleared at the start of each pass and read at its end to decide the result.
        /// </summary>
        private bool _hasUploadFailure;


        /// <summary>
        /// True for the whole of a pass; a call made while it is true only publishes "Sync already
        /// in progress".
        /// </summary>
        public bool IsUploading { get; private set; }
        public bool ValidateAgainstCloud { get; set; }
        public bool CreateCloudCollections { get; set; } = true;
        public bool PreventUploadIfInvalid { get; set; }
        public bool AllowRemoteUploadChecks { get; set; }
        public bool AllowUploadWithoutBoundary { get; set; }
        public bool AllowUploadWithoutCoreRows { get; set; }
        public string[] RequiredImageTypes { get; set; } = Array.Empty<string>();
        public StoreFilterOptions FilterOptions { get; set; } = StoreFilterOptions.Empty();

        public UploadService(IAppConfiguration appConfiguration, IStoreUploadManager uploadManager, IValidationManager validationManager, INativeSupport nativeSupport, IEventService eventService)
        {
            _appConfiguration = appConfiguration;
            _uploadManager = uploadManager ?? throw new ArgumentNullException(nameof(uploadManager));
            _validationManager = validationManager ?? throw new ArgumentNullException(nameof(validationManager));
            _nativeSupport = nativeSupport ?? throw new ArgumentNullException(nameof(nativeSupport));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));

            // Removed again in Dispose, so status reports stop reaching this instance once it is
            // disposed.
            _uploadManager.OnJobStatusChanged += JobStatusChanged;
        }

        /// <summary>
        /// Any job type reporting Failed or Error sets the failure flag, which stays set until the
        /// next UploadAsync resets it.
        /// </summary>
        private void JobStatusChanged(IUploadJob job, IUploadJobStatus status)
        {
            // Only imagery and image jobs publish an event, but every job type still reaches the
            // failure check below.
            switch (job)
            {
                case ImageryUploadJob imgJob:
                    _eventService.Publish(new ImageryUploadEvent(job.ReferenceId, status));
                    break;
                case ImageUploadJob _:
                    _eventService.Publish(new ImageUploadEvent(job.ReferenceId, status));
                    break;
            }

            if (status.Status == UploadingStatus.Failed || status.Status == UploadingStatus.Error)
            {
                _hasUploadFailure = true;
            }
        }

        public async Task<bool> UploadAsync()
        {
            if (_disposedValue)
            {
                throw new ObjectDisposedException(nameof(UploadService));
            }

            if (_tokenSource == null)
            {
                _tokenSource = new CancellationTokenSource();
            }

            if (!IsUploading)
            {
                // Reads the field at call time, so it sees failures reported while the upload
                // manager was running.
                bool IsSuccessfullUpload()
                {
                    return !_hasUploadFailure;
                }

                IsUploading = true;
                // Reset before any work starts so a failure from an earlier pass does not carry
                // into this one.
                _hasUploadFailure = false;
                UpdateProgress(new ProgressEvent(0));

                try
                {
                    // When offline, the message is published and true is returned; the finally
                    // block still clears IsUploading and publishes Completed.
                    if (!_nativeSupport.IsOnline)
                    {
                        UpdateProgress(new ProgressEvent("Cannot upload while offline", 0));
                        return true;
                    }

                    
                    // Awaiting inside the try sends any exception thrown by the task to the outer
                    // catch.
                    return await Task.Run(async () =>
                    {
                        // Taken once when the task starts; Cancel cancels this source before
                        // replacing it, so the check below still sees a cancellation made during
                        // validation.
                        var cancellationToken = _tokenSource.Token;

                        // Stays false if validation throws, so the pass reports false even if the
                        // upload itself succeeds.
                        var areValid = false;

                        try
                        {
                            areValid = await _validationManager.ValidateAsync(this.BuilValidationOptions(), cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            TelemetryLogger.Instance?.LogException(ex);
                            UpdateProgress(new ProgressEvent("Validation Error", 0));
                        }
                        
                        // The upload is skipped only on cancellation; it still runs when
                        // validation returned false or threw.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            // No token is passed here, so stopping a running upload relies on the
                            // upload manager's own Cancel.
                            await _uploadManager.UploadAsync(this.BuildUploadOptions());
                        }

                        // Both conditions must hold: a valid result with one job reporting Failed
                        // gives false, as does an invalid result with every job succeeding.
                        return IsSuccessfullUpload() && areValid;
                    });
                }
                catch(Exception ex)
                {
                    // After logging and publishing, control reaches the final return true.
                    TelemetryLogger.Instance?.LogException(ex);
                    UpdateProgress(new ProgressEvent("Sync Failed", 0));
                }
                finally
                {
                    // Runs on every exit from the try, including the offline return and the task's
                    // own return.
                    IsUploading = false;
                    UpdateProgress(ProgressEvent.Completed());
                }
            }
            else
            {
                UpdateProgress(new ProgressEvent("Sync already in progress", 0));
            }

            // Reached when a pass was already running or when the outer catch handled an
            // exception.
            return true;
        }

        public void Cancel()
        {
            // The old source is cancelled first so a running pass sees it, then replaced so the
            // next pass starts with an uncancelled token.
            _tokenSource?.Cancel();
            _tokenSource = new CancellationTokenSource();
            _uploadManager.Cancel();
        }

        private void UpdateProgress(ProgressEvent progressEvent)
        {
            _eventService.Publish(new UploadProgressEvent(progressEvent));
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only the job-status subscription from the constructor is removed here.
                    _uploadManager.OnJobStatusChanged -= JobStatusChanged;
                }
                
                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
