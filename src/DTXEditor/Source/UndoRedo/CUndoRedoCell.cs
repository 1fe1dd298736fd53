/*
 * A leaf undo/redo record holding an owner, two delegates and two values of type T. Undo and redo
 * each clear the owner, then call their delegate with Subject first and Payload second. Both
 * directions therefore receive the same pair, and the delegates decide which value is old and
 * which is new.
 */
namespace DTXEditor.Source.UndoRedo
{
    /// <summary>
    /// 在执行撤消/重做时调用所设定委托的内部类
    /// </summary>
    /// <typeparam name="T">撤消记录对象的类型</typeparam>
    internal class CUndoRedoCell<T> : CUndoRedoCellVirtual
    {
        /// <summary>
        /// Undo操作时设定的进程
        /// </summary>
        private DGUndoExecute<T> undoAction;
        /// <summary>
        /// Redo操作时设定的进程
        /// </summary>
        private DGRedoExecute<T> redoAction;
        /// <summary>
        /// 执行时作为第二个参数传递给委托的值
        /// </summary>
        public T Payload;
        /// <summary>
        /// 执行时作为第一个参数传递给委托的值
        /// </summary>
        public T Subject;

        public CUndoRedoCell(object 所有者objectID, DGUndoExecute<T> undo, DGRedoExecute<T> redo,
            T subject, T payload)
        {
            this.所有者ID = 所有者objectID;
            this.undoAction = undo;
            this.redoAction = redo;
            this.Subject = subject;
            this.Payload = payload;
        }

        public override void tRedo执行()
        {
            // A cell built without the matching delegate fails only when that direction is run,
            // not when it is constructed.
            if (this.redoAction == null)
            {
                throw new Exception(ResourceStrings.Lookup.DecryptString(~479933673 ^ -479929412));
            }
            // The owner is cleared before the call, so once the cell has run, b检查所有权 fails for
            // every non-null candidate.
            this.所有者ID = null;
            // Redo操作时的执行过程
            this.redoAction(this.Subject, this.Payload);
        }
        public override void tUndo执行()
        {
            if (this.undoAction == null)
            {
                throw new Exception(ResourceStrings.Lookup.DecryptString(-1646916107 ^ -1646912201));
            }
            this.所有者ID = null;
            // Undo操作时的执行过程
            this.undoAction(this.Subject, this.Payload);
        }
    }
}
