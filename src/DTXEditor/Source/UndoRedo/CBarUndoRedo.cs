/*
 * Holds a 0-based bar number and a float 倍率 as one undo/redo record, both stored as given.
 */
namespace DTXEditor.Source.UndoRedo
{
    public class CBarUndoRedo
    {
        /// <summary>
        /// 0始まり
        /// </summary>
        public int 小节编号0至;
        public float 倍率;
        public CBarUndoRedo(int 小节编号0至, float 倍率)
        {
            this.小节编号0至 = 小节编号0至;
            this.倍率 = 倍率;
        }
    }
}
