/*
 * One undo/redo step made of several child cells, which may themselves be transactions. Cursor
 * counts the children that are done, and Parent links to the enclosing transaction, null for the
 * root.
 */
using DTXEditor.Source.UndoRedo;


namespace UndoRedoTransactions
{
    /// <summary>
    /// 按顺序保存多个撤消/重做节点的列表节点（事务）
    /// </summary>
    internal class TransactionUndoRedoCell : CUndoRedoCellVirtual
	{
		public List<CUndoRedoCellVirtual> Cells;
		public int Cursor;
		public TransactionUndoRedoCell Parent;

		public int GetRedoCount()
		{
			return this.GetTotalCount() - this.GetUndoCount();
		}
		public int GetUndoCount()
		{
			return this.Cursor;
		}
		public int GetTotalCount()
		{
			// The constructor always creates the list, so Cells is null only if set so from
			// outside; it then counts as empty.
			if (this.Cells == null)
			{
				return 0;
			}
			return this.Cells.Count;
		}

		public TransactionUndoRedoCell(TransactionUndoRedoCell parent)
		{
			this.Parent = parent;
			this.Cells = new List<CUndoRedoCellVirtual>();
			this.Cursor = 0;
		}

		public override void tRedo执行()
		{
			// Redo replays every child in recorded order, whatever the value of Cursor.
			foreach (CUndoRedoCellVirtual undoRedoCellVirtual in this.Cells)
			{
				undoRedoCellVirtual.tRedo执行();
			}
		}
		public override void tUndo执行()
		{
			// Undo walks backwards so the last change is reverted first; cells A, B, C are undone
			// as C, B, A.
			for (int i = this.Cells.Count - 1; i >= 0; i--)
			{
				this.Cells[i].tUndo执行();
			}
		}
	}
}
