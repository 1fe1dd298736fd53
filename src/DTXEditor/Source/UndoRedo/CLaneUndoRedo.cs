/*
 * Stores a CC轨道, its number and the 是否反面 flag for undoing or redoing the adding or removing of a
 * lane; the constructor does no range check.
 */
namespace DTXEditor.Source.UndoRedo
{
    public class CLaneUndoRedo
    {
        public CC轨道 轨道;
        /// <summary>
        /// 0和1～1295
        /// 0时删除轨道，1～1295时添加
        /// </summary>
        public int 编号0或1至1295;
        public bool 是否反面;

        public CLaneUndoRedo(CC轨道 轨道, int n编号1到1295, bool 是否反面)
        {
            this.轨道 = 轨道;
            this.编号0或1至1295 = n编号1到1295;
            this.是否反面 = 是否反面;
        }
    }
}
