namespace Ralralin.Utility_classes
{
    /// <summary>
    /// A change that can be undone and redone. Dispose releases what the command keeps once it leaves the lists.
    /// </summary>
    public abstract class UndoCommand : IUndoable
    {
        public virtual void Dispose()
        {
        }

        public abstract void Do();
        public abstract void Undo();
        public abstract void Redo();

        /// <summary>
        /// The name of the change, for the Undo and Redo items.
        /// </summary>
        public abstract string GetText();
    }
}
