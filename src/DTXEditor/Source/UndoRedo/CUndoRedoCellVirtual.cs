/*
 * Base of leaf and transaction records. Subclasses supply tRedo执行 and tUndo执行, and the base keeps
 * an owner reference that can be tested and released.
 */
namespace DTXEditor.Source.UndoRedo
{
    /// <summary>
    /// 撤消/重做记录存储对象的基准
    /// </summary>
    public abstract class CUndoRedoCellVirtual
    {
        /// <summary>
        /// 节点种类
        /// </summary>
        public enum EType
        { 
            Single = 0,
            List = 1
        }

        public EType e节点类型;
        /// <summary>
        /// 拥有撤消/重做记录对象的实例。
        /// 例如，SSTFEditor.Form1 [未引用]
        /// </summary>
        protected object 所有者ID;

        /// <summary>
        /// 送到Redo的执行处理
        /// </summary>
        public abstract void tRedo执行();
        /// <summary>
        /// 送还Undo的执行处理
        /// </summary>
        public abstract void tUndo执行();

        protected CUndoRedoCellVirtual()
		{
		}

		public bool b检查所有权(object 所有者候选)
		{
			// Both sides are typed object, so this is a reference comparison, and null equals
			// null. A cell whose owner was cleared therefore matches a null candidate.
			if (this.所有者ID != 所有者候选)
			{
				return false;
			}
			return true;
		}

		public void t放弃所有权(object 当前所有者)
		{
			// A caller that is not the owner leaves the owner untouched.
			if (this.所有者ID == 当前所有者)
			{
				this.所有者ID = null;
			}
		}
    }
}
