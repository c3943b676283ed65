/*
 * Carries two read-only flags, set at construction, telling whether undo and whether redo can be
 * performed.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class MappingUndoRedoStatusMessage
    {
        public bool CanUndo { get; }
        public bool CanRedo { get; }
        public MappingUndoRedoStatusMessage(bool canUndo, bool canRedo)
        {
            CanUndo = canUndo;
            CanRedo = canRedo;
        }
    }
}
