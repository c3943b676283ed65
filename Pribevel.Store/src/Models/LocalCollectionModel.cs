/*
 * Local record of a collection in a dataset, holding attribute and label values and upload state.
 */
using System;
using Pribevel.Utils;

namespace Pribevel.Store.Models
{
    public class LocalCollectionModel : IDeepCopy<LocalCollectionModel>
    {
        public Guid Id { get; set; } = Guid.Empty;

        public Guid DatasetId { get; set; } = Guid.Empty;

        public string Name { get; set; }

        public LocalAttributes AttributeValues { get; set; } = new LocalAttributes();

        public LocalLabels LabelValues { get; set; } = new LocalLabels();

        public ImageUploadingStatus UploadStatus { get; set; }

        public ImageUploadingError UploadError { get; set; }

        /// <summary>
        /// Attributes and labels are cloned through their own DeepCopy, and null ones are replaced
        /// with empty instances, so a copy never has null maps.
        /// </summary>
        public LocalCollectionModel DeepCopy() => new LocalCollectionModel
        {
            Id = Id,
            Name = Name,
            DatasetId = DatasetId,
            AttributeValues = AttributeValues?.DeepCopy() ?? new LocalAttributes(),
            LabelValues = LabelValues?.DeepCopy() ?? new LocalLabels(),
            UploadError = UploadError,
            UploadStatus = UploadStatus
        };
    }
}
