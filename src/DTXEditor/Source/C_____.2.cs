using System.Windows;

namespace DTXEditor.Source
{
    /// <summary>
    /// Holds the replace mode choice and the source and target numbers.
    /// </summary>
    public class C置换对话框 : Window
    {
        public bool 是否选中表里反转单选框 { get; set; }
        public bool 是否选中简单置换单选框 { get; set; }
        public int 原编号 { get; set; }
        public int 目标编号 { get; set; }
    }
}
