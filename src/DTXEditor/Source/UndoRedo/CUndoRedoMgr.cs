/*
 * Keeps undo history as a tree of TransactionUndoRedoCell nodes; in each node, Cursor splits done
 * cells (before it) from undone ones (after it). New cells and transactions go into currentNode.
 * 开始事务记录 moves currentNode down into a new transaction and 结束事务记录 moves it back up, so the two
 * calls must be paired. Undo and redo step only the root's cursor, return the cell for the caller
 * to execute, and reset currentNode to the root.
 */
using UndoRedoTransactions;


namespace DTXEditor.Source.UndoRedo
{
    /// <summary>
    /// 管理撤消/重做操作队列的对象。
    /// 节点以树的形式保存：根节点下依次排列单个节点或事务节点，
    /// 事务节点下又可以包含单个节点或事务节点。
    /// 添加新节点时，当前位置之后（可Redo）的节点会被丢弃。
    /// </summary>
    public class CUndoRedoMgr
    {
        /// <summary>
        /// 当前添加节点的目标节点（正在记录的事务，或根节点）
        /// </summary>
        private TransactionUndoRedoCell currentNode;
        /// <summary>
        /// 最上位的根节点
        /// </summary>
        private TransactionUndoRedoCell rootNode = new TransactionUndoRedoCell(null);

        /// <summary>
        /// 是否刚执行了Undo/Redo
        /// </summary>
        public static bool 是否刚执行UndoRedo;

		public CUndoRedoMgr()
		{
			this.currentNode = this.rootNode;
		}

		/// <summary>
		/// Returns the cell at the cursor and moves past it; with 3 cells and Cursor 1 it returns
		/// Cells[1] and leaves Cursor at 2.
		/// </summary>
		public CUndoRedoCellVirtual t获取Redo节点并返回()
		{
			this.currentNode = this.rootNode;
			if (this.rootNode.GetRedoCount() <= 0)
			{
				return null;
			}
			this.rootNode.Cursor++;
			return this.rootNode.Cells[this.rootNode.Cursor - 1];
		}

		/// <summary>
		/// Moves back first, then returns that cell; with Cursor 2 it returns Cells[1] and leaves
		/// Cursor at 1. An undo followed by a redo therefore yields the same cell.
		/// </summary>
		public CUndoRedoCellVirtual t获取Undo节点并返回()
		{
			this.currentNode = this.rootNode;
			if (this.rootNode.GetUndoCount() <= 0)
			{
				return null;
			}
			this.rootNode.Cursor--;
			return this.rootNode.Cells[this.rootNode.Cursor];
		}

		/// <summary>
		/// Returns what the next undo would return without moving Cursor, but still resets
		/// currentNode to the root.
		/// </summary>
		public CUndoRedoCellVirtual t获取Undo节点仅查看()
		{
			this.currentNode = this.rootNode;
			if (this.rootNode.GetUndoCount() <= 0)
			{
				return null;
			}
			return this.rootNode.Cells[this.rootNode.Cursor - 1];
		}

		public void t添加节点(CUndoRedoCellVirtual 单节点)
		{
			// Adding after undos drops the undone tail first. With 5 cells and Cursor 2, j is 3,
			// Cells[2..4] are removed, the new cell lands at index 2 and Cursor becomes 3.
			int cursor = this.currentNode.Cursor;
			int j = this.currentNode.GetTotalCount() - this.currentNode.Cursor;
			if (j > 0)
			{
				this.currentNode.Cells.RemoveRange(cursor, j);
			}
			this.currentNode.Cells.Add(单节点);
			this.currentNode.Cursor++;
		}

		public void t开始事务记录()
		{
			int cursor = this.currentNode.Cursor;
			int j = this.currentNode.GetTotalCount() - this.currentNode.Cursor;
			if (j > 0)
			{
				this.currentNode.Cells.RemoveRange(cursor, j);
			}
			// The new transaction records its parent, which is how 结束事务记录 climbs back up; nested
			// begin calls go one level deeper each time.
			TransactionUndoRedoCell undoRedoListNode = new TransactionUndoRedoCell(this.currentNode);
			this.currentNode.Cells.Add(undoRedoListNode);
			this.currentNode.Cursor++;
			this.currentNode = undoRedoListNode;
		}

		public void t结束事务记录()
		{
			// At the root this does nothing, so an unmatched end call changes nothing.
			if (this.currentNode.Parent != null)
			{
				TransactionUndoRedoCell finished = this.currentNode;
				this.currentNode = this.currentNode.Parent;
				// An empty transaction is removed and the parent's Cursor pulled back, so an empty
				// begin/end pair leaves no undo step.
				if (finished.Cells.Count == 0)
				{
					this.currentNode.Cells.Remove(finished);
					this.currentNode.Cursor--;
				}
			}
		}

		public void t清空()
		{
			// A new root drops all history, including any transaction still open.
			this.rootNode = new TransactionUndoRedoCell(null);
			this.currentNode = this.rootNode;
		}

		public int 可Redo次数
		{
			get
			{
				// Counts root-level entries only, with a whole transaction as one; for example, 4
				// entries with 1 undone gives 3 undo and 1 redo.
				return this.当前总节点数 - this.可Undo次数;
			}
		}
		public int 可Undo次数
		{
			get
			{
				return this.rootNode.GetUndoCount();
			}
		}
		public int 当前总节点数
		{
			get
			{
				return this.rootNode.GetTotalCount();
			}
		}
	}
}
