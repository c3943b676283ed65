/*
 * Carries a read-only reference to one selectable drawing image type view model, fixed at
 * construction, with no other logic.
 */
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Messaging
{
    public class DrawingImageTypeMessage
    {
        public SelectableDrawingImageTypeViewModel DrawingImageType { get; }
        
        public DrawingImageTypeMessage(SelectableDrawingImageTypeViewModel drawingImageType)
        {
            DrawingImageType = drawingImageType;
        }
    }
}
