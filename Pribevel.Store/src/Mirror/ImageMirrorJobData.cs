/*
 * Carries the inputs for one image mirror job: remote ids for the download, local ids for the
 * store lookup, and the naming fields, target and directory used to build file paths.
 * ThrowIfInvalid checks that the names are not blank and that three references are set; the Guid
 * and geometry values are not checked, so Guid.Empty passes.
 */
using System;
using Pribevel.Shared.IO.Classes;
using Pribevel.Utils;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Utils.IO;

namespace Pribevel.Store.Mirror
{
    public class ImageMirrorJobData
    {
        /// <summary>
        /// Its MimeType drives the store lookup, the file name and the choice of image class.
        /// </summary>
        public IImage Image { get; set; }
        public Guid RemoteImageryId { get; set; }
        public Guid RemoteImageTypeId { get; set; }

        public Guid LocalImageryId { get; set; }
        public Guid LocalImageTypeId { get; set; }

        public string CollectionName { get; set; }
        public string ImageTypeName { get; set; }

        public ImageryTarget ImageryTarget { get; set; }
        public ImageryType.GeometryTypes GeometryType { get; set; }

        /// <summary>
        /// Supplies the base folder for image files; the thumbnail folder is derived from it.
        /// </summary>
        public IDirectoryProvider DirectoryProvider { get; set; }

        public void ThrowIfInvalid()
        {
            Ensure.String.IsNotNullOrWhiteSpace(CollectionName);
            Ensure.String.IsNotNullOrWhiteSpace(ImageTypeName);

            if (DirectoryProvider == null)
                throw new ArgumentNullException(nameof(DirectoryProvider));

            if (Image == null)
                throw new ArgumentNullException(nameof(Image));

            if (ImageryTarget == null)
                throw new ArgumentNullException(nameof(ImageryTarget));
        }
    }
}
