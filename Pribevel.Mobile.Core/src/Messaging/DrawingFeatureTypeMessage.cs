/*
 * Carries a read-only reference to one selectable drawing feature type view model, fixed at
 * construction, with no further logic.
 */
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Messaging
{
    public class DrawingFeatureTypeMessage
    {
        public SelectableDrawingFeatureTypeViewModel DrawingFeatureType { get; }
        
        public DrawingFeatureTypeMessage(SelectableDrawingFeatureTypeViewModel drawingFeatureType)
        {
            DrawingFeatureType = drawingFeatureType;
        }
    }
}
