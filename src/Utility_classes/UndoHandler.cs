/*
 * Undo contracts: objects that undo and redo themselves, and a handler that performs, undoes and
 * redoes commands.
 */
namespace Ralralin.Utility_classes
{
    public interface IUndoable
    {
        void Undo();
        void Redo();
    }

    public interface IUndoHandler
    {
        void Do(UndoCommand cmd);
        void Undo(UndoCommand cmd);
        void Redo(UndoCommand cmd);
    }
}
