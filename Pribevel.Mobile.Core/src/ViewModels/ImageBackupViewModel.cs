/*
 * Backs up all local collections to a zip file the user chooses. Initialize loads the collections
 * and asks the upload service for an estimate of collections, images and size. A size of zero
 * becomes an error that disables generation. GeneratePackage only requests a save location. The
 * chosen URI returns later as a SaveFileUriResponse event, and ProcessBackupLocation writes the
 * package into that URI's stream. BackupProcessing, BackupCompleted and ErrorText together decide
 * whether the command is enabled and which result is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Store.Services;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ImageBackupViewModel : MvxNavigationViewModel
    {
        private readonly IStoreProvider _storeProvider;
        private readonly IEnvironmentHelper _environmentHelper;
        private readonly IRemoteUploadService _remoteUploadService;
        private readonly IMobileFileSystemService _mobileFileSystemService;
        private readonly IDialogService _dialogService;
        private readonly IEventService _eventService;
        private IEnumerable<LocalCollectionModel> _Collections;
        private RemoteUploadEstimate _Estimate;


        public IMvxCommand GeneratePackageCommand { get; }

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public BytesDisplay EstimatedBytes { get; private set; } = new BytesDisplay();

        /// <summary>
        /// Keeps the save-location subscription from being added again each time the view
        /// reappears.
        /// </summary>
        private bool _eventsRegistered = false;

        private bool _BackupProcessing;
        private bool _BackupCompleted;

        private int _EstimatedCollectionCount;
        private int _EstimatedImageCount;

        public bool BackupProcessing
        {
            get => _BackupProcessing;
            set => SetProperty(ref _BackupProcessing, value);
        }

        public bool BackupCompleted
        {
            get => _BackupCompleted;
            // Setting it also re-raises the properties derived from it, so command availability
            // and the result display update together.
            set
            {
                SetProperty(ref _BackupCompleted, value);
                RaisePropertyChanged(() => CanGeneratePackage);
                RaisePropertyChanged(() => BackupCompleteOrError);
            }
        }

        /// <summary>
        /// Generation is allowed only when at least one collection exists and no backup is running,
        /// finished or failed.
        /// </summary>
        public bool CanGeneratePackage => _Collections?.Any() == true && !BackupCompleted && !BackupError && !_BackupProcessing;

        public int EstimatedCollectionCount
        {
            get => _EstimatedCollectionCount;
            set => SetProperty(ref _EstimatedCollectionCount, value);
        }

        public int EstimatedImageCount
        {
            get => _EstimatedImageCount;
            set => SetProperty(ref _EstimatedImageCount, value);
        }

        private string _ErrorText = string.Empty;

        public string ErrorText
        {
            get => _ErrorText;
            // Any non-empty text counts as an error, which also turns CanGeneratePackage off.
            set
            {
                SetProperty(ref _ErrorText, value);
                RaisePropertyChanged(() => BackupError);
                RaisePropertyChanged(() => BackupCompleteOrError);
                RaisePropertyChanged(() => CanGeneratePackage);
            }
        }

        public bool BackupError => ErrorText.Length > 0;

        public bool BackupCompleteOrError => BackupCompleted || BackupError;

        /// <summary>
        /// Formats a byte count in megabytes, switching to gigabytes above 1024 MB. Example:
        /// 5,242,880 bytes shows "5.00 MB". 1,610,612,736 bytes is 1536 MB, which is over 1024, so
        /// it shows "1.50 GB".
        /// </summary>
        public sealed class BytesDisplay : INotifyPropertyChanged
        {
            private long _Bytes;

            public long Bytes
            {
                get => _Bytes;
                set
                {
                    _Bytes = value;

                    // The cast to decimal comes first, so fractions of a megabyte are kept.
                    DisplayAmount = (decimal)_Bytes / 1024 / 1024m;
                    DisplayAmountUnits = "MB";
                    if (DisplayAmount > 1024)
                    {
                        DisplayAmount /= 1024;
                        DisplayAmountUnits = "GB";
                    }

                    OnPropertyChanged(nameof(Bytes));
                    OnPropertyChanged(nameof(DisplayAmount));
                    OnPropertyChanged(nameof(DisplayAmountUnits));
                    OnPropertyChanged(nameof(Display));
                }
            }

            public decimal DisplayAmount { get; private set; }
            public string DisplayAmountUnits { get; private set; }

            public string Display => $"{DisplayAmount:F2} {DisplayAmountUnits}";

            public BytesDisplay(long bytes)
            {
                Bytes = bytes;
            }

            public BytesDisplay()
            {
                Bytes = 0;
            }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        public ImageBackupViewModel(IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IStoreProvider storeProvider,
            IRemoteUploadService remoteUploadService,
            IEnvironmentHelper environmentHelper,
            IMobileFileSystemService mobileFileSystemService,
            IDialogService dialogService,
            IEventService eventService)
            : base(logProvider, navigationService)
        {
            _storeProvider = storeProvider;
            _remoteUploadService = remoteUploadService;
            _environmentHelper = environmentHelper;
            _dialogService = dialogService;
            _eventService = eventService;
            _mobileFileSystemService = mobileFileSystemService;
            GeneratePackageCommand = new MvxCommand(async () => { await GeneratePackage(); });
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            _Collections = await _storeProvider.Store.GetAllLocalCollectionsAsync();

            // These options serve only the estimate: the downloads folder, a timestamped name and
            // every collection id. The package itself is written later through the stream-based
            // options.
            var backupOptions = new RemoteUploadOptions(_environmentHelper.DirectoryDownloads,
                $@"PribevelMobleBackup_{DateTime.Now:yyyyMMddHHmmss}",
                _Collections.Select(x => x.Id).ToArray(),
                true, false, true);

            _Estimate = await _remoteUploadService.GenerateEstimate(backupOptions);

            // Missing estimate data counts as zero. Zero bytes becomes the error text, which keeps
            // CanGeneratePackage false.
            EstimatedCollectionCount = _Estimate?.CollectionEstimates?.Count ?? 0;
            EstimatedImageCount = _Estimate?.CollectionEstimates?.Sum(c => c.ImagesCount) ?? 0;
            EstimatedBytes.Bytes = _Estimate?.CollectionEstimates?.Sum(c => c.ImagesSizeBytes) ?? 0;
            if(EstimatedBytes.Bytes == 0)
            {
                ErrorText = "No images available to be backed up.";
            }
            await RaisePropertyChanged(() => CanGeneratePackage);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (!_eventsRegistered)
            {
                _eventsRegistered = true;

                // The location the user picked after GeneratePackage's request arrives here and
                // starts the write.
                _eventService.Subscribe<SaveFileUriResponse>(this, async (SaveFileUriResponse response) =>
                {
                    await ProcessBackupLocation(response.UriString);
                });
            }
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // While a backup is running, the subscription stays and the view model isn't closed,
            // so the write can finish. Otherwise, leaving the screen unsubscribes and closes it.
            if (!BackupProcessing)
            {
                _eventService.Unsubscribe(this);
                NavigationService.Close(this);
            }
        }


        private async Task GeneratePackage()
        {
            try
            {
                // Marks the backup as running before the location prompt, so the command is
                // disabled while the user picks a location.
                BackupProcessing = true;
                await RaisePropertyChanged(() => CanGeneratePackage);

                var fileName = $"pribevel-backup-{DateTime.Now:yyyy-MM-dd}" + ".zip";
                // Returns without a result. The chosen URI comes back through the
                // SaveFileUriResponse subscription.
                _mobileFileSystemService.SaveFileUriRequest(fileName, "application/zip");
            }
            catch (Exception ex)
            {
                BackupProcessing = false;
                await RaisePropertyChanged(() => CanGeneratePackage);

                // The exception message is shown title-cased as the error.
                ErrorText = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ex.Message);
            }
        }

        private async Task ProcessBackupLocation(string uri)
        {
            try
            {
                BackupProcessing = true;
                var fileName = _mobileFileSystemService.GetFileNameFromUri(uri);

                // The output stream is disposed after the package call, whether the call succeeds
                // or throws.
                using (var stream = _mobileFileSystemService.RequestUriOutputStream(uri))
                {
                    var backupOptions = new RemoteUploadOptions(_Collections.Select(c => c.Id).ToArray(),
                        stream, true, false);

                    // Completion is recorded only when the upload service reports success. The
                    // token comes from this view model's own source.
                    if (await _remoteUploadService.CreateUploadPackage(backupOptions, _cancellationTokenSource.Token))
                    {
                        BackupCompleted = true;
                        BackupProcessing = false;
                    }
                }
            }
            catch (Exception ex)
            {
                BackupProcessing = false;
                await RaisePropertyChanged(() => CanGeneratePackage);
                // Deletes the partly written target file before showing the error.
                _mobileFileSystemService.DeleteFileByUri(uri);//cleanup
                ErrorText = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ex.Message);
            }
        }
    }
}
