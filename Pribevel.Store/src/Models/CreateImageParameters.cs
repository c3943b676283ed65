/*
 * Carries the inputs for creating a stored image: image data, target, upload status, optional
 * parent Id and metadata, with CheckImageType on by default.
 */
using System;
using Pribevel.Imaging;
using Pribevel.Sync;
using Pribevel.Utils;

namespace Pribevel.Store.Models
{
    public class CreateImageParameters
    {
        public IMultibandImage Image { get; set; }
        public ImageryTarget Target { get; set; }
        public UploadingStatus UploadStatus { get; set; }
        public bool CheckImageType { get; set; } = true;
        public Guid? ParentId { get; set; }
        public LocalImageMetaData MetaData { get; set; }
    }
}
