/*
 * Carries a read-only reference to one selectable mapping image type view model, fixed at
 * construction, with no further logic.
 */
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Messaging
{
    public class ClearMappingImageTypeMessage
    {
        public SelectableMappingImageTypeViewModel MappingImageType { get; }
        
        public ClearMappingImageTypeMessage(SelectableMappingImageTypeViewModel mappingImageType)
        {
            MappingImageType = mappingImageType;
        }
    }
}
