/*
 * Holds one named, described undo step as a pair of delegates for undoing and redoing, and runs
 * each with debug log entries before and after.
 */
using System;
using MineRia;

namespace NormeVex.ViewModel
{
    public class UndoAction
    {
        #region Constructor

        /// <summary>
        /// Either delegate may be null; the matching Apply method then does nothing.
        /// </summary>
        public UndoAction(string name = null, string description = null, Action undo = null, Action redo = null)
        {
            Name = name;
            Description = description;
            DoUndo = undo;
            DoRedo = redo;
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public string Description { get; set; }
        protected Action DoUndo { get; set; }
        protected Action DoRedo { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// When DoUndo throws, the finished entry is not logged and the exception reaches the
        /// caller.
        /// </summary>
        public virtual void ApplyUndo()
        {
            if (DoUndo != null)
            {
                MineRia.ErrorLog.Log(ErrorLogType.Debug, "Undo action starting");
                DoUndo();
                MineRia.ErrorLog.Log(ErrorLogType.Debug, "Undo action finished");
            }
        }

        /// <summary>
        /// Like ApplyUndo, does nothing and logs nothing without a redo delegate.
        /// </summary>
        public virtual void ApplyRedo()
        {
            if (DoRedo != null)
            {
                MineRia.ErrorLog.Log(ErrorLogType.Debug, "Redo action starting");
                DoRedo();
                MineRia.ErrorLog.Log(ErrorLogType.Debug, "Redo action finished");
            }
        }

        #endregion
    }
}
