/*
 * Wraps one local image for a list row. UpdateFromImage copies the image and its upload state,
 * then hands its imagery to UpdateFromImagery, which copies the name, depths and imagery upload
 * state. Each setter raises its change through SetProperty, while Id and CaptureTimestampUtc are
 * computed from Image and raised by hand. The parameterless constructor builds the commands
 * without an event service, so they then publish nothing.
 */
using System;
using System.Windows.Input;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Store.Extensions;
using Pribevel.Store.Models;
using Pribevel.Sync;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// One image in the main image list. Its View, Edit, Delete and Retake commands are published
    /// as ImageItemActionMessage for the screen that owns the list.
    /// </summary>
    public class ImageItemViewModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Null when the parameterless constructor is used, in which case PublishAction does
        /// nothing.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// Guid.Empty until an image is set; because it is computed, its change notice is raised by
        /// UpdateFromImage.
        /// </summary>
        public Guid Id => Image?.ImageId ?? Guid.Empty;

        private LocalImageModel _image;
        public LocalImageModel Image
        {
            get => _image;
            private set => SetProperty(ref _image, value);
        }

        private string _imageryTypeName;
        public string ImageryTypeName
        {
            get => _imageryTypeName;
            set => SetProperty(ref _imageryTypeName, value);
        }

        private string _imageTypeName;
        public string ImageTypeName
        {
            get => _imageTypeName;
            set => SetProperty(ref _imageTypeName, value);
        }

        private ImageSource _imageData;
        public ImageSource ImageData
        {
            get => _imageData;
            set => SetProperty(ref _imageData, value);
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private UploadingStatus _status;
        public UploadingStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        private UploadingError _errorCode;
        public UploadingError ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        private UploadingStatus _imageryStatus;
        public UploadingStatus ImageryStatus
        {
            get => _imageryStatus;
            set => SetProperty(ref _imageryStatus, value);
        }

        private UploadingError _imageryErrorCode;
        public UploadingError ImageryErrorCode
        {
            get => _imageryErrorCode;
            set => SetProperty(ref _imageryErrorCode, value);
        }

        private string _imageryName;
        public string ImageryName
        {
            get => _imageryName;
            private set => SetProperty(ref _imageryName, value);
        }

        private double? _startDepth;
        public double? StartDepth
        {
            get => _startDepth;
            private set => SetProperty(ref _startDepth, value);
        }

        private double? _endDepth;
        public double? EndDepth
        {
            get => _endDepth;
            private set => SetProperty(ref _endDepth, value);
        }

        /// <summary>
        /// default(DateTimeOffset) while no image is set.
        /// </summary>
        public DateTimeOffset CaptureTimestampUtc => Image?.CaptureTimestampUtc ?? default;

        public ICommand ViewCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand RetakeCommand { get; }

        public ImageItemViewModel()
        {
            ViewCommand = new MvxCommand(() => PublishAction(ImageItemActionMessage.ItemAction.View));
            EditCommand = new MvxCommand(() => PublishAction(ImageItemActionMessage.ItemAction.Edit));
            DeleteCommand = new MvxCommand(() => PublishAction(ImageItemActionMessage.ItemAction.Delete));
            RetakeCommand = new MvxCommand(() => PublishAction(ImageItemActionMessage.ItemAction.Retake));
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the commands exist before UpdateFromImage.
        /// </summary>
        public ImageItemViewModel(IEventService eventService, LocalImageModel image) : this()
        {
            _eventService = eventService;
            UpdateFromImage(image);
        }

        /// <summary>
        /// image must not be null, since its UploadStatus is read without a check; ToSyncStatus and
        /// ToSyncError convert the stored upload fields into the list's status and error values.
        /// </summary>
        public void UpdateFromImage(LocalImageModel image)
        {
            Image = image;
            Status = image.UploadStatus.ToSyncStatus();
            ErrorCode = image.UploadError.ToSyncError();
            RaisePropertyChanged(() => Id);
            RaisePropertyChanged(() => CaptureTimestampUtc);
            // An image without imagery keeps the imagery fields from any earlier call instead of
            // clearing them.
            if (image.Imagery != null)
            {
                UpdateFromImagery(image.Imagery);
            }
        }

        /// <summary>
        /// Can be called on its own when only the imagery changed; it writes the imagery back onto
        /// Image so that DataIsEqual, which reads ids through Image.Imagery, sees the new values.
        /// imagery must not be null.
        /// </summary>
        public void UpdateFromImagery(LocalImageryModel imagery)
        {
            if (Image != null)
            {
                Image.Imagery = imagery;
            }
            ImageryName = imagery.ImageryName;
            StartDepth = imagery.StartDepth;
            EndDepth = imagery.EndDepth;
            ImageryStatus = imagery.UploadStatus.ToSyncStatus();
            ImageryErrorCode = imagery.UploadError.ToSyncError();
        }

        /// <summary>
        /// True when the other item shows the same target: collection, imagery and image type,
        /// name and depths. Null is never equal.
        /// </summary>
        public bool DataIsEqual(ImageItemViewModel other)
        {
            // Collection, imagery type and image type come from Image, while name and depths come
            // from this item's own copies; lifted nullable comparison treats two nulls as equal,
            // so two items that both have a null StartDepth match on it.
            return other != null
                && Image?.Imagery?.CollectionId == other.Image?.Imagery?.CollectionId
                && Image?.Imagery?.ImageryTypeId == other.Image?.Imagery?.ImageryTypeId
                && Image?.ImageTypeId == other.Image?.ImageTypeId
                && ImageryName == other.ImageryName
                && StartDepth == other.StartDepth
                && EndDepth == other.EndDepth;
        }

        /// <summary>
        /// The message carries Id, which is Guid.Empty when no image is set, and the image's MIME
        /// type, or null when there is no image.
        /// </summary>
        private void PublishAction(ImageItemActionMessage.ItemAction action)
        {
            _eventService?.Publish(new ImageItemActionMessage(Id, action, Image?.MimeType));
        }
    }
}
