/*
 * An undo action whose undo and redo steps are delegates. Each delegate is called with the current
 * Context, so the same delegate acts on whatever object is assigned there.
 */
using System;

namespace NormeVex.ViewModel
{
    public class ContextualUndoAction : UndoAction
    {
        public ContextualUndoAction(string name = null, string description = null, Action<dynamic> undo = null, Action<dynamic> redo = null) : base(name, description) 
        {
            DoUndo = undo;
            DoRedo = redo;
        }

        public dynamic Context { get; set; }

        protected Action<dynamic> DoUndo { get; set; }
        protected Action<dynamic> DoRedo { get; set; }

        public override void ApplyUndo()
        {
            // A missing delegate makes that direction do nothing.
            if (DoUndo != null) DoUndo(Context);
        }

        public override void ApplyRedo()
        {
            if (DoRedo != null) DoRedo(Context);
        }
    }
}
