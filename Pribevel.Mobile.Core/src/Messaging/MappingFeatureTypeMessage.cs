/*
 * Carries a read-only reference to one selectable mapping feature type view model, fixed at
 * construction, with no further logic.
 */
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Messaging
{
    public class MappingFeatureTypeMessage
    {
        public SelectableMappingFeatureTypeViewModel MappingFeatureType { get; }
        
        public MappingFeatureTypeMessage(SelectableMappingFeatureTypeViewModel mappingFeatureType)
        {
            MappingFeatureType = mappingFeatureType;
        }
    }
}
