/*
 * Local record of an imagery item that is placed by Id in a workspace, dataset, collection and
 * imagery type. It holds an optional depth range and X/Y/Z position, attribute and label values,
 * an optional date, and upload state.
 */
using System;
using Pribevel.Shared.IO.Classes;
using Pribevel.Utils;

namespace Pribevel.Store.Models
{
    public class LocalImageryModel : IDeepCopy<LocalImageryModel>
    {
        public Guid Id { get; set; }

        public Guid WorkspaceId { get; set; }

        public Guid DatasetId { get; set; }

        public Guid ImageryTypeId { get; set; }

        public Guid CollectionId { get; set; }

        public string ImageryName { get; set; }

        /// <summary>
        /// Depths and coordinates are nullable, so an unset value stays distinct from zero.
        /// </summary>
        public double? StartDepth { get; set; }

        public double? EndDepth { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public LocalAttributes AttributeValues { get; set; } = new LocalAttributes();

        public LocalLabels LabelValues { get; set; } = new LocalLabels();

        public DateTimeOffset? ImageryDateUtc { get; set; }


        public ImageUploadingStatus UploadStatus { get; set; }

        public ImageUploadingError UploadError { get; set; }

        /// <summary>
        /// Copies every property; attribute and label maps are deep-copied, and null ones are
        /// replaced with empty instances, so edits to the copy never reach the original.
        /// </summary>
        public LocalImageryModel DeepCopy() => new LocalImageryModel
        {
            Id = Id,
            WorkspaceId = WorkspaceId,
            DatasetId = DatasetId,
            ImageryTypeId = ImageryTypeId,
            CollectionId = CollectionId,
            ImageryName = ImageryName,
            StartDepth = StartDepth,
            EndDepth = EndDepth,
            X = X,
            Y = Y,
            Z = Z,
            AttributeValues = AttributeValues?.DeepCopy() ?? new LocalAttributes(),
            LabelValues = LabelValues?.DeepCopy() ?? new LocalLabels(),
            ImageryDateUtc = ImageryDateUtc,
            UploadStatus = UploadStatus,
            UploadError = UploadError
        };
    }
}
