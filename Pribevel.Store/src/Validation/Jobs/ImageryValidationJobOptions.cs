/*
 * Holds the settings for one imagery validation job, which is identified by a collection and an
 * imagery type, together with the checks to apply.
 */
using Pribevel.Utils;
using System;

namespace Pribevel.Store.Validation.Jobs
{
    public class ImageryValidationJobOptions
    {
        public Guid CollectionId { get; set; }
        public Guid ImageryTypeId { get; set; }
        public bool ForceAsValid { get; set; }
        public bool ValidateAgainstCloud { get; set; }
        public bool CheckForOverlap { get; set; }
        public bool RequireCoreBoundary { get; set; }
        public bool RequireCoreRow { get; set; }
        public string[] RequiredImageTypes { get; set; }

        /// <summary>
        /// ValidateAgainstCloud alone does not count, so with only that flag set this is false. A
        /// null or empty RequiredImageTypes adds no condition, because null?.Length &gt; 0
        /// evaluates to false.
        /// </summary>
        public bool HasValidationCondition => ForceAsValid || CheckForOverlap || RequireCoreBoundary || RequireCoreRow || RequiredImageTypes?.Length > 0;

        /// <summary>
        /// Both ids must be non-empty Guids.
        /// </summary>
        public void ThrowIfMissingProperties()
        {
            Ensure.IsNotDefault(CollectionId, nameof(CollectionId));
            Ensure.IsNotDefault(ImageryTypeId, nameof(ImageryTypeId));
        }
    }
}
