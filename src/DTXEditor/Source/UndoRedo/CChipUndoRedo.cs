/*
 * Pairs a 0-based bar number with the CC音符 passed in, as one undo/redo record.
 */
namespace DTXEditor.Source.UndoRedo
{
    public class CChipUndoRedo
    {
        /// <summary>
        /// 0始まり
        /// </summary>
        public int 小节编号0至;
        public CC音符 音符;

        public CChipUndoRedo(int n小節番号0to, CC音符 cc)
        {
            小节编号0至 = n小節番号0to;
            音符 = cc;
        }
    }
}
