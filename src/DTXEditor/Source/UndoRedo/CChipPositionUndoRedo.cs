/*
 * Records one chip position for undo/redo: 0-based bar and lane numbers, a grid position and an
 * integer value. The constructor copies all four in without any range check.
 */
namespace DTXEditor.Source.UndoRedo
{
    public class CChipPositionUndoRedo
    {
        /// <summary>
        /// 0始まり
        /// </summary>
        public int 小节编号0至;
        /// <summary>
        /// 0始まり
        /// </summary>
        public int 轨道编号0至;
        public int 位置Grid;
        /// <summary>
        /// 1～1295
        /// 常规音符/不可见音符由“ 图标类型”确定
        /// </summary>
        public int 值_整数1至1295;

        public CChipPositionUndoRedo(int n小节编号0至, int n轨道编号0至, int 位置Grid, int n值_整数0至1295)
        {
            this.小节编号0至 = n小节编号0至;
            this.轨道编号0至 = n轨道编号0至;
            this.位置Grid = 位置Grid;
            this.值_整数1至1295 = n值_整数0至1295;
        }
    }
}
