/*
 * Carries a read-only reference to one selectable mapping image type view model, fixed at
 * construction, with no other logic.
 */
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Messaging
{
    public class MappingImageTypeMessage
    {
        public SelectableMappingImageTypeViewModel MappingImageType { get; }
        
        public MappingImageTypeMessage(SelectableMappingImageTypeViewModel mappingImageType)
        {
            MappingImageType = mappingImageType;
        }
    }
}
