using System;
using System.Collections.Generic;

namespace Ralralin.Utility_classes
{
    /// <summary>
    /// The undo and redo lists of a window. A new command runs at once and empties the redo list.
    /// </summary>
    public class UndoManager : IUndoHandler
    {
        private Stack<UndoCommand> undoCommands = new Stack<UndoCommand>();
        private Stack<UndoCommand> redoCommands = new Stack<UndoCommand>();

        /// <summary>
        /// Raised after each change of the lists, so that the Undo and Redo items follow them.
        /// </summary>
        public event EventHandler Changed;

        public bool CanUndo
        {
            get { return undoCommands.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoCommands.Count > 0; }
        }

        /// <summary>
        /// The name of the change that Undo would undo, or null.
        /// </summary>
        public string UndoText
        {
            get { return CanUndo ? undoCommands.Peek().GetText() : null; }
        }

        public string RedoText
        {
            get { return CanRedo ? redoCommands.Peek().GetText() : null; }
        }

        public void AddUndoCommand(UndoCommand cmd)
        {
            Do(cmd);
        }

        public void Do(UndoCommand cmd)
        {
            cmd.Do();
            undoCommands.Push(cmd);
            Clear(redoCommands);
            OnChanged();
        }

        public void Undo()
        {
            if (CanUndo)
                Undo(undoCommands.Peek());
        }

        public void Redo()
        {
            if (CanRedo)
                Redo(redoCommands.Peek());
        }

        /// <summary>
        /// Undoes the last command, which cmd must be.
        /// </summary>
        public void Undo(UndoCommand cmd)
        {
            undoCommands.Pop().Undo();
            redoCommands.Push(cmd);
            OnChanged();
        }

        public void Redo(UndoCommand cmd)
        {
            redoCommands.Pop().Redo();
            undoCommands.Push(cmd);
            OnChanged();
        }

        public void ClearUndoRedo()
        {
            Clear(undoCommands);
            Clear(redoCommands);
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private static void Clear(Stack<UndoCommand> commands)
        {
            while (commands.Count > 0)
                commands.Pop().Dispose();
        }
    }
}
